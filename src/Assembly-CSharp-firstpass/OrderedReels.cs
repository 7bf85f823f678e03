/*
 * Holds each of five reels' symbol strip with a current position, optional per-index weights
 * loaded into a shuffle bag, and per-index tall-symbol data. SetSymbols must run for a reel first,
 * because it stores the strip and builds the tall lists that Advance and GetSymbolsAtPosition
 * read. Every strip read wraps modulo the strip length.
 */
using System.Collections.Generic;

public class OrderedReels
{
	/// <summary>
	/// Returned by Advance: the symbol at one strip index plus that index's tall data, with -1
	/// marking unset tall fields.
	/// </summary>
	public class SymbolData
	{
		public SymbolValue _value;

		public int _reelStripPosition;

		public int _tallPosition = -1;

		public int _tallHeight = -1;
	}

	private SlotMachineModel _slotMachine;

	public List<SymbolValue>[] _symbols = new List<SymbolValue>[5];

	public List<int>[] _weights = new List<int>[5];

	public List<int>[] _tallPositions = new List<int>[5];

	public List<int>[] _tallHeights = new List<int>[5];

	public List<int> _spinningPositions = new List<int>();

	public bool _useWeights { get; private set; }

	public URandom.ShuffleBagCollection<int>[] _weightsShuffleBags { get; private set; }

	public OrderedReels(SlotMachineModel slotMachine)
	{
		_slotMachine = slotMachine;
		_spinningPositions = new List<int>();
		for (int i = 0; i < 5; i++)
		{
			_spinningPositions.Add(i);
		}
		_weightsShuffleBags = new URandom.ShuffleBagCollection<int>[5];
	}

	public void SetSymbols(int reelId, List<SymbolValue> data, int tallSymbolHeight, List<int> weights)
	{
		_symbols[reelId] = data;
		_weights[reelId] = weights;
		// Recomputed across all reels on each call: true only if some reel has a non-empty weight
		// list holding a value other than 1, so a list of all 1s counts as unweighted.
		_useWeights = System.Array.Exists(_weights, (List<int> w) => w != null && w.Count > 0 && CollectionExtensions.IsAny(w, (int a) => a != 1));
		_weightsShuffleBags[reelId] = new URandom.ShuffleBagCollection<int>(_slotMachine._brain._secureRnd._rand);
		for (int i = 0; i < data.Count; i++)
		{
			// Each strip index enters the bag with its weight, or 1 when weights is null or
			// shorter than the strip.
			_weightsShuffleBags[reelId].Add(i, (weights != null && i < weights.Count) ? weights[i] : 1);
		}
		SetupInitialTallPositions(reelId, tallSymbolHeight);
	}

	public int SymbolsCount(int reelId)
	{
		return _symbols[reelId].Count;
	}

	/// <summary>
	/// Decided by parity alone, without reading symbols: an even-length strip returns true when the
	/// current position and newPos differ in parity (20 symbols, 4 to 7), an odd-length one when
	/// they match (21 symbols, 4 to 6).
	/// </summary>
	public bool WouldPutBlankSymbolsTogether(int reelId, int newPos)
	{
		int num = _symbols[reelId].Count;
		int num2 = _spinningPositions[reelId];
		if (num % 2 == 0)
		{
			if (num2 % 2 != newPos % 2)
			{
				return true;
			}
		}
		else if (num % 2 == 1 && num2 % 2 == newPos % 2)
		{
			return true;
		}
		return false;
	}

	public void SetPosition(int reelId, int newPos)
	{
		_spinningPositions[reelId] = newPos;
	}

	/// <summary>
	/// Walks the strip downward, comparing each symbol with the one before it (index 0 with the
	/// last). Equal neighbours grow a run whose counter becomes the tall position; a mismatching
	/// symbol equal to the run's value still joins, then closes it. Runs also close at maxHeight,
	/// finalIndex and finalIndex + numVisibleSymbols, writing the height at the run's highest
	/// index. With maxHeight 3 and strip A,A,A,B: positions 2,1,0,-1, height 3 at index 2, other
	/// heights -1.
	/// </summary>
	public void UpdateTallPositions(int reelId, int maxHeight, int finalIndex, int numVisibleSymbols)
	{
		if (!_slotMachine._themeConfig._useTallSymbols)
		{
			return;
		}
		int num = -1;
		int num2 = _symbols[reelId].Count;
		SymbolValue symbolValue = SymbolValue.None;
		int num3 = -1;
		for (int num4 = num2 - 1; num4 >= 0; num4--)
		{
			SymbolValue symbolValue2 = _symbols[reelId][num4];
			SymbolValue symbolValue3 = _symbols[reelId][((num4 != 0) ? (num4 - 1) : (num2 - 1))];
			bool flag = false;
			if (symbolValue2 == symbolValue3)
			{
				if (num == -1)
				{
					symbolValue = symbolValue2;
					num3 = num4;
				}
				num++;
			}
			else
			{
				flag = true;
				if (symbolValue2 == symbolValue)
				{
					num++;
				}
				else
				{
					if (num == 0)
					{
						_tallPositions[reelId][0] = -1;
					}
					num = -1;
				}
			}
			_tallPositions[reelId][num4] = num;
			_tallHeights[reelId][num4] = -1;
			if (num4 == finalIndex || num4 == finalIndex + numVisibleSymbols)
			{
				if (num3 >= 0)
				{
					_tallHeights[reelId][num3] = num + 1;
					num3 = -1;
				}
				symbolValue = SymbolValue.None;
				num = -1;
			}
			if (flag || num + 1 == maxHeight)
			{
				if (num3 >= 0)
				{
					_tallHeights[reelId][num3] = num + 1;
					num3 = -1;
				}
				symbolValue = SymbolValue.None;
				num = -1;
			}
		}
	}

