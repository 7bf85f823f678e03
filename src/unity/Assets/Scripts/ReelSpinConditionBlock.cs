using System;

// A set of conditions on the spin's outcome that chooses a reel spin sequence or block (all of them, or any with _or).
[Serializable]
public class ReelSpinConditionBlock
{
	public bool _or;
	public bool _negate;
	public ReelSpinCondition[] _conditions = new ReelSpinCondition[0];

	[Serializable]
	public class ReelSpinCondition
	{
		public SymbolValue[] _values;
		public int _min;
		public int _max;
		public bool _anyReel;
		public bool _thisReel;
		public int[] _reelIds;            // 1-based
		public bool _reelsStopAtSamePlace;
		public ReelSpinFreeSpinEnum _freeSpinLogic;
		public ReelSpinWinTypeEnum _winType;
		public int _numSpinsTriggerScatter;
		public int _numSpinsTriggerScatterDuringFreeSpins;
		public float _percentChance;
		public bool _cancelSpinBasedOnMidSpinOutcomes;
		public bool _negate;
	}
}
