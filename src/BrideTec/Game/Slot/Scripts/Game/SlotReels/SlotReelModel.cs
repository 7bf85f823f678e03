// The model of one reel of the slot machine: its size and the spin state its view (SlotReelDistance) runs on.
public class SlotReelModel
{
	public enum ReelConfigId
	{
		Default,
		Config5x3,
		Config3x5,
		Config4x5,
		Config3x3,
	}

	// symbols kept above and below the visible ones (the 3d reels use more, see Reel3dManager)
	public static int EXTRA_SYMBOLS_TOP = 1;
	public static int EXTRA_SYMBOLS_BOT = 1;
	public static int NUM_MAX_SYMBOLS_VISIBLE = 4;
	public static int NUM_MAX_SYMBOLS = NUM_MAX_SYMBOLS_VISIBLE + EXTRA_SYMBOLS_TOP + EXTRA_SYMBOLS_BOT;

	public SlotMachineModel _machine;
	public int _reelId;
	public int _numSymbolsVisible = 3;
	public int symbolsToPass;
	public SlotReelDistance _view;

	public SlotReelModel(SlotMachineModel machine, int reelId)
	{
		_machine = machine;
		_reelId = reelId;
	}

	public int _numSymbols
	{
		get { return _numSymbolsVisible + EXTRA_SYMBOLS_TOP + EXTRA_SYMBOLS_BOT; }
	}

	// index of the middle visible symbol, counted from the top of the reel
	public int _middleSymbol
	{
		get { return EXTRA_SYMBOLS_TOP + _numSymbolsVisible / 2; }
	}

	public SymbolCollectionManagerModel _symbolCollectionModel
	{
		get { return _machine._symbolCollectionManagerModel; }
	}
}
