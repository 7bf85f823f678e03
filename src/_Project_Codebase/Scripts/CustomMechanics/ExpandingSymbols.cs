/*
 * Decides during spin resolution which reels turn entirely into an expanding symbol, and writes
 * the result into the model's final board. For each reel it finds the first visible cell holding
 * one of _expandingSymbols and rolls against the normal or free-spin probability. With
 * _expandAtOnce set, one roll serves all reels. On success it fills the whole reel with that
 * symbol and records the cell in _symbolsToExpand. If no winning payline of the changed board
 * passes through a recorded cell, the saved board is restored and the records are cleared.
 * ExpandingSymbolsView reads _symbolsToExpand to play the matching effects.
 */
using UnityEngine;
using ZENLANIX; // THU01NOV2017 - Serialization upgrade
using JsonFx.Json; // THU01NOV2017 - Serialization upgrade

/// <summary>
/// Record of one reel's found symbol; _willExpand is false when the roll failed, so the view can
/// still react to a hit that did not expand.
/// </summary>
public class SymbolToExpand
{
	public SymbolValue _symbolValue;
	public bool _willExpand;

	public SymbolToExpand(SymbolValue symbolValue, bool willExpand)
	{
		_symbolValue = symbolValue;
		_willExpand = willExpand;
    }

    public SymbolToExpand()
    {
        _symbolValue = SymbolValue.None;
        _willExpand = false;
    }
}

public class ExpandingSymbols : CustomMechanics
{
	[JsonSerialize] // THU01NOV2017 - Serialization upgrade
	public SymbolValue[] _expandingSymbols;
	[JsonSerialize] // THU01NOV2017 - Serialization upgrade
	public bool _expandAtOnce = true;
	[JsonSerialize] // THU01NOV2017 - Serialization upgrade
	public float _expandProbabilityNormal = 0.5f;
	[JsonSerialize] // THU01NOV2017 - Serialization upgrade
	public float _expandProbabilityFreeSpins = 1f;

	public bool _triggered { get; private set; }
	/// <summary>
	/// Sized [reels, visible rows of reel 0]; null where no expanding symbol was found, with at
	/// most one entry per reel.
	/// </summary>
	public SymbolToExpand[,] _symbolsToExpand { get; private set; }
	private SymbolValue[,] _initialBoard { get; set; }

	private bool _expandAtOnceThisSpin;

	protected override void Init()
	{
		_triggered = false;
		_model.OnSpinReels += ModelOnSpinReels;
	}

	public override void Unload()
	{
		_model.OnSpinReels -= ModelOnSpinReels;
    }
	
	private void ModelOnSpinReels()
    {

		_triggered = false;
		_expandAtOnceThisSpin = false;
		// Fresh arrays each spin keep the previous spin's records out of this one.
		_symbolsToExpand = new SymbolToExpand[_model._numReels, _model._reels[0]._numSymbolsVisible];

		SaveInitialBoard();

		for (int reelId = 0; reelId < _model._numReels; reelId++)
        {
			CalculateSymbolsToExpand(reelId);
		}

		if (_triggered)
		{
			if (!EffectedPaylines()) // do not expand symbols if they were not part of some winning payline
			{
				_triggered = false;
				_expandAtOnceThisSpin = false;
				_symbolsToExpand = new SymbolToExpand[_model._numReels, _model._reels[0]._numSymbolsVisible];
                RestoreInitialBoard(); // whole winning symbol board has possibly been modified at this point, restore it from initial board
			}
		}
	}

	private void SaveInitialBoard()
	{
		_initialBoard = new SymbolValue[_model._numReels, _model._reels[0]._numSymbolsVisible];

		for (int reelId = 0; reelId < _model._numReels; reelId++)
		{
			for (int index = 0; index < _model._reels[0]._numSymbolsVisible; index++)
			{
				_initialBoard[reelId, index] = _model._symbolCollectionManagerModel._finalBoard[reelId, index]._symbolValue;
			}
		}
	}

	private void RestoreInitialBoard()
	{
		for (int reelId = 0; reelId < _model._numReels; reelId++)
		{
			for (int index = 0; index < _model._reels[0]._numSymbolsVisible; index++)
			{
				_model._symbolCollectionManagerModel._finalBoard[reelId, index]._symbolValue = _initialBoard[reelId, index];
			}
		}
	}

	private bool EffectedPaylines()
	{
		var spinResults = _model.GetSpinResults(_model._symbolCollectionManagerModel._finalBoard);

		for (int j = 0; j < spinResults.Count; j++)
		{
			var paylineResult = spinResults[j];
			for (int i = 0; i < paylineResult._symbolPositions.Length; i++)
			{
				// Any recorded cell counts, including ones whose roll failed, as long as a payline
				// result passes through it.
				if (_symbolsToExpand[paylineResult._reelPositions[i], paylineResult._symbolPositions[i]] != null)
				{
					return true;
				}
			}
		}

		return false;
	}

	private void CalculateSymbolsToExpand(int reelId)
	{
		var reel = _model._reels[reelId];

		// Check expand at once for this spin
		if (_expandAtOnce && reelId == 0)
        {
			// With _expandAtOnce, the single roll made on reel 0 decides for every reel, even when
			// reel 0 holds no expanding symbol.
			_expandAtOnceThisSpin = CheckExpand(reelId);
		}

		bool symbolFound = false;
		int index = reel._middleSymbol;
		SymbolValue symbolValue = SymbolValue.None;
		int symbolsVisible = reel._numSymbolsVisible;
		// Scans rows top to bottom and, within each row, _expandingSymbols in order, stopping at
		// the first match. For example, a match in row 1 wins over one in row 2.
		for (int i = 0; i < symbolsVisible; i++)
		{
			for (int j = 0, count = _expandingSymbols.Length; j < count; j++)
			{
				SymbolValue expandSymbol = _expandingSymbols[j];
				if (_model._symbolCollectionManagerModel._finalBoard[reelId, i]._symbolValue == expandSymbol)
				{
					symbolFound = true;
					symbolValue = expandSymbol;
					index = i;
					break;
				}
			}
			if (symbolFound)
				break;
		}

		if (symbolFound)
        {
			bool expand = _expandAtOnce ? _expandAtOnceThisSpin : CheckExpand(reelId);
			if (expand)
            {
				for (int i = 0; i < symbolsVisible; i++)
				{
					_model._symbolCollectionManagerModel._finalBoard[reelId, i]._symbolValue = symbolValue;
				}
				_triggered = true;
			}
            // Recorded even when expand is false, so the view can play its no-expand sound for
            // this cell.
            _symbolsToExpand[reelId, index] = new SymbolToExpand(symbolValue, expand);
        }
	}

	private bool CheckExpand(int reelId)
	{
		var probability = _model._isFreeSpinning ? _expandProbabilityFreeSpins : _expandProbabilityNormal;
		// Example: outside free spins with probability 0.5, a draw of 0.42 expands and 0.61 does
		// not; at the default free-spin probability of 1, any draw up to 1 expands.
		return NextRandom() <= probability;
	}

	private float NextRandom()
	{
		return _brain._secureRnd._rand.NextSingle();
	}

}
