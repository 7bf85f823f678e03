/*
 * Replaces the payout of every payline result that shows the configured symbol, before the model
 * processes spin results. Each payout is either a constant or drawn from a shuffle bag built from
 * weighted payout entries. The payouts are summed into _extraPayout, and multiplying by the last
 * bet gives _extraCoins. RewardLiteral formats _extraCoins only when the mechanic triggered.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public class CustomPaylineRewards : CustomMechanics
{
    public enum PayoutDetectionMethod
    {
        SimpleShuffleBag,
        ConstantPayout
    }
    
    [System.Serializable]
    public class SymbolEntry
    {
        public SymbolValue _symbol;
    }

    [System.Serializable]
    public class Weight
    {
        public float _payOut;
        /// <summary>
        /// How many copies of _payOut go into the bag; a higher quantity makes that payout come up
        /// more often.
        /// </summary>
        public int _quantity;
    }

    public class SymbolPosition
    {
        public int _row = -1;
        public int _col = -1;
    }

    [JsonSerialize] public SymbolEntry _symbol;
    
    [JsonSerialize] public PayoutDetectionMethod _payoutDetectionMethod;
    [JsonSerialize] public List<Weight> _weights;
    [JsonSerialize] public float _constantPayout;

    private URandom.ShuffleBagCollection<float> _weightsBag;

    public bool _triggered {get; private set;}
    public double _extraPayout {get; private set;}
    public double _extraCoins {get; private set;}

    protected override void Init()
    {
        _model.OnPreProcessSpinResults += OnPreProcessSpinResults;
    }

    public override void Unload()
    {
        _model.OnPreProcessSpinResults -= OnPreProcessSpinResults;
    }

    public override string RewardLiteral()
    {
        if (_triggered)
        {
            // N0 formats with group separators and no decimals in the current culture; for
            // example, 12345.6 becomes 12,346.
            return _extraCoins.ToString("N0");
        }

        return string.Empty;
    }
    
    private void OnPreProcessSpinResults(List<PaylineResult> results)
    {
        // All three values are reset per spin, so a spin without the symbol reports nothing.
        _triggered = false;
        _extraPayout = 0;
        _extraCoins = 0;
        
        for (int i = 0; i < results.Count; i++)
        {
            PaylineResult res = results[i];

            if (res._symbol == _symbol._symbol)
            {
                // The payout is replaced, not multiplied: the line's original win for this symbol
                // is discarded.
                res._payOutUnsafe = GetPayout();
                _extraPayout += res._payOut;
                _triggered = true;
            }
        }
        
        // For example, two matching lines paying 5 and 10 with a last bet of 100 give _extraPayout
        // 15 and _extraCoins 1500.
        _extraCoins = _extraPayout * _model._lastBetAmount;
    }

    private float GetPayout()
    {
        switch (_payoutDetectionMethod)
        {
            case PayoutDetectionMethod.SimpleShuffleBag:
                // A new bag is built on each call, so earlier draws never remove entries from
                // later ones.
                InitWeightsBag();
                return _weightsBag.Next();
            
            case PayoutDetectionMethod.ConstantPayout:
                return _constantPayout;
        }

        // Reached only for values outside the enum's cases, which also pay the constant.
        return _constantPayout;
    }

    private void InitWeightsBag()
    {
        // The bag draws from the Mersenne Twister held by the brain's _secureRnd.
        NPack.MersenneTwister rng = _model._brain._secureRnd._rand;
        _weightsBag = new URandom.ShuffleBagCollection<float>(rng);
        
        foreach(Weight weight in _weights)
        {
            _weightsBag.Add(weight._payOut, weight._quantity);
        }
    }
}
