/*
 * Adds configured symbol combinations to the spin resolver's payout table and pays a payline when
 * its symbols satisfy one. Init merges both combination lists, appends one payout entry per
 * combination under its name, and subscribes to payout processing. For each processed entry whose
 * source name matches a combination, Match decides the win, and a triggered match becomes an
 * in-a-row PaylineResult added to the payline data. Combination matches reel by reel and allows
 * substitutes through the resolver. AndCombination counts symbols from two sets regardless of
 * position.
 */
using System.Collections.Generic;

public class CustomCombinationPayouts : CustomMechanics {
    [System.Serializable]
    public class CombinationBase {
        public string _name;
        public float[] _payouts;
        public bool _isSpecial;

        /// <summary>
        /// The base versions report no trigger, no win symbol and a count of 0; both subclasses
        /// override them.
        /// </summary>
        public virtual MatchResult Match(SlotMachineSpinResolverModel.ProcessPaylineData data, SlotMachineModel model, PayoutTable.Entry entry) {
            return new MatchResult();
        }

        public virtual SymbolValue GetWinSymbol() {
            return SymbolValue.None;
        }

        public virtual int GetWinCount() {
            return 0;
        }
    }

    [System.Serializable]
    public class Combination : CombinationBase {
        [System.Serializable]
        public class SymbolGroup {
            public List<SymbolValue> _s;
        }

        public List<SymbolGroup> _symbols;
        public bool _allowFullWilds;

        public override MatchResult Match(SlotMachineSpinResolverModel.ProcessPaylineData data, SlotMachineModel model, PayoutTable.Entry entry) {
            MatchResult res = new MatchResult();
            // A copy is used so substitutions recorded in _replacedSymbols leave data._symbols
            // unchanged.
            res._replacedSymbols = (SymbolValue[])data._symbols.Clone();
            int wildCount = 0;

            for (int i = 0; i < data._symbols.Length; i++) {
                var s = data._symbols[i];
                // A payline longer than _symbols fails. A shorter one is checked only over its own
                // length, so any extra groups are ignored.
                if (i >= _symbols.Count) {
                    res._triggered = false;
                    return res;
                }
                bool contains = false;
                if (_symbols[i]._s.Contains(s)) {
                    contains = true;
                }
                if (!contains) {
                    foreach (var ss in _symbols[i]._s) {
                        // Runs only when there is no direct match. The first group symbol that the
                        // resolver lets the shown symbol stand in for at reel i is recorded and
                        // counted as a wild.
                        if (model._spinResolver.CanSubstitute(data._symbols[i], ss, i)) {
                            contains = true;
                            res._didSubstitution = true;
                            res._replacedSymbols[i] = ss;
                            wildCount++;
                            break;
                        }
                    }
                }
                if (!contains) {
                    res._triggered = false;
                    return res;
                }
            }

            if (_allowFullWilds) {
                res._triggered = true;
                return res;
            } else if (wildCount == data._symbols.Length) {
                res._triggered = false;
                return res;
            } else {
                res._triggered = true;
                return res;
            }
        }

        public override SymbolValue GetWinSymbol() {
            if (_symbols.Count > 0 && _symbols[0]._s.Count > 0) {
                return _symbols[0]._s[0];
            }
            return SymbolValue.None;
        }
        /// <summary>
        /// The win count is the number of groups and is also the index used to read the payout from
        /// the entry.
        /// </summary>
        public override int GetWinCount() {
            return _symbols.Count;
        }
    }

    [System.Serializable]
    public class AndCombination : CombinationBase {
        [System.Serializable]
        public class ConditionPart {
            public int _count;
            public List<SymbolValue> _symbols;
        }
        public ConditionPart _leftPart;
        public ConditionPart _rightPart;

