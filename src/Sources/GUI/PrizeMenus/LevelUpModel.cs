/*
 * Draws up to three distinct prizes by weight with the brain's _rnd and later awards a leading
 * slice of them, so GeneratePrizes must run before GivePrizes. Prize tables are text entries of
 * type,weight,quantity. An empty or fully unparsable source falls back to DEFAULT_PRIZES.
 */
using System;
using System.Collections.Generic;

// Level-up prizes: one prize per chest drawn by weight from tuning (TuningData.jackpotPrizesPick2, or the
// TuningDataManager's pick-2 text, or the defaults below); the player gets the first _numOfPrizesToPick.
public class LevelUpModel
{
	private const int NUM_PRIZES = 3;
	private const string DEFAULT_PRIZES = "CoinVariableAmount,50,25000;ExperienceVariableAmount,20,500;Key,15,1;VIPPoints,15,50";

	public List<TreasurePrizeWeight> _prizesToGive = new List<TreasurePrizeWeight>();
	public int _numOfPrizesToPick = 2;

	private Brain _brain;

	public LevelUpModel(Brain brain)
	{
		_brain = brain;
		_brain._levelUpModel = this;
	}

	public void GeneratePrizes()
	{
		_prizesToGive.Clear();
		List<TreasurePrizeWeight> table = LoadPrizeTable();
		// Stops early if the table is empty, though LoadPrizeTable always supplies at least the
		// parsed defaults.
		for (int i = 0; i < NUM_PRIZES && table.Count > 0; i++)
		{
			int total = 0;
			foreach (TreasurePrizeWeight w in table)
			{
				total += w._weight;
			}
			int roll = (int)(_brain._rnd.Value() * total);
			int index = 0;
			// Walks the running weights. With weights 50, 20, 15, 15 (total 100), a roll of 60
			// passes the first entry, leaves 10, which is below 20, and picks index 1. The Count -
			// 1 bound keeps any leftover roll on the last entry.
			while (index < table.Count - 1 && roll >= table[index]._weight)
			{
				roll -= table[index]._weight;
				index++;
			}
			TreasurePrizeWeight drawn = table[index];
			_prizesToGive.Add(new TreasurePrizeWeight { _type = drawn._type, _weight = drawn._weight, _quantity = drawn._quantity });
			// Removing drawn entries keeps the three prizes different. The last remaining entry is
			// never removed, so a table with two entries gives its second draw twice.
			if (table.Count > 1)
			{
				table.RemoveAt(index);
			}
		}
		FC.Debug.Log("LevelUpModel.GeneratePrizes: " + _prizesToGive.Count + " prizes, " + _numOfPrizesToPick + " to give");
	}

	public void GivePrizes()
	{
		for (int i = 0; i < _numOfPrizesToPick && i < _prizesToGive.Count; i++)
		{
			TreasurePrizeWeight prize = _prizesToGive[i];
			double quantity = prize._quantity;
			if (prize._type == TreasurePrizeType.ExperienceVariableAmount && _brain._vipManagerModel != null)
			{
				// XP prizes are multiplied by the VIP XP multiplier only when a VIP model exists.
				// Other prize types pass their quantity unchanged.
				quantity *= _brain._vipManagerModel.GetCurrentXpMultiplier();
			}
			TreasurePrize.GivePrize(_brain, prize._type, quantity);
		}
	}

	private List<TreasurePrizeWeight> LoadPrizeTable()
	{
		string text = null;
		if (_brain._tuningData != null)
		{
			text = _brain._tuningData.jackpotPrizesPick2;
		}
		// Tuning data wins when its text is non-empty. Otherwise the TuningDataManager's pick-2
		// asset is used, if that manager and asset exist.
		if (string.IsNullOrEmpty(text) && TuningDataManager.instance != null && TuningDataManager.instance._jackpotPrizeDataPick2 != null)
		{
			text = TuningDataManager.instance._jackpotPrizeDataPick2.text;
		}
		List<TreasurePrizeWeight> table = ParsePrizeTable(text);
		if (table.Count == 0)
		{
			table = ParsePrizeTable(DEFAULT_PRIZES);
		}
		return table;
	}

	private static List<TreasurePrizeWeight> ParsePrizeTable(string text)
	{
		List<TreasurePrizeWeight> table = new List<TreasurePrizeWeight>();
		if (string.IsNullOrEmpty(text))
		{
			return table;
		}
		// Entries are separated by semicolons or line breaks, so both one-line and one-per-line
		// text parse.
		foreach (string entry in text.Split(new char[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = entry.Split(',');
			TreasurePrizeType type;
			int weight;
			double quantity;
			// An entry needs exactly three comma fields: an enum name or number, a positive
			// integer weight, and a quantity read in the invariant culture. Anything else is
			// logged and skipped, so one bad entry does not drop the rest.
			if (parts.Length == 3
				&& Enum.TryParse(parts[0].Trim(), out type)
				&& int.TryParse(parts[1].Trim(), out weight) && weight > 0
				&& double.TryParse(parts[2].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out quantity))
			{
				table.Add(new TreasurePrizeWeight { _type = type, _weight = weight, _quantity = quantity });
			}
			else
			{
				FC.Debug.LogError("LevelUpModel: bad prize entry: " + entry);
			}
		}
		return table;
	}
}
