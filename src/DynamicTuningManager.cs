/*
 * Picks and applies tuning entries supplied by the server, one check per slot spin. The manager
 * listens to the slot machine model's spin event and skips free spins. Otherwise it walks the
 * static _tuning array in order and activates the first entry whose IsValid passes, which forces
 * odds on the symbol collection model for a set number of respins. Tuning can be stored in the
 * static field before the manager exists, and GotTuningData ignores a null or empty array.
 */
using System;
using UnityEngine;

public class DynamicTuning
{
  public string _segmentName;
  public float _percentChanceToTrigger;
  public bool _positiveInfluence;
  public int _numRespins;
  public float _minBet;
  public float _maxBet;

  /// <summary>
  /// Bet limits apply only when they are above 0; example: with _minBet 100 and _maxBet 0, a bet of
  /// 50 fails and any bet of 100 or more passes. The chance is a fraction: with 0.25, a draw of
  /// 0.30 fails and 0.20 passes. Each call that reaches the draw uses up a random number.
  /// </summary>
  public bool IsValid(double betAmount)
  {
    //dynamic tuning should contain at least numRespins; otherwise not useful
    if (_numRespins <= 0)
    {
      return false;
    }

    //verify player bet amount if min/max bet properties are set
    if (_minBet > 0)
    {
      if (betAmount < _minBet)
      {
        return false;
      }
    }
    if (_maxBet > 0)
    {
      if (betAmount > _maxBet)
      {
        return false;
      }
    }

    //verify chance that current tuning should trigger
    float rand = (float)Brain.instance._secureRnd.Range(0, 100) / 100f;
    if (rand > _percentChanceToTrigger)
    {
      return false;
    }

    return true;
  }

  public void Activate()
  {
    SymbolCollectionManagerModel model = Brain.instance._slotMachineModel._symbolCollectionManagerModel;
    model.ForceOdds(_positiveInfluence, _numRespins, _segmentName);
  }

  public string ToString()
  {
    return string.Format("Segment name: {0}, Percent chance: {1}, Positive? {2}, Num respins: {3}, Valid Bet Range: {4}-{5}", _segmentName, _percentChanceToTrigger, _positiveInfluence, _numRespins, _minBet, _maxBet);
  }
}

public class DynamicTuningManager
{
  /// <summary>
  /// This is static, so tuning downloaded before the manager is built is picked up by the
  /// constructor.
  /// </summary>
  public static DynamicTuning[] _tuning;

  public int _spinsSincePurchase;

  private Brain _brain;

  public static DynamicTuningManager instance;

  public DynamicTuningManager(Brain brain)
  {
    instance = this;

    _brain = brain;

    // Subscribing here ties the manager to the slot machine model that exists when it is built.
    _brain._slotMachineModel._onSlotMachineSpin += GotSpin;

    //if we downloaded tuning values, load it up
    if (_tuning != null)
    {
      GotTuningData(_tuning);
    }
    else
    {
      _tuning = new DynamicTuning[0];
    }
   }

  public float _timeSinceSessionStart
  {
    get { return Time.time; }
  }

  public void GotTuningData(DynamicTuning[] dynamicTuning)
  {
    int count = (dynamicTuning == null) ? 0 : dynamicTuning.Length;
    if (count > 0)
    {
      FC.Debug.Log(string.Format("DynamicTuning: GotDynamicTuning! ({0})", count));
      _tuning = dynamicTuning;
    }
    else
    {
      FC.Debug.Log("DynamicTuning: No dynamic tuning!");
    }
  }

  /// <summary>
  /// Entries are tried in array order, so an earlier entry that passes blocks the later ones on
  /// that spin.
  /// </summary>
  DynamicTuning GetNewDynamicTuning()
  {
    //do not influence free spins
    if (SlotMachine.instance._model._isFreeSpinning)
    {
      return null;
    }

    if (_tuning != null)
    {
      double betAmount = _brain._slotMachineModel.GetBetAmount(false);
      for (int i = 0; i < _tuning.Length; i++)
      {
        if (_tuning[i].IsValid(betAmount))
        {
          return _tuning[i];
        }
      }
    }
    return null;
  }

  void GotSpin(int spins)
  {
    DynamicTuning tuning = GetNewDynamicTuning();
    if (tuning != null)
    {
      string message = "Dynamic Tuning: Applying tuning: " + tuning.ToString();

      FC.Debug.Log(message);

      tuning.Activate();
    }
  }

  public float _usdSpentToday
  {
    get
    {
      return IAPManager.instance._USDSpendToday;
    }
  }

  /// <summary>
  /// Adds up the USD price of each purchased sku times the number of times it was bought.
  /// </summary>
  public float _usdSpentTotal
  {
    get
    {
      PersistedData data = _brain._pd;
      if (data.purchasedSkus != null && data.purchasedSkus.Count > 0)
      {
        float usd = 0.0f;
        foreach (var kvp in data.purchasedSkus)
        {
          usd += IAPManager.instance.GetUsdPriceForSku(kvp.Key) * kvp.Value;
        }
        return usd;
      }
      return 0.0f;
    }
  }
}