        public override MatchResult Match(SlotMachineSpinResolverModel.ProcessPaylineData data, SlotMachineModel model, PayoutTable.Entry entry) {
            int matchLeft = 0;
            int matchRight = 0;
            MatchResult res = new MatchResult();
            res._replacedSymbols = (SymbolValue[])data._symbols.Clone();
            for (int i = 0; i < data._symbols.Length; i++) {
                var s = data._symbols[i];
                // A symbol found in both sets counts toward both sides, and no substitution is
                // tried. Counts must match exactly; for example, 3 left symbols against a required
                // left count of 2 fails.
                if (_leftPart._symbols.Contains(s)) {
                    matchLeft++;
                }
                if (_rightPart._symbols.Contains(s)) {
                    matchRight++;
                }
            }
            if (matchLeft == _leftPart._count && matchRight == _rightPart._count) {
                res._triggered = true;
                return res;
            }

            res._triggered = false;
            return res;
        }

        public override SymbolValue GetWinSymbol() {
            // The win symbol is the first left-part symbol, and the win count is the sum of both
            // required counts.
            return _leftPart._symbols[0];
        }
        public override int GetWinCount() {
            return _leftPart._count + _rightPart._count;
        }
    }

    public class MatchResult {
        public bool _triggered;
        public bool _didSubstitution;
        public SymbolValue[] _replacedSymbols;
    }

    public List<Combination> _combinations = new List<Combination>();
    public List<AndCombination> _andCombinations = new List<AndCombination>();

    /// <summary>
    /// Both lists are merged here in Init, Combination entries before AndCombination. Lookup by
    /// name returns the first match, so a duplicate name resolves to the earlier entry.
    /// </summary>
    List<CombinationBase> _allCombinations = new List<CombinationBase>();

    protected override void Init() {
        _combinations.ForEach(a => _allCombinations.Add(a));
        _andCombinations.ForEach(a => _allCombinations.Add(a));

        var payoutTable = _model._spinResolver._payoutTable;
        foreach (var comb in _allCombinations) {
            var payoutEntry = new PayoutTable.Entry();
            // Entries are appended to the resolver's shared payout table and detected from the
            // left.
            payoutTable._payOuts.Add(payoutEntry);
            payoutEntry._payouts = comb._payouts;
            payoutEntry._source = PayoutTable.Source.CreateCombination(comb._name, comb.GetWinSymbol());
            payoutEntry._detectionMode = PayoutTable.DetectionMode.OnLeft;
        }

        _model.OnProcessPayout += OnProcessPayout;
    }

    public override void Unload() {
        _model.OnProcessPayout -= OnProcessPayout;
    }

    void OnProcessPayout(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data) {
        if (_model._themeConfig._use1024Paylines) {
            FC.Debug.LogError("OnProcessPayout not called yet for WTP machines");
        }
        var c = _allCombinations.Find(x => x._name == entry._source._name);
        // Entries with no combination of that name are ignored.
        if (c == null) {
            return;
        }

        var res = c.Match(data, _model, entry);
        if (res._triggered) {
            if (!_brain._slotMachine._simulatorRunning) {
                FC.Debug.Log("Combo match " + c._name);
            }
            // New payline data is built from the original data and the match result; its positions
            // become the result's symbol positions.
            var newData = new SlotMachineSpinResolverModel.ProcessPaylineData(data, res);

            PaylineResult result = new PaylineResult(_model, 
                PaylineResultMatchType.InARow, c.GetWinSymbol(),
                c.GetWinCount(), true, c._name, 
                0, 1);
            result._symbolPositions = newData._positions;
            result._processPaylineData = newData;
            result._tag = "combo:"+c._name;
            result._isSpecialCombination = c._isSpecial;
            result._match = PaylineResultMatchType.InARow;
            // The payout is read at index GetWinCount from the processed entry and then normalized
            // by the result.
            result._payOut = result.NormalizePayout(entry.GetPayout(c.GetWinCount()));
            result._showPayline = true;

            // The result is appended to the incoming data's results list, not returned.
            data._results.Add(result);
        }
    }
}
