/*
 * Holds one win found on a spin: the symbol or group, how many matched, where the symbols sit, and
 * the payout. The detailed constructor looks the win up in the resolver's pay table, choosing the
 * entry by group name or by scatter versus left-to-right detection. It then scales the payout by
 * the number of ways. Positions can be replaced through SetPositionsFromList, and ToFancyString
 * renders the result for logs.
 */
using System.Collections.Generic;
using System.Text;

// One win of a spin: symbols in a row on a payline (or ways-to-pay), or a scatter anywhere on the board.
// _payOut is the win as a multiple of the total bet, taken from the theme's pay table.
public class PaylineResult
{
	public SlotMachineModel _model;
	public PaylineResultMatchType _match;
	public SymbolValue _symbol;
	public int _count;
	public bool _isGroup;
	public string _groupName = string.Empty;
	public int _accumulate = 1;         // number of ways (ways-to-pay), the pay table's payout is multiplied by it
	/// <summary>
	/// InformationMessages.Format divides the win by this value together with _accumulate, and
	/// ToFancyString prints it only when it is above 1.
	/// </summary>
	public int _multiplier = 1;
	/// <summary>
	/// -1 means no payline; ToFancyString prints the id only when it is 0 or more, shown 1-based.
	/// </summary>
	public int _paylineId = -1;
	public string _tag = string.Empty;
	public bool _showPayline;
	public bool _isSpecialCombination;
	public bool _isScatterOnPayline;
	public bool _awardPayoutOnly;

	public int[] _symbolPositions;
	public int[] _reelPositions;
	public List<SymbolPosition> _realSymbolPositions = new List<SymbolPosition>();
	public List<List<SymbolPosition>> _positionsByReel;
	public SlotMachineSpinResolverModel.ProcessPaylineData _processPaylineData;

	/// <summary>
	/// This backing field is shared by _payOut, which clamps negative values to 0, and
	/// _payOutUnsafe, which stores any value.
	/// </summary>
	private double __payOut;

	public double _payOut
	{
		get { return __payOut; }
		set { __payOut = value < 0 ? 0 : value; }
	}

	// sets the payout as given, for mechanics that replace it outright
	public double _payOutUnsafe
	{
		get { return __payOut; }
		set { __payOut = value; }
	}

	public PaylineResult(SlotMachineModel model)
	{
		_model = model;
		_match = PaylineResultMatchType.None;
		_symbolPositions = new int[0];
		_reelPositions = new int[0];
	}

	public PaylineResult(SlotMachineModel model, PaylineResultMatchType match, SymbolValue symbol, int count,
	                     bool isGroup, string groupName, int startReel, int ways)
	{
		_model = model;
		_match = match;
		_symbol = symbol;
		_count = count;
		_isGroup = isGroup;
		_groupName = groupName ?? string.Empty;
		_accumulate = ways;
		_isScatterOnPayline = match == PaylineResultMatchType.Scatter;

		int numReels = model._numReels;
		_reelPositions = new int[numReels];
		_symbolPositions = new int[numReels];
		// Reel indexes start as 0, 1, 2 and so on across every reel, while symbol positions stay 0
		// until SetPositionsFromList replaces both arrays.
		for (int i = 0; i < numReels; i++)
		{
			_reelPositions[i] = i;
		}

		PayoutTable.Entry entry = GetPayTableEntry();
		// With no matching entry the payout stays 0.
		if (entry != null)
		{
			double pay = entry.GetPayout(count);
			// Scatter pay is scaled by ways only, while line pay is normalized first: a pay of 50
			// on 25 lines with 3 ways gives 50 / 25 × 3 = 6 times the bet.
			_payOut = match == PaylineResultMatchType.Scatter ? pay * ways : NormalizePayout(pay) * ways;
		}
	}

	private PayoutTable.Entry GetPayTableEntry()
	{
		PayoutTable table = _model._spinResolver._payoutTable;
		if (_isGroup)
		{
			return table.GetPayoutForGroup(_groupName);
		}
		PayoutTable.DetectionMode mode = _match == PaylineResultMatchType.Scatter ? PayoutTable.DetectionMode.OnAny : PayoutTable.DetectionMode.OnLeft;
		// When no entry matches the detection mode, the lookup falls back to the symbol's entry
		// without a mode.
		return table.GetPayoutWithDetectionMode(_symbol, mode) ?? table.GetPayout(_symbol);
	}

	/// A pay table value (paid per line, or per way on the base bet of a ways-to-pay machine) as a multiple of the total bet.
	public double NormalizePayout(double pay)
	{
		double lines = _model._spinResolver._numPayLines;
		if (_model._themeConfig != null && _model._themeConfig._use1024Paylines)
		{
			// Ways machines divide by a fixed base of 40 for the 4x5 layout and 30 otherwise, so a
			// pay of 60 on a base of 30 is 2 times the bet. Zero lines leave the pay unchanged.
			lines = _model._reelConfigId == SlotReelModel.ReelConfigId.Config4x5 ? 40 : 30;
		}
		return lines > 0 ? pay / lines : pay;
	}

	public void SetPositionsFromList(List<SymbolPosition> positions)
	{
		_realSymbolPositions = new List<SymbolPosition>(positions);
		_reelPositions = new int[positions.Count];
		_symbolPositions = new int[positions.Count];
		for (int i = 0; i < positions.Count; i++)
		{
			_reelPositions[i] = positions[i]._reel;
			_symbolPositions[i] = positions[i]._position;
		}
	}

	public void SetPositionsFromList(List<List<SymbolPosition>> positionsByReel)
	{
		// Positions are flattened reel by reel in the given order, so the position arrays list the
		// reels in that order.
		List<SymbolPosition> all = new List<SymbolPosition>();
		foreach (List<SymbolPosition> reel in positionsByReel)
		{
			all.AddRange(reel);
		}
		SetPositionsFromList(all);
	}

	public int NumActiveSubstitutions(SymbolValue symbol)
	{
		return _processPaylineData != null ? _processPaylineData.NumActiveSubstitutions(this, symbol) : 0;
	}

	public string ToFancyString()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("{0} {1} x{2}", _match, _isGroup ? _groupName : _symbol.ToString(), _count);
		if (_accumulate > 1)
		{
			sb.AppendFormat(" ways {0}", _accumulate);
		}
		if (_multiplier > 1)
		{
			sb.AppendFormat(" mult {0}", _multiplier);
		}
		sb.AppendFormat(" pays {0:0.###} x bet", _payOut);
		bool waysToPay = _processPaylineData != null && _processPaylineData._algo == SlotMachineSpinResolverModel.ProcessAlgorithm.WaysToPay;
		// Line numbers show only for in-a-row wins, and not when the resolver used ways-to-pay.
		if (_paylineId >= 0 && _match == PaylineResultMatchType.InARow && !waysToPay)
		{
			sb.AppendFormat(" line {0}", _paylineId + 1);
		}
		if (_symbolPositions != null && _reelPositions != null)
		{
			sb.Append(" at");
			for (int i = 0; i < _symbolPositions.Length && i < _reelPositions.Length; i++)
			{
				sb.AppendFormat(" {0}:{1}", _reelPositions[i], _symbolPositions[i]);
			}
		}
		// The tag follows a space even when it is empty.
		sb.Append(' ').Append(_tag);
		return sb.ToString();
	}

	public override string ToString()
	{
		return ToFancyString();
	}
}
