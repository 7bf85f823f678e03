/*
 * Records a synchronous bonus wheel spin with its prize type, slices, time, offset and social
 * state. The static helpers set or remove one flag in the brain's generic key-value collection.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using ZENLANIX.Data;
using SimpleFramework.Data;

public class PersistedDataChangeInfoBonusWheel : PersistedDataChangeInfoBase
{
  private const string ADVANCE_ONE_DAY_KEY = "bonus_wheel_advanced_day";

  public TreasurePrizeType _boostType;
  public int _numSlices;
  public DateTime _spinningTime;
  public TimeSpan _timeOffset;

  public bool _fbLoggedIn;
  public int _numFriends;

  public PersistedDataChangeInfoBonusWheel() : base()
  {
    _isAsync = false;
  }

  /// <summary>
  /// GiveGoodsForSku calls this when it grants a wheel rebuy sku.
  /// </summary>
  public static void AdvanceOneDay( Brain brain )
  {
    brain.GetGenericKeyValueCollection().Set( ADVANCE_ONE_DAY_KEY, true );
  }

  /// <summary>
  /// Removes the flag that AdvanceOneDay sets.
  /// </summary>
  public static void RecetAdvance( Brain brain )
  {
    brain.GetGenericKeyValueCollection().Remove( ADVANCE_ONE_DAY_KEY );
  }
}
