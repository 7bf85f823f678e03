/*
 * During free spins, awards a coin prize scaled by the bet when every reel named in _symbols shows
 * at least one of its listed symbols on the final board. On each spin's post-processing it
 * rebuilds a shuffle bag from _weights, resets the triggered state and collects the matching
 * cells. On a trigger it draws a multiplier and adds multiplier × last bet to the summary payout.
 * The collected positions are kept for the view and also stop the overlay mechanic from placing
 * symbols on those cells. Reels not named in _symbols do not affect the trigger.
 */
using System.Collections.Generic;
using URandom;
using JsonFx.Json;

public class CustomCoinRewards : CustomMechanics {
    [System.Serializable]
    public class SymbolEntry {
        public SymbolValue _symbol;
        public int _reelId;
    }

    [System.Serializable]
    public class Weight {
        public int _quantity;
        public int _multiplier;
    }

    /// <summary>
    /// A cell on the final board: _col is the reel index and _row is the visible row.
    /// </summary>
    public class SymbolPosition {
        public int _row = -1;
        public int _col = -1;
    }

    [JsonSerialize]
    public List<SymbolEntry> _symbols;

    [JsonSerialize]
    public List<Weight> _weights;

    private ShuffleBagCollection<int> _weightsBag;

    public bool _triggered { get; private set; }
    public double _winAmount { get; private set; }
    public List<SymbolPosition> _symbolPositions { get; private set; }

    protected override void Init() {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        var overlay = _model.GetCustomMechanics<CustomOverlaySymbols>();
        if (overlay != null) {
            overlay.ShouldPlaceOverlaySymbols += ShouldPlaceOverlaySymbols;
        }
    }

    /// <summary>
    /// Each weight's multiplier is added with _quantity as its count, so draws follow the
    /// quantities; for example, 3 of ×2 and 1 of ×10 make ×2 three times as likely.
    /// </summary>
    void InitWeightsBag() {
        var rnd = _model._brain._secureRnd._rand;
        _weightsBag = new ShuffleBagCollection<int>(rnd);
        foreach (var w in _weights) {
            _weightsBag.Add(w._multiplier, w._quantity);
        }
    }

    public override void Unload() {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        var overlay = _model.GetCustomMechanics<CustomOverlaySymbols>();
        if (overlay != null) {
            overlay.ShouldPlaceOverlaySymbols -= ShouldPlaceOverlaySymbols;
        }
    }

    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary) {
        // The bag is rebuilt on every spin, so draws never carry over between spins.
        InitWeightsBag();
        _triggered = false;
        _symbolPositions = new List<SymbolPosition>();

        bool shouldTrigger = false;
        var positions = new List<SymbolPosition>();
        // Outside free spins shouldTrigger stays false and nothing is awarded.
        if (_model._isFreeSpinning) {
            shouldTrigger = true;
            var board = _model._symbolCollectionManagerModel._finalBoard;
            for (int reelId = 0; reelId < _model._reels.Length; reelId++) {
                bool contains = false;
                bool hasReelInList = false;
                for (int i = 0; i < _symbols.Count; i++) {
                    var symbol = _symbols[i];
                    if (symbol._reelId != reelId) {
                        continue;
                    }
                    hasReelInList = true;
                    for (int symbolY = 0; symbolY < _model._reels[reelId]._numSymbolsVisible; symbolY++) {
                        var data = board[reelId, symbolY];
                        if (data._symbolValue != symbol._symbol) {
                            continue;
                        }
                        positions.Add(new SymbolPosition{
                            _col = reelId,
                            _row = symbolY
                        });
                        contains = true;
                    }
                }
                // Any listed reel with no match cancels the trigger. For example, with reels 0 and
                // 4 listed and reel 4 lacking its symbol, nothing pays. If no reel is listed at
                // all, the trigger stays true with no positions.
                if (!contains && hasReelInList) {
                    shouldTrigger = false;
                }
            }
        }

        if (shouldTrigger) {
            _triggered = true;
            foreach (var p in positions) {
                _symbolPositions.Add(p);
            }
        }

        if (_triggered) {
            var mul = _weightsBag.Next();
            // For example, a drawn ×5 on a last bet of 100 gives _winAmount 500, which is added to
            // _totalPayout.
            _winAmount = mul * _model._lastBetAmount;
            summary._totalPayout += _winAmount;
            if (!SlotMachine.instance._simulatorRunning) {
                FC.Debug.LogFormat("CustomCoinRewards: you won x{0:N0} {1:N0}", mul, _winAmount);
            }
        }
    }

    /// <summary>
    /// While triggered, returns false for any cell in _symbolPositions, which keeps overlay symbols
    /// off the coin cells; every other cell returns true.
    /// </summary>
    bool ShouldPlaceOverlaySymbols(int x, int y) {
        if (_triggered) {
            for (int i = 0; i < _symbolPositions.Count; i++) {
                var p = _symbolPositions[i];
                if (p._col == x && p._row == y) {
                    if (!SlotMachine.instance._simulatorRunning) {
                        FC.Debug.LogWarningFormat("not placing {0} {1}", x, y);
                    }
                    return false;
                }
            }
        }
        return true;
    }
}
