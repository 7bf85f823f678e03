/*
 * Maps a payline result's reel and row pairs to world positions from the running SlotMachine's
 * position grid, and builds a "reel:row " text of the same pairs. A bare row array can also be
 * wrapped into an in-a-row result covering reels 0 upward.
 */
using System.Text;
using UnityEngine;

// The cells of a payline result on the board and their positions in the world, as the payline views draw them.
public class PaylineSymbolPositions
{
	public PaylineResult _paylineResult;
	public Vector3[] _positions;
	public string _string;

	public PaylineSymbolPositions(PaylineResult result)
	{
		_paylineResult = result;
		Setup();
	}

	public PaylineSymbolPositions(int[] symbolPositions)
	{
		// Needs SlotMachine.instance to exist, while Setup itself works without one.
		_paylineResult = new PaylineResult(SlotMachine.instance._model);
		_paylineResult._match = PaylineResultMatchType.InARow;
		_paylineResult._count = symbolPositions.Length;
		_paylineResult._symbolPositions = symbolPositions;
		_paylineResult._reelPositions = new int[symbolPositions.Length];
		for (int i = 0; i < symbolPositions.Length; i++)
		{
			_paylineResult._reelPositions[i] = i;
		}
		Setup();
	}

	private void Setup()
	{
		int[] rows = _paylineResult._symbolPositions;
		int[] reels = _paylineResult._reelPositions;
		// The shorter array sets the count, so extra entries in either one are ignored.
		int count = Mathf.Min(rows.Length, reels.Length);
		Vector3[,] boardPositions = SlotMachine.instance != null ? SlotMachine.instance._symbolPositions : null;

		_positions = new Vector3[count];
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < count; i++)
		{
			// Cells outside the grid, or any cell when there is no machine, stay at Vector3.zero
			// but still appear in _string; rows {1, 0, 2} give "0:1 1:0 2:2 ".
			if (boardPositions != null && reels[i] < boardPositions.GetLength(0) && rows[i] < boardPositions.GetLength(1))
			{
				_positions[i] = boardPositions[reels[i], rows[i]];
			}
			sb.Append(reels[i]).Append(':').Append(rows[i]).Append(' ');
		}
		_string = sb.ToString();
	}

	public SlotReelSymbol GetSymbolForIdx(int index)
	{
		// The row is shifted by EXTRA_SYMBOLS_TOP before this lookup, unlike the grid lookup in
		// Setup.
		return SlotMachine.instance.GetSymbolForPosition(_paylineResult._reelPositions[index],
			_paylineResult._symbolPositions[index] + SlotReelModel.EXTRA_SYMBOLS_TOP);
	}
}
