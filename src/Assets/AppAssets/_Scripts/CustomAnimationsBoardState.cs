/*
 * Builds a grid of reels by visible rows after each spin's results are post-processed. A cell is 0
 * if untouched, 1 if it is in a winning line, and 2 if it holds a three-symbol scatter or wild
 * win. Results that carry real symbol positions mark those cells 1 directly. The grid is replaced
 * on every spin and read through _state.
 */
using System.Collections.Generic;

public class CustomAnimationsBoardState : CustomMechanics {
    static public List<SymbolValue> _specialWinSymbols = new List<SymbolValue>{
        SymbolValue.Hi_Scatter,
        SymbolValue.Hi_Wild
    };

    public int[,] _state { get; private set; }

    protected override void Init() {
        _model.OnPostProcessSpinResults += ModelOnPostProcessSpinResults;
    }

    public override void Unload() {
        _model.OnPostProcessSpinResults -= ModelOnPostProcessSpinResults;
    }

    void ModelOnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary) {
        // The row count is taken from reel 0 and used for every reel.
        _state = new int[_model._numReels, _model._reels[0]._numSymbolsVisible];
        for (int i = 0; i < _model._numReels; i++) {
            for (int j = 0; j < _model._reels[0]._numSymbolsVisible; j++) {
                _state[i,j] = 0;
            }
        }
        foreach (var res in results) {
            if (res._realSymbolPositions.Count == 0) {
                for (int i = 0; i < res._symbolPositions.Length; i++) {
                    if (_specialWinSymbols.Contains(res._symbol) && res._count == 3) {
                        _state[ res._reelPositions[i], res._symbolPositions[i] ] = 2;
                    }
                    // A cell already set to 2 is never lowered. Other payline cells are marked
                    // only up to _count; for example, a 3-in-a-row on a 5-reel line marks
                    // positions 0 to 2.
                    if (_state[ res._reelPositions[i], res._symbolPositions[i] ] != 2
                        && res._match == PaylineResultMatchType.InARow
                        && i < res._count) {
                        _state[ res._reelPositions[i], res._symbolPositions[i] ] = 1;
                    }
                }
            } else {
                foreach (var sPos in res._realSymbolPositions) {
                    _state[sPos._reel, sPos._position] = 1;
                }
            }
        }
    }
}
