/*
 * Sets the payout for a configured scatter symbol before the model picks the best result per
 * payline. It counts the symbol on the final board and picks a multiplier, either flat or by count
 * from 2 to 10. It writes that multiplier into the resolver's existing scatter result for the
 * symbol, or into a new result. With _prioritiseByPayout, non-scatter wins of the same symbol
 * compete first: a line paying more cancels the scatter, and lines paying no more are removed.
 * _triggered and _payout describe the latest evaluation.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public class CustomScatterPayout : CustomMechanics
{
    [JsonSerialize]
    public bool _payoutDependsOnSymbolNumber = false;
    /// <summary>
    /// _payoutMultiplierX2 defaults to 0 while X3 to X10 default to 2, so with per-count payouts
    /// two symbols pay nothing unless X2 is configured.
    /// </summary>
    [JsonSerialize] public float _payoutMultiplierX2;
    [JsonSerialize]
    public bool _normalizePayout = false;
    [JsonSerialize]
    public bool _prioritiseByPayout = false;
    [JsonSerialize]
    public SymbolValue _symbol = SymbolValue.Hi_Scatter;
    [JsonSerialize] public float _payoutMultiplier = 2;
    [JsonSerialize] public float _payoutMultiplierX3 = 2;
    [JsonSerialize] public float _payoutMultiplierX4 = 2;
    [JsonSerialize] public float _payoutMultiplierX5 = 2;
    [JsonSerialize] public float _payoutMultiplierX6 = 2;
    [JsonSerialize] public float _payoutMultiplierX7 = 2;
    [JsonSerialize] public float _payoutMultiplierX8 = 2;
    [JsonSerialize] public float _payoutMultiplierX9 = 2;
    [JsonSerialize] public float _payoutMultiplierX10 = 2;

    public bool _triggered {get; private set;}
    public double _payout {get; private set;}

    protected override void Init()
    {
        _triggered = false;
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    public void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        _triggered = false;
        _payout = 0;

        SymbolSpriteData[,] finalBoard = _model._symbolCollectionManagerModel._finalBoard;
        List<SymbolPosition> symbolPositions = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, finalBoard);
        int quantity = symbolPositions.Count;

        // Fewer than two symbols never pay, and _triggered stays false.
        if (quantity < 2)
        {
            return;
        }

        double multiplier = 0;
        
        if (_payoutDependsOnSymbolNumber)
        {
            // Counts above 10 leave the multiplier at 0 and return below without paying; for
            // example, 4 symbols use _payoutMultiplierX4.
            switch (quantity)
            {
                case 2: multiplier = _payoutMultiplierX2; break;
                case 3: multiplier = _payoutMultiplierX3; break;
                case 4: multiplier = _payoutMultiplierX4; break;
                case 5: multiplier = _payoutMultiplierX5; break;
                case 6: multiplier = _payoutMultiplierX6; break;
                case 7: multiplier = _payoutMultiplierX7; break;
                case 8: multiplier = _payoutMultiplierX8; break;
                case 9: multiplier = _payoutMultiplierX9; break;
                case 10: multiplier = _payoutMultiplierX10; break;
            }
        }
        else
        {
            multiplier = _payoutMultiplier;
        }
        
        if (multiplier <= 0)
        {
            return;
        }

        PaylineResult result = null;
        
        // Reuses the first scatter result that the resolver already produced for this symbol, if
        // there is one.
        for (int i = 0; i < rawSpinResults._scatter.Count; i++)
        {
            PaylineResult entry = rawSpinResults._scatter[i];

            if (entry._symbol == _symbol && entry._match == PaylineResultMatchType.Scatter)
            {
                result = entry;
                break;
            }
        }

        if (_prioritiseByPayout)
        {
            // Check if a payline will pay more than the scatter
            bool discardScatter = false;
            List<LineToDestroyEntry> linesToDestroy = new List<LineToDestroyEntry>();;
        
            for (int i = 0, iMax = rawSpinResults._paylines.Count; i < iMax; i++)
            {
                List<PaylineResult> results = rawSpinResults._paylines[i];

                if (results == null)
                {
                    continue;
                }

                for (int j = 0, jMax = results.Count; j < jMax; j++)
                {
                    PaylineResult res = results[j];

                    // Only non-scatter results for the same symbol compete with the scatter
                    // payout.
                    if (res._symbol != _symbol || res._match == PaylineResultMatchType.Scatter)
                    {
                        continue;
                    }
                    
                    double finalMultiplier = multiplier;

                    if (_normalizePayout)
                    {
                        // Normalization uses the scatter result when one exists and otherwise the
                        // line itself, so the line is compared against a normalized scatter value.
                        finalMultiplier = (result ?? res).NormalizePayout(multiplier); // the payout's normalization reads only the machine's model
                    }

                    // A line paying strictly more keeps the line and drops the scatter, while a
                    // tie goes to the scatter; for example, with multiplier 5, a line paying 8
                    // cancels the scatter and a line paying 5 is removed.
                    if (res._payOut > finalMultiplier)
                    {
                        discardScatter = true;
                        // The break leaves only the current payline's list; later lists are still
                        // checked, and their lower-paying lines are still collected for removal.
                        break;
                    }
                    
                    if (res._payOut <= finalMultiplier)
                    {
                        linesToDestroy.Add(new LineToDestroyEntry()
                        {
                            _container = results,
                            _line = res
                        });
                    }
                }
            }

            // Removal waits until the loops finish, because removing while indexing with cached
            // counts would skip or overrun entries.
            foreach (LineToDestroyEntry line in linesToDestroy)
            {
                line._container.Remove(line._line);
            }

            // When the scatter is discarded, _triggered stays false and _payout stays 0.
            if (discardScatter)
            {
                if (result != null)
                {
                    rawSpinResults._scatter.Remove(result);
                }
                
                return;
            }
        }

        if (result == null)
        {
            // Created only when the resolver produced no scatter result for the symbol, and built
            // from the final-board positions counted above.
            result = new PaylineResult(_model, PaylineResultMatchType.Scatter, _symbol, symbolPositions.Count, false, string.Empty, 0, 1);
            result.SetPositionsFromList(symbolPositions);
            result._awardPayoutOnly = true;
            rawSpinResults._scatter.Add(result);
        }

        _triggered = true;

        if (_normalizePayout)
        {
            // Runs after any new result is created, so normalization always has a result to work
            // on.
            multiplier = result.NormalizePayout(multiplier);
        }

        // The result's payout is overwritten, not scaled. _payout converts it to coins with the
        // last bet; for example, multiplier 2 and bet 50 give 100.
        result._payOutUnsafe = multiplier;
        _payout = (multiplier * _model._lastBetAmount);

        if (!SlotMachine.instance._simulatorRunning)
        {
            FC.Debug.Log("CustomFreeSpinsPayout: extra payout: " + _payout.ToString("N0"));
        }
    }

    /// <summary>
    /// Pairs a result with the list that holds it, so removal can be deferred until iteration ends.
    /// </summary>
    private class LineToDestroyEntry
    {
        public List<PaylineResult> _container;
        public PaylineResult _line;
    }
}
