using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// The slot machine's jobs in the started game: the lobby tile, the machine's buttons, the game's
// debug buttons, as the player reaches them.
[Collection("Engine")]
public class SlotFlowTests
{
	const string Spin = "phone(Clone)/ui/spin";
	const string Banner = "Cameras/Big Text/bigWinText(Clone)/banner";
	static SlotMachine M { get { return SlotMachine.instance; } }
	static double Coins { get { return DataPersister.instance._data.numCoins; } }

	// the start, then the Wild Fruits tile of the lobby
	static string Enter()
	{
		string dir = StartTests.StartGame(10f);
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/wildfruits", 10f);
		return dir;
	}

	// The tile loads the machine from its theme and tuning, shows it with its bet and saves it as the last machine.
	[Fact]
	public void TheLobbyTileEntersTheMachineShownWithItsBetAndSavedAsTheLastOne()
	{
		string dir = Enter();
		Assert.Equal(GameState.SlotMachine, UiManager.instance.GetCurrentGameState());
		Assert.True(M._loaded && M.gameObject.activeInHierarchy);
		Assert.Equal("wildfruits", M._id);
		Assert.Equal(5, M._reels.Count);
		Assert.Equal(20, M._spinResolver._payLines.Count);
		Assert.Equal(new float[] { 0, 3, 10, 40, 100 }, M._spinResolver._payoutTable.GetPayout(SymbolValue.Mid5)._payouts);
		Assert.True(M._spinResolver._payoutTable.ContainsPayoutForGroup("anyfruit"));
		// The bet text uses the same N0 format as the model's bet amount.
		Assert.Equal(M._model.GetBetAmount(false).ToString("N0"), EngineHost.Find("phone(Clone)/ui/bet/amount").GetComponent<TextBoxProxy>().text);

		// back closes the symbol help window, then leaves for the lobby, which saves
		Tap("topBar(Clone)/MainScreenTop/Back", 2f);
		// The first Back only closes the symbol help window that opens on entry; this second one
		// leaves for the lobby.
		Tap("topBar(Clone)/MainScreenTop/Back", 5f);
		Assert.Equal(GameState.Lobby, UiManager.instance.GetCurrentGameState());
		Assert.Contains("\"lastSlotMachine\":\"wildfruits\"", File.ReadAllText(Path.Combine(dir, "Save_Log.exe")));
	}

	// A spin pays the bet, then the win: the credits, the last-win text and the info line say it, the lines are drawn.
	[Fact]
	public void ASpinPaysTheBetAndTheWinAndShowsTheWinningPaylines()
	{
		Enter();
		// This first tap closes the symbol help window; the checked spins come after it.
		Tap(Spin, 6f);
		for (int i = 0; i < 8; i++)
		{
			double before = Coins;
			Tap(Spin, 6f);
			SlotMachineModel m = M._model;
			double win = m._currentSpinResultSummary._totalPayout;
			// Only plain wins are checked; big wins and free spins change the flow and the
			// balance.
			if (win > 0 && !m._gotBigWin && !m._isFreeSpinning)
			{
				// Example: 1000 coins before, a bet of 100 and a win of 40 leave 940.
				Assert.Equal(before - m._lastBetAmount + win, Coins);
				Assert.Equal(win.ToString("N0"), EngineHost.Find("phone(Clone)/ui/last win/amount").GetComponent<TextBoxProxy>().text);
				Assert.StartsWith("Win " + win.ToString("N0"), EngineHost.Find("phone(Clone)/ui/info").GetComponent<TextBoxProxy>().text);
				PaylineMesh lines = (PaylineMesh)PaylineController.instance;
				Assert.True(lines._go.activeSelf && lines._meshRenderer.enabled);
				Assert.Equal(16, lines._mesh.vertices.Length);
				return;
			}
			if (m._gotBigWin)
			{
				// A big win's banner must be tapped, or the next spin taps do not get through.
				Tap(Banner, 3f);
			}
		}
		Assert.Fail("no plain win in 8 spins");
	}

