/*
 * Records one spin for verification. The spun symbols are cut down to name/value pairs and kept as
 * a JSON string. The record also carries the bet index, theme, tuning, promo, tournament, spend
 * and session context. Spin records are marked asynchronous.
 */
using UnityEngine;

using System;

public class PersistedDataChangeInfoSpin : PersistedDataChangeInfoBase {
    public class LightSymbol {
        // Name of the symbol to be used for reconstruction
        public string _name;
        // Value of the symbol used for winline evaluation
        public SymbolValue _value;

        public LightSymbol(Symbol s) {
            _name = s._name;
            _value = s._value;
        }
    }

    public PersistedDataChangeInfoSpin() {
        _isAsync = true;
    }

    /// Index of the bet amount.
    public int _betAmountIdx;

    /// <summary>
    /// Copies each symbol's name and value in array order and keeps the result as a JSON array
    /// string. The array becomes a nested string field when the change set serializes this record.
    /// </summary>
    public void AddSymbols(Symbol[] symbols) {
        int length = symbols.Length;
        LightSymbol[] arr = new LightSymbol[length];
        for (int i = 0; i < length; i++) {
            arr[i] = new LightSymbol(symbols[i]);
        }
        var json = JsonFx.Json.JsonWriter.Serialize(arr);
        _lightSymbolsStr = json;
    }

    public int _dynamicTuningIndex;
    public string _theme;
    public string _lightSymbolsStr;
    public DateTime _updateTime;

    public PromoInfo _bonusExperiencePromo;
    public string       _forcedWinsJson;

    public bool         _inTournament;
    public Tournament   _tournamentData;

    public float        _usdSpentToday;
    public float        _usdSpentTotal;

    public float        _timeSinceSessionStart;
    public bool         _isDynamicTuningPromoActive;

    public double       _freeSpinPayout;   // only used during free spins

    public string       _spinLog;
}
