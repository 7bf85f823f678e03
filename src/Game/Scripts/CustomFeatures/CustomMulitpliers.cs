/*
 * Multiplies the payouts of configured symbols in a spin's raw results before the model picks the
 * best result per payline. Each SymbolEntry is first filtered by spin mode. It is then applied
 * either to every payline's result list (InARow) or to the scatter list (Scatter). A matching
 * result's payout is scaled by a flat multiplier or by one chosen from its symbol count, and
 * _triggered reports whether any multiplier was applied in the latest evaluation.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class CustomMulitpliers : CustomMechanics
{
    public enum SpinMode
    {
        Normal,
        FreeSpins,
        Both
    }

    [JsonSerialize]
    public List<SymbolEntry> _symbols = new List<SymbolEntry>();

    public bool _triggered {get; private set;}

    protected override void Init()
    {
        _triggered = false;
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    private void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        // Reset on each evaluation, so _triggered reflects only this spin.
        _triggered = false;

        foreach (SymbolEntry sym in _symbols)
        {
			// Normal entries apply only in base spins, FreeSpins entries only during free spins,
			// and Both entries in either.
			if (_model._isFreeSpinning && sym._spinMode == SpinMode.Normal)
			{
				continue;
			}

			if (!_model._isFreeSpinning && sym._spinMode == SpinMode.FreeSpins)
			{
				continue;
			}

            if (sym._match == PaylineResultMatchType.None)
            {
                FC.Debug.LogError("Match type cannot be None");
            }
            else if (sym._match == PaylineResultMatchType.InARow)
            {
                for (int i = 0, iMax = rawSpinResults._paylines.Count; i < iMax; i++)
                {
                    List<PaylineResult> results = rawSpinResults._paylines[i];

                    // Paylines with no results hold null and are skipped.
                    if (results != null)
                    {
                        ApplyMultiplier(sym, results);
                    }
                }
            }
            else if (sym._match == PaylineResultMatchType.Scatter)
            {
                ApplyMultiplier(sym, rawSpinResults._scatter);
            }
        }
    }


    private void ApplyMultiplier(SymbolEntry sym, List<PaylineResult> results)
    {
        for (int i = 0; i < results.Count; i++)
        {
            PaylineResult res = results[i];

            if (res._symbol != sym._symbol)
            {
                continue;
            }

            // A result with the right symbol but a different match type is skipped, so an InARow
            // entry never scales a Scatter result, or the reverse.
            if (res._match != sym._match)
            {
                if (!_model.SimulatorRunning())
                {
                    FC.Debug.LogError("Why different match type here!");
                }
                continue;
            }

            float multiplier = 0f;

            // Counts outside 1 to 5 leave the multiplier at 0 and the result unchanged; for
            // example, a count of 3 with X3 set to 2 doubles the payout.
            if (sym._payoutDependsOnSymbolNumber)
            {
                switch (res._count)
                {
                    case 1: multiplier = sym._payoutMultiplierX1; break;
                    case 2: multiplier = sym._payoutMultiplierX2; break;
                    case 3: multiplier = sym._payoutMultiplierX3; break;
                    case 4: multiplier = sym._payoutMultiplierX4; break;
                    case 5: multiplier = sym._payoutMultiplierX5; break;
                }
            }
            else
            {
                multiplier = sym._payoutMultiplier;
            }

            // Zero and negative multipliers are ignored. The recorded _multiplier is truncated to
            // int, so 1.5 scales the payout by 1.5 but is stored as 1.
            if (multiplier > 0)
            {
                res._payOut *= multiplier;
                res._multiplier = (int)multiplier;
                _triggered = true;
            }
        }
    }

    [System.Serializable]
    public class SymbolEntry
    {
        /// <summary>
        /// One multiplier rule: the symbol, match type and spin mode that select results, plus
        /// either a flat multiplier or per-count multipliers for 1 to 5 symbols.
        /// </summary>
        public SymbolValue _symbol = SymbolValue.Hi_Scatter;
        public PaylineResultMatchType _match = PaylineResultMatchType.InARow;
        [JsonSerialize] public float _payoutMultiplier;
        [JsonSerialize] public bool _payoutDependsOnSymbolNumber;
        [JsonSerialize] public float _payoutMultiplierX1;
        [JsonSerialize] public float _payoutMultiplierX2;
        [JsonSerialize] public float _payoutMultiplierX3;
        [JsonSerialize] public float _payoutMultiplierX4;
        [JsonSerialize] public float _payoutMultiplierX5;
        public SpinMode _spinMode = SpinMode.Both;
    }
}