	// The bet cycle button steps through the bets and wraps to the first; with the max-bet confirm on, its Yes raises the
	// bet to the highest affordable and spins.
	[Fact]
	public void TheBetCycleWrapsAndTheConfirmedMaxBetSpins()
	{
		Enter();
		Tap(Spin, 6f);
		SlotMachineModel m = M._model;
		// Each tap moves one bet up and wraps. Example: with 5 bets the taps give 1, 2, 3, 4, then
		// 0.
		for (int i = 1; i <= m._betAmounts.Length; i++)
		{
			Tap("phone(Clone)/ui/bet cycle", 0.2f);
			Assert.Equal(i % m._betAmounts.Length, m._currentBetAmountIndex);
		}

		// The confirm must be on before Max Bet is tapped, or no message box opens.
		GameSettings.instance._confirmMaxBet = true;
		int spins = DataPersister.instance._data.numSpins;
		Tap("phone(Clone)/ui/max bet", 1f);
		Assert.Equal("YES", EngineHost.Find("messageBox(Clone)/Yes/Text").GetComponent<TextBoxProxy>().text);
		Tap("messageBox(Clone)/Yes", 1f);
		// The highest index, the largest bet, and exactly one spin follows.
		Assert.Equal(m._betAmounts.Length - 1, m._currentBetAmountIndex);
		Assert.Equal(spins + 1, DataPersister.instance._data.numSpins);
	}

	// Entering the machine opens the symbol help window on the theme's help symbols; the spin button closes it.
	[Fact]
	public void EnteringTheMachineShowsTheSymbolHelpUntilTheFirstSpin()
	{
		Enter();
		MachineSymbolTutorial help = EngineHost.Find("machineSymbolTutorial(Clone)").GetComponent<MachineSymbolTutorial>();
		Assert.Same(help, UiManager.instance._currentFullScreenWindow);
		Assert.Equal(M._themeConfig._helpScreenSymbols, help._symbols.Select(e => e._symbol._symbolValue));
		Assert.Equal(M._symbolCollectionManager._model.GetSymbolForSymbolId(help._symbols[0]._symbol._symbolValue)._hint, help._descriptions[0].text);
		Assert.True(help._descriptions[0].gameObject.activeSelf);
		Assert.NotEqual("", EngineHost.Find("machineSymbolTutorial(Clone)/title").GetComponent<TextBoxProxy>().text);

		Tap(Spin, 3f);
		Assert.Null(EngineHost.Find("machineSymbolTutorial(Clone)"));
		Assert.True(M._didSpin);
	}

	// The mid-reel meter: the basket on the third reel collects the board's J, Q, K, A and bells into the meter (25 fill
	// it) and a full meter starts the bonus game. The boards are set as the options' replay-board debug button replays one.
	[Fact]
	public void TheBasketOnTheThirdReelFillsTheMidReelMeterAndAFullMeterStartsTheBonusGame()
	{
		Enter();
		Tap(Spin, 6f);
		SymbolCollectionManagerModel board = M._symbolCollectionManager._model;
		MidReelAnimationBar meter = Object.FindObjectOfType<MidReelAnimationBar>();
		SymbolValue[] collects = { SymbolValue.Low4, SymbolValue.Low5, SymbolValue.Low6, SymbolValue.Low7, SymbolValue.Mid6 };
		int collected = 0;
		string errors = string.Empty; // e.g. a flying symbol without the collected symbol's sprite
		Application.LogCallback log = (text, stack, type) => errors += type == LogType.Error ? text : string.Empty;
		// Collects error logs during the spins; removed again before the assertion so later tests
		// do not feed it.
		Application.logMessageReceived += log;
		while (collected < 25)
		{
			ReplayTheBasketBoard();
			Tap(Spin, 6f);
			// Reel 2, row 1: the basket in the middle of the third reel on every replayed board.
			Assert.Equal(SymbolValue.Hi_Special1, board._finalBoard[2, 1]._symbolValue);
			collected += board._finalBoard.Cast<SymbolSpriteData>().Count(s => collects.Contains(s._symbolValue));
			// Capped at 1. Example: 10 collected give 0.4, and 30 give 1.
			Assert.Equal(Mathf.Min(1f, collected / 25f), meter._percent);
		}
		Application.logMessageReceived -= log;
		Assert.Equal(string.Empty, errors);
		RunUntil(() => EngineHost.Find("selector(Clone)") != null, 300);
	}

