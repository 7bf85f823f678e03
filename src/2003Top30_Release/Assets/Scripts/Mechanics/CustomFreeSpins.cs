/*
 * Overrides the number of free spins awarded on a spin, using values configured per count of
 * matching trigger symbols. After each spin's results are processed, the symbol count on the first
 * free-spins payline selects one of the _onNAmount fields. While already free spinning, that value
 * may be replaced by the spins still remaining or raised by a retrigger bonus. A positive result
 * is written to the summary and sets _triggered.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

public class CustomFreeSpins : CustomMechanics
{
    [JsonSerialize]
    public bool _doubleAmountDuringFreeSpins = false;

    [JsonSerialize]
    public int _on2Amount = 0;

    [JsonSerialize]
    public int _on3Amount = 10;

    [JsonSerialize]
    public int _on4Amount = 25;

    [JsonSerialize]
    public int _on5Amount = 100;

    [JsonSerialize]
    public int _on6Amount = 100;

    [JsonSerialize]
    public int _on7Amount = 100;

    [JsonSerialize]
    public int _on8Amount = 100;

    [JsonSerialize]
    public int _on9Amount = 100;

    [JsonSerialize]
    public int _on10Amount = 100;

    /// <summary>
    /// True only when this spin's summary was rewritten here; it is reset at the start of every
    /// post-process call.
    /// </summary>
    public bool _triggered { get; private set; }

    public bool _useRetriggerMod = false;
    /// <summary>
    /// Added to any award made while free spinning, when _useRetriggerMod is set.
    /// </summary>
    public int _retriggerMod;

    /// <summary>
    /// When the computed award is zero, this forces the summary's free spins to 0 instead of
    /// leaving the value it arrived with.
    /// </summary>
    [JsonSerialize]
    public bool _overwriteZero = false;

    protected override void Init()
    {
        _triggered = false;

        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    public void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
    {
        _triggered = false;

        // No free-spins trigger on this spin, so the summary is left untouched.
        if (summary._freeSpins == 0)
        {
            return;
        }

        int freeSpins = 0;
        // Only the first free-spins payline is read; its symbol count picks the award.
        int numMatching = summary._freeSpinsPaylines[0]._count;

        switch (numMatching)
        {
            case 2: { freeSpins = _on2Amount; break; }
            case 3: { freeSpins = _on3Amount; break; }
            case 4: { freeSpins = _on4Amount; break; }
            case 5: { freeSpins = _on5Amount; break; }
            case 6: { freeSpins = _on6Amount; break; }
            case 7: { freeSpins = _on7Amount; break; }
            case 8: { freeSpins = _on8Amount; break; }
            case 9: { freeSpins = _on9Amount; break; }
            case 10: { freeSpins = _on10Amount; break; }
            // Counts outside 2 to 10 give 0, which leaves the summary as it is unless
            // _overwriteZero is set.
            default:
                break;
        }

        // With doubling on, a retrigger awards the spins still remaining, replacing the table
        // value: 7 left gives 7 more, for 14 in all.
        if (_model._isFreeSpinning && _model._numFreeSpins != 0 && _doubleAmountDuringFreeSpins)
        {
            freeSpins = _model._numFreeSpins;
        }

        if (_model._isFreeSpinning && _useRetriggerMod)
        {
            // Example: a table value of 10 with _retriggerMod 5 awards 15.
            freeSpins += _retriggerMod;
        }

        if (freeSpins > 0)
        {
            summary._freeSpins = freeSpins;
            _triggered = true;
        }
        else
        {
            if (_overwriteZero)
            {
                summary._freeSpins = 0;
                _triggered = true;
            }
        }
    }
}
