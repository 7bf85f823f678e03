using System;

// A message of the slot machine's information line: when it shows, on which condition, and how it is picked.
[Serializable]
public class InformationMessage
{
	[Flags]
	public enum ShowEvent
	{
		None = 0,
		OnLoad = 1,
		OnSpin = 2,
		OnWin = 4,
		OnWinFS = 8,
		OnNoWin = 16,
	}

	public enum Condition
	{
		None,
		BettingMax,
		NotBettingMax,
		BonusGamePlaysGreaterThan,
		FreeSpinsWonGreaterThan,
		LevelUpPercentGreaterThan,
		NumberOfSymbolsEqualTo,
		NumberOfSymbolsGreaterThan,
		PayoutGreaterThan,
		ShowProgressiveDetails,
	}

	public enum Storage
	{
		OrderedList,
		ShuffleBag,
	}

	public string _text;
	public ShowEvent _showEvent;
	public Condition _condition;
	public float _arg1;
	public SymbolValue _arg2;
	public Storage _storage;
}