	/// <summary>
	/// Same downward walk as UpdateTallPositions, but inserting at the front so entries line up
	/// with strip indices. The mismatching top symbol only joins when that makes the run exactly
	/// tallSymbolHeight long, and runs cut short are reset to -1. Heights are all 0 here;
	/// UpdateTallPositions overwrites them.
	/// </summary>
	private void SetupInitialTallPositions(int reelId, int tallSymbolHeight)
	{
		int num = tallSymbolHeight - 1;
		int num2 = -1;
		int count = _symbols[reelId].Count;
		SymbolValue symbolValue = SymbolValue.None;
		_tallPositions[reelId] = new List<int>(count);
		_tallHeights[reelId] = new List<int>(count);
		List<int> list = _tallPositions[reelId];
		List<int> list2 = _tallHeights[reelId];
		if (!_slotMachine._themeConfig._useTallSymbols)
		{
			for (int i = 0; i < count; i++)
			{
				list.Add(-1);
				list2.Add(0);
			}
			return;
		}
		for (int num3 = count - 1; num3 >= 0; num3--)
		{
			SymbolValue symbolValue2 = _symbols[reelId][num3];
			SymbolValue symbolValue3 = _symbols[reelId][((num3 != 0) ? (num3 - 1) : (count - 1))];
			if (symbolValue2 == symbolValue3)
			{
				if (num2 == -1)
				{
					symbolValue = symbolValue2;
				}
				num2++;
			}
			else if (symbolValue2 == symbolValue && num2 + 1 == num)
			{
				num2++;
			}
			else
			{
				if (num2 == 0)
				{
					list[0] = -1;
				}
				if (tallSymbolHeight > num2 && num2 == 1 && list.Count > 1)
				{
					list[0] = -1;
					list[1] = -1;
				}
				num2 = -1;
			}
			list.Insert(0, num2);
			list2.Add(0);
			if (num2 == num)
			{
				num2 = -1;
				symbolValue = SymbolValue.None;
			}
		}
	}

	/// <summary>
	/// Reads num symbols upward from index and inserts each at the front, so the list is in reverse
	/// strip order; eb gets the symbol just after them. With 10 symbols, index 8 and num 3, the
	/// list holds strip 0, 9, 8 and eb is strip 1.
	/// </summary>
	public List<SymbolSpriteData> GetSymbolsAtPosition(int index, int reelId, int num, ref SymbolSpriteData eb)
	{
		List<SymbolSpriteData> list = new List<SymbolSpriteData>();
		int count = _symbols[reelId].Count;
		for (int i = index; i < index + num; i++)
		{
			int num2 = i % count;
			SymbolSpriteData item = new SymbolSpriteData(_symbols[reelId][num2]);
			if (_tallPositions != null && _tallPositions.Length > 0)
			{
				item._tallSymbolPosition = _tallPositions[reelId][num2];
				item._tallSymbolHeight = _tallHeights[reelId][num2];
				item._reelStripPosition = num2;
			}
			list.Insert(0, item);
		}
		int num3 = index + num;
		int num4 = num3 % count;
		eb._symbolValue = _symbols[reelId][num4];
		eb._tallSymbolPosition = _tallPositions[reelId][num4];
		eb._tallSymbolHeight = _tallHeights[reelId][num4];
		eb._reelStripPosition = num4;
		return list;
	}

	/// <summary>
	/// Wraps by repeated steps, so a diff of any size lands in 0..count-1: with 10 symbols,
	/// position 8 and diff 15, the value goes 23, then 13, then 3. Reel 0's result is written to
	/// the error log.
	/// </summary>
	public void AdvanceNumeric(int reelId, int diff)
	{
		_spinningPositions[reelId] += diff;
		int count = _symbols[reelId].Count;
		while (_spinningPositions[reelId] >= count)
		{
			_spinningPositions[reelId] -= count;
		}
		while (_spinningPositions[reelId] < 0)
		{
			_spinningPositions[reelId] += count;
		}
		if (reelId == 0)
		{
			FC.Debug.LogError("advance_num " + _spinningPositions[reelId]);
		}
	}

	/// <summary>
	/// Moves down one index, or up when backwards, wrapping to count-1 or 0. Backwards, the
	/// returned symbol lies visible + EXTRA_SYMBOLS_BOT + EXTRA_SYMBOLS_TOP - 1 places past the new
	/// position, wrapped by a single subtraction of count.
	/// </summary>
	public SymbolData Advance(int reelId, SlotMachineModel slotMachineModel, bool backwards = false)
	{
		SymbolData symbolData = new SymbolData();
		_spinningPositions[reelId] += (backwards ? 1 : (-1));
		int count = _symbols[reelId].Count;
		if (_spinningPositions[reelId] >= count)
		{
			_spinningPositions[reelId] = 0;
		}
		else if (_spinningPositions[reelId] < 0)
		{
			_spinningPositions[reelId] = count - 1;
		}
		int num3 = _spinningPositions[reelId];
		if (backwards)
		{
			num3 += slotMachineModel._reels[reelId]._numSymbolsVisible + SlotReelModel.EXTRA_SYMBOLS_BOT + SlotReelModel.EXTRA_SYMBOLS_TOP - 1;
			if (num3 >= count)
			{
				num3 -= count;
			}
		}
		symbolData._value = _symbols[reelId][num3];
		symbolData._tallPosition = _tallPositions[reelId][num3];
		symbolData._tallHeight = _tallHeights[reelId][num3];
		symbolData._reelStripPosition = num3;
		return symbolData;
	}
}