	// The basket's collected symbols show again after a basket spin, also after a spin started while the last basket
	// spin's were still hidden.
	[Fact]
	public void ASpinStartedWhileTheBasketHidesTheCollectedSymbolsLetsLaterBasketSpinsShowThemAgain()
	{
		Enter();
		Tap(Spin, 6f);
		// Hidden means the icon is inactive, or, for symbols without an icon, a fully transparent
		// sprite.
		System.Func<bool> anyHidden = () => Object.FindObjectsOfType<SlotReelSymbol>().Any(s => s._symbolIcon != null ? !s._symbolIcon.gameObject.activeSelf : s._sprite.color.a == 0);
		ReplayTheBasketBoard();
		Assert.True(EngineHost.Tap(Spin));
		RunUntil(anyHidden, 300);
		Tap(Spin, 6f); // a new spin while they are hidden
		ReplayTheBasketBoard();
		Tap(Spin, 6f);
		Assert.Equal(SymbolValue.Hi_Special1, M._symbolCollectionManager._model._finalBoard[2, 1]._symbolValue);
		EngineHost.Run(3f);
		// After three seconds no symbol may stay hidden from the interrupted spin.
		Assert.False(anyHidden());
	}

	// the board with the basket in the middle of the third reel, for the next spin, as the options' replay-board debug
	// button replays one
	static void ReplayTheBasketBoard()
	{
		SymbolCollectionManagerModel board = M._symbolCollectionManager._model;
		for (int reel = 0; reel < 5; reel++)
		{
			board._lastFinalBoardPositions[reel] = reel == 2 ? 11 : 0; // the basket in the middle of the third reel
		}
		// The replay applies to the next spin only, so it is set again before each basket spin.
		board._replayTrigger = true;
	}

	// Holding the spin button auto-spins: spins go on by themselves until the button is pushed again, or until the
	// coins no longer pay the bet (then the out-of-coins date is kept and the coin offer opens).
	[Fact]
	public void HoldingSpinAutoSpinsUntilPushedAgainOrOutOfCoins()
	{
		Enter();
		PersistedData data = DataPersister.instance._data;
		// Holding for 1.5 seconds starts auto-spinning; a short tap only spins once.
		Assert.True(EngineHost.Hold(Spin, 1.5f));
		Assert.True(M._isAutoSpinning);
		EngineHost.Run(15f);
		Assert.True(data.numSpins >= 3, "auto spins: " + data.numSpins);

		Tap(Spin, 8f);
		Assert.False(M._isAutoSpinning);
		int spins = data.numSpins;
		EngineHost.Run(10f);
		Assert.Equal(spins, data.numSpins);

		double bet = M._model.GetBetAmount(false);
		// Leaves exactly one bet. Example: 5000 coins and a bet of 100 add -4900.
		Brain.instance._credits.AddCredits(bet - Coins, true);
		Assert.True(EngineHost.Hold(Spin, 1.5f));
		EngineHost.Run(30f);
		Assert.False(M._isAutoSpinning);
		// At least one more spin ran before the coins fell below the bet and auto-spin stopped.
		Assert.True(Coins < bet && data.numSpins > spins);
		Assert.NotEqual(default(System.DateTime), data.oocDate);
		Assert.NotNull(UiManager.instance._currentFullScreenWindow);
	}

	// A regular win pops its amount and a cheer; the info line names a multiplied line's multiplier and its line pay; a
	// big win (10x-25x) shows the banner with the skin's label for its win/bet, counting up to the win; tapping the banner
	// goes on. All forced for the next spin as the debug buttons do.
	[Fact]
	public void WinsShowTheirMessageAndABigWinTheBannerLabelForItsSizeCountingUpToTheWin()
	{
		Enter();
		Tap(Spin, 6f);
		// The override forces only the next spin.
		M._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.Win };
		Tap(Spin, 3.5f);
		Assert.Equal("+" + M._model._currentSpinResultSummary._totalPayout.ToString("N0"), EngineHost.Find("winAmount(Clone)").GetComponent<TextBoxProxy>().text);
		GameObject cheer = EngineHost.Find("regularWinMessages(Clone)/text");
		Assert.True(cheer.activeSelf && cheer.GetComponent<TextBoxProxy>().text.Length > 0);
		EngineHost.Run(2.5f);

