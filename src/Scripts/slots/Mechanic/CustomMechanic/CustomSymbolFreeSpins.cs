/*
 * Detects free-spin triggers after each spin's results are processed. For every reel of the final
 * board it counts the cells holding the configured symbol. Each reel whose count equals the
 * required number exactly adds a fixed number of free spins and records its cells. The trigger
 * flag, the spin total and the index-aligned reel and row lists are rebuilt at the start of every
 * pass, and other components read them until the next spin.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomSymbolFreeSpins : CustomMechanics
{
    [JsonFx.Json.JsonSerialize]
    public SymbolValue _symbol;

    [JsonFx.Json.JsonSerialize]
    public int _numberPerReelRequired;

    [JsonFx.Json.JsonSerialize]
    public int _freeSpinsPerSymbol;

    [JsonFx.Json.JsonSerialize]
    public bool _usingCustomAnimation;

    public List<int> _reelPositions { get; private set; }
    public List<int> _symbolPositions { get; private set; }
    public bool _triggered { get; private set; }
    public int _freeSpins { get; private set; }

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

	/// <summary>
	/// Entry i of _reelPositions and entry i of _symbolPositions together name one cell. Both lists
	/// are created in OnPostProcessSpinResults, so this needs at least one processed spin before it
	/// is called.
	/// </summary>
	public bool ContainsSymbol( int reelId, int col )
	{
		for( int i = 0; i < _reelPositions.Count; i++ )
		{
			if( _reelPositions[ i ] == reelId && _symbolPositions[ i ] == col )
			{
				return true;
			}
		}
		return false;
	}

    private void OnPostProcessSpinResults( List<PaylineResult> results, SpinResultSummary summary )
    {
        _triggered = false;
        _freeSpins = 0;
        _symbolPositions = new List<int>();
        _reelPositions = new List<int>();
        List<int> winningReels = new List<int>();
        List<int> winningPositions = new List<int>();

        SymbolSpriteData[,] finalBoard = _model._symbolCollectionManagerModel._finalBoard;
        // Dimension 0 of the board is walked as reels and dimension 1 as rows within a reel.
        for( int i = 0; i < finalBoard.GetLength( 0 ); i++ )
        {
            int numSymbols = 0;
            List<int> indices = new List<int>();
            for( int j = 0; j < finalBoard.GetLength( 1 ); j++ )
            {
                SymbolValue symbol = finalBoard[ i, j ]._symbolValue;
                if( symbol == _symbol )
                {
                    numSymbols++;
                    indices.Add( j );
                }
            }

            if( numSymbols == _numberPerReelRequired )
            {
                _triggered = true;
                _freeSpins += _freeSpinsPerSymbol;
				for( int j = 0; j < indices.Count; j++ )
				{
					_reelPositions.Add( i );
					_symbolPositions.Add( indices[ j ] );
				}

                // Only a reel filled from top to bottom gets a payline entry, recorded once with
                // row 0 as its position.
                if( _numberPerReelRequired == finalBoard.GetLength( 1 ) ) // winning symbols on consecutive rows
                {
                    winningReels.Add( i );
                    winningPositions.Add( 0 );
                }
                else
                {
                    FC.Debug.LogError("Payline symbol positions should be fixed.");
                }
            }
        }

        if( _triggered )
        {
            if( !_usingCustomAnimation )
            {
                // The count passed here is the number of full reels collected above, such as 2
                // when two whole reels hold the symbol.
                PaylineResult result = new PaylineResult( _model, PaylineResultMatchType.Scatter, _symbol, winningReels.Count, false, string.Empty, 0, 1 );
                summary._freeSpinsPaylines.Add( result );
                results.Add( result );

                if( winningReels.Count > 0 && winningPositions.Count > 0 )
                {
                    result._reelPositions = winningReels.ToArray();
                    result._symbolPositions = winningPositions.ToArray();
                }
            }

            // Set only when something triggered, so a free-spin value already in the summary is
            // kept otherwise.
            summary._freeSpins = _freeSpins;
        }
    }
}
