/*
 * Raises the payouts of in-a-row payline results before the best result per payline is chosen,
 * based on how often each configured symbol substitutes in that result. For every candidate
 * result, the factors of all configured entries are multiplied together. The product is then
 * applied to both the payout and the result's own multiplier.
 */
using UnityEngine;
using FC.Architecture;
using System;

public class CustomSubstitutionMultiplier : CustomMechanics
{
    [Serializable]
    public class Multiplier
    {
        public SymbolValue _symbol;
        public int _multiplier;
        /// <summary>
        /// When true, the factor is raised to the power of the number of substitutions; when false,
        /// it applies once however many substitutions occur.
        /// </summary>
        public bool _stack = true;
    }

    public System.Collections.Generic.List<Multiplier> _multipliers = new System.Collections.Generic.List<Multiplier>();

    protected override void Init ()
    {
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    private void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        for (int i = 0, iLen = rawSpinResults._paylines.Count; i < iLen; i++)
        {
            System.Collections.Generic.List<PaylineResult> results = rawSpinResults._paylines[i];
            if (results == null)
            {
                continue;
            }

            for (int j = 0, jlen = results.Count; j < jlen; j++)
            {
                PaylineResult result = results[j];

                int substitutionMultiplier = 1;
                for (int k = 0, klen = _multipliers.Count; k < klen; k++)
                {
                    Multiplier multiplier = _multipliers[k];

                    // Results of other match types, such as scatter results, keep a factor of 1.
                    if (result._match == PaylineResultMatchType.InARow)
                    {
                        int numSubstitutions = 0;
                        // Scatter-on-payline results are counted against their real symbol
                        // positions; all other results pass their match count instead.
                        if (result._isScatterOnPayline)
                        {
                            numSubstitutions = result._processPaylineData.NumSubstitutionsOnAny(multiplier._symbol, result._realSymbolPositions);
                        }
                        else
                        {
                            numSubstitutions = result._processPaylineData.NumSubstitutionsOnLeft(multiplier._symbol, result._count);
                        }

                        if (numSubstitutions > 0)
                        {
                            if (multiplier._stack)
                            {
                                // Example: a factor of 2 with 3 substitutions gives 2^3 = 8, and
                                // the float power is truncated back to int. A stacked factor of 2
                                // with two substitutions, together with an unstacked factor of 3,
                                // gives 4 * 3 = 12.
                                substitutionMultiplier *= (int)Mathf.Pow(multiplier._multiplier, numSubstitutions);
                            }
                            else
                            {
                                substitutionMultiplier *= multiplier._multiplier;
                            }
                        }
                    }
                }

                // A product of 1 or less leaves the payout and the multiplier unchanged.
                if (substitutionMultiplier > 1)
                {
                    result._payOut = result._payOut * substitutionMultiplier;
                    result._multiplier *= substitutionMultiplier;
                }
            }
        }
    }
}