		M._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.WinWithSymbol, _argSymbolValue = SymbolValue.Mid7 };
		Tap(Spin, 3.5f);
		PaylineResult seven = M._model._currentPaylineResults.First(r => r._symbol == SymbolValue.Mid7);
		InformationMessages.instance.ShowPayline(seven);
		// The pay table is per 20 lines. Example: payout 10 on a bet of 200 pays 100 on the line.
		double linePay = M._spinResolver._payoutTable.GetPayout(SymbolValue.Mid7)._payouts[seven._count - 1] * M._model._lastBetAmount / 20;
		// The forced Mid7 line carries a 2x multiplier, named before the line pay.
		Assert.EndsWith("2x " + seven._count + " of a Kind Seven pays " + linePay.ToString("N0"), EngineHost.Find("phone(Clone)/ui/info").GetComponent<TextBoxProxy>().text);
		EngineHost.Run(2.5f);

		M._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.BigWinOver10 };
		Tap(Spin, 25f);
		double win = M._model._currentSpinResultSummary._totalPayout;
		Assert.InRange(win / M._model._lastBetAmount, 10, 25);
		Assert.True(EngineHost.Find(Banner).activeInHierarchy);
		// The huge win label belongs to 10x-25x wins.
		Assert.NotNull(EngineHost.Find(Banner + "/huge win(Clone)"));
		Assert.Equal(win.ToString("N0"), EngineHost.Find(Banner + "/amount").GetComponent<TextBoxProxy>().text);

		Tap(Banner, 5f);
		Assert.False(EngineHost.Find(Banner).activeInHierarchy);
	}

	// A banner shown while the last one is going away on the same transform (here the free spins summary over a big win)
	// stays up and blocks the flow until it is tapped.
	[Fact]
	public void ABannerShownWhileTheLastOneGoesAwayStaysUntilTapped()
	{
		Enter();
		Tap(Spin, 6f);
		M._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.BigWinOver10 };
		Tap(Spin, 25f);
		Assert.True(EngineHost.Find(Banner).activeInHierarchy);
		// Shown on the banner's transform while the big win banner is going away.
		BigWinText.instance.ShowFreeSpinsSummary(M._model._currentSpinResultSummary);
		EngineHost.Run(2f);
		Assert.True(BigWinText.instance._isBlockingFlow);
		Assert.True(EngineHost.Find(Banner).activeInHierarchy);

		Tap(Banner, 5f);
		Assert.False(EngineHost.Find(Banner).activeInHierarchy);
		Assert.False(BigWinText.instance._isBlockingFlow);
	}

	// The paytable button opens the paytable, its pages built from the machine's pay table, paylines and mechanics.
	[Fact]
	public void ThePaytableButtonBuildsItsPagesFromThePayTablePaylinesAndMechanics()
	{
		Enter();
		Tap(Spin, 6f);
		Tap("phone(Clone)/ui/paytable", 3f);
		Paytable paytable = Paytable.instance;
		Assert.Same(paytable, UiManager.instance._currentFullScreenWindow);
		PaytablePage[] pages = paytable._rootPages.GetComponentsInChildren<PaytablePage>(true);

		PayoutTable table = M._spinResolver._payoutTable;
		string[] shown = pages.SelectMany(p => p.GetComponentsInChildren<PaytableSymbol>(true)).Select(s => s._name.text).ToArray();
		// Group payouts show under the group's name, others under the symbol's name.
		Assert.All(table._payOuts, e => Assert.Contains(e._source._type == PayoutTable.Source.Type.SymbolsGroup ? e._source._name
			: M._symbolCollectionManager._model.GetSymbolForSymbolId(e._source._symbol)._name, shown));

		PaytablePage lines = pages.Single(p => p._currentLayout == PaytablePage.Layout.Paylines);
		Assert.Equal("20 PAY LINES", lines._captionText);
		Assert.Equal(20, lines.GetComponentsInChildren<PaytablePayline>(true).Length);

		int freeSpins = M._model.GetCustomMechanics<CustomFreeSpins>()._on5Amount;
		// The on-5 amount is what the page offers as "up to".
		Assert.Contains(pages, p => p.GetComponentsInChildren<TextBoxProxy>(true).Any(t => t.text.Contains("up to " + freeSpins + " FREE SPINS")));
		AssertSymbolPagesHaveTheirText(pages, 3);
	}

	// the wild, scatter and bonus pages: caption, details and text
	static void AssertSymbolPagesHaveTheirText(PaytablePage[] pages, int count)
	{
		PaytablePage[] symbolPages = pages.Where(p => p._currentLayout == PaytablePage.Layout.SymbolWithDescription).ToArray();
		Assert.Equal(count, symbolPages.Length);
		Assert.All(symbolPages, p => Assert.True(p._captionText.Length > 0 && p._detailsText.Length > 0 && p._layoutSymbolWithDescription._text.text.Length > 0));
	}

	// Gold Mine's paytable, with its progressive jackpot tournament, opens on the jackpot page: the pool and the minimum bet.
	[Fact]
	public void GoldMinesPaytableOpensOnItsJackpotPage()
	{
		StartTests.StartGame(12f);
		// The restore makes the model take level 3, which PayAndUnlockTheme needs to succeed.
		DataPersister.instance._data.xpLevel = 3;
		Brain.instance._xp.RestoreFromDataPersister(DataPersister.instance._data);
		Assert.True(Brain.instance._keyManager.PayAndUnlockTheme("goldmine"));
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/goldmine", 10f);
		Tap(Spin, 6f);
		Tap("phone(Clone)/ui/paytable", 3f);
		PaytablePage[] pages = Paytable.instance._rootPages.GetComponentsInChildren<PaytablePage>(true);
		// Exactly one active page: the one the paytable opens on.
		PaytablePage first = pages.Single(p => p.gameObject.activeSelf);
		Assert.Equal(PaytablePage.Layout.ProgressiveTournament, first._currentLayout);
		// Digits with group separators and no leading zero, so the pool is a positive amount.
		Assert.Matches("^[1-9][0-9,]+$", first._layoutProgressiveTournament.jackPotValue.text);
		Assert.StartsWith("Bet ", first._layoutProgressiveTournament.betDetails.text);
		AssertSymbolPagesHaveTheirText(pages, 2);
	}

	// Forced results come on the next spin: a big win from the tuning's forceResults ("1, 1, 1": a big win while the
	// player has fewer than 1, after at most 1 spin without), the 25x-50x win of the options screen's admin debug buttons,
	// and the server's dynamic tuning, which comes with the tuning and forces only the spins in its bet window.
	[Fact]
	public void ForcedResultsFromTuningAdminButtonsAndDynamicTuningComeOnTheNextSpin()
	{
		Enter();
		Tap(Spin, 6f);
		TuningDataManager._data.forceResults = "1, 1, 1";
		// Re-applies the tuning so the new forceResults takes effect.
		TuningDataManager.instance.GotTuningData(TuningDataManager._data);
		EngineHost.Run(1f);
		Tap(Spin, 20f);
		Assert.True(M._model._currentSpinResultSummary._totalPayout >= M._model.bigWinAmount);
		// The forced big win is counted as the save's first big win.
		Assert.Equal(1, DataPersister.instance._data.bigWins);
		Tap(Banner, 5f);

		// Admin on so the options show the debug buttons.
		DataPersister.IsAdmin = true;
		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		Tap("options(Clone)/Debug/optionsDebugButtons(Clone)/ZeusBigWin", 2f);
		Tap(Spin, 40f);
		Assert.InRange(M._model._currentSpinResultSummary._totalPayout / M._model._lastBetAmount, 25, 50);
		Tap(Banner, 5f);

		DynamicTuning boost = DynamicTuningManager._tuning.Single();
		Tap(Spin, 8f);
		// The bet is still below the dynamic tuning's window, so this spin is not forced.
		Assert.Null(M._model._currentSpinResultSummary._forcedResult);
		while (M._model.GetBetAmount(false) < boost._minBet)
		{
			Tap("phone(Clone)/ui/bet plus", 0.1f);
		}
		Tap(Spin, 8f);
		Assert.Equal(boost._segmentName, M._model._currentSpinResultSummary._forcedResult);
	}

	// Forced results on a machine without a bonus game (Lucky Sevens): the tuning's forced bonus ("3, 1, 1": a bonus while the player
	// has played fewer than 1, after at most 1 spin without) comes as another win, which stands for the bonus: it is
	// given once and the spins after it are not forced.
	[Fact]
	public void AForcedBonusTurnedIntoAWinOnAMachineWithoutABonusIsGivenOnce()
	{
		StartTests.StartGame(10f);
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/lucky7", 10f);
		Tap(Spin, 6f);
		TuningDataManager._data.forceResults = "3, 1, 1";
		TuningDataManager.instance.GotTuningData(TuningDataManager._data);
		EngineHost.Run(1f);
		int forced = 0;
		for (int i = 0; i < 4; i++)
		{
			Tap(Spin, 8f);
			// Counts spins forced into the win that stands for the bonus.
			forced += M._model._currentSpinResultSummary._forcedResult == "Forced: Win" ? 1 : 0;
			// Taps the banner in case a win showed one, so the next spin is not blocked.
			EngineHost.Tap(Banner);
			EngineHost.Run(3f);
		}
		Assert.Equal(1, forced);
		// No bonus game is recorded on a machine without one.
		Assert.Equal(0, DataPersister.instance._data.bonusGamesPlayed);
	}
}
