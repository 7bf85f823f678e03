/*
 * Synchronous change record that pairs a gift with a tournament flag and its USD price.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using ZENLANIX.Data;

public class PersistedDataChangeInfoClawback : PersistedDataChangeInfoBase
{
  public FreeGifts _gift;
  public bool _isTournament;
  public float _usdPrice;

  public PersistedDataChangeInfoClawback() : base()
  {
    _isAsync = false;
  }
}
