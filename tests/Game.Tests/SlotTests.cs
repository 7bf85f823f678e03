/*
 * Tests the slot machine's line, ways, scatter, free spin, bet and theme mechanic rules by
 * building the objects the game builds when loading a theme, minus its views, and driving the
 * models directly. The nested Machine wires a Brain, SlotMachine, symbol collection and models,
 * then loads a theme prefab from Resources and its tuning. Tests then either hand GetSpinResults a
 * board written as text, or force reel stops with StopAt and run Spin. Every Machine reassigns the
 * static instances such as Brain.instance and SlotMachine.instance, and the xUnit "Engine"
 * collection keeps these tests from running in parallel with each other.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The slot machine's rules through SlotMachineModel and SlotMachineSpinResolverModel, with the
// wildfruits theme loaded as the game loads it: its view from Resources, its tuning text through LoadDataNew.
[Collection("Engine")]
public class SlotTests
{
	// The game objects and models UiManager.LoadSlotMachineAssetBundle sets up, without the machine's views.
	class Machine
	{
		public SlotMachineModel _model;
		public SymbolCollectionManagerModel _scm;
		public SlotMachineThemeConfig _config;
		public PersistedData _data;

		/// <summary>
		/// Read through the model on each use rather than stored, so it always matches the model's
		/// current resolver.
		/// </summary>
		public SlotMachineSpinResolverModel _resolver { get { return _model._spinResolver; } }

		public Machine(double coins, bool loadMechanics = true, string themeId = "wildfruits")
		{
			EngineHost.Init(Path.Combine(Path.GetTempPath(), "slot-tests"));

			DataPersister persister = new DataPersister();
			persister._data = new PersistedData();
			persister._data.numCoins = coins;
			persister._loadedData = true;
			_data = persister._data;

			Brain brain = Inactive("Brain").AddComponent<Brain>();
			Brain.instance = brain;
			// Fixed seeds, so reel strip loading and spins draw from the same sequence on every
			// run.
			brain._rnd = new UnityRandom(7);
			brain._secureRnd = new UnityRandom(11);
			brain._credits = new CreditBalanceModel(false);
			GameLoadingManager.instance = Inactive("GameLoadingManager").AddComponent<GameLoadingManager>();

			GameObject machineGo = Inactive("slot machine");
			SlotMachine machine = machineGo.AddComponent<SlotMachine>();
			SlotMachine.instance = machine;
			brain._slotMachine = machine;
			SymbolCollectionManager collection = machineGo.AddComponent<SymbolCollectionManager>();
			collection._starSymbol = Inactive("star").AddComponent<Symbol>();
			collection._starSymbol._value = SymbolValue.Xp_Star;
			collection.InitModel(machine);
			machine._symbolCollectionManager = collection;

			// The model is assigned back onto the SlotMachine and the collection model before the
			// theme loads, so later loading steps reach it through either object.
			_model = new SlotMachineModel(brain, machine);
			machine._model = _model;
			machine._spinResolver = _model._spinResolver;
			_scm = collection._model;
			_scm._slotMachineModel = _model;

			// UiManager: theme config from "slot machine - <id>", reels, tuning, symbols; SlotReelDistance: reel strips
			GameObject theme = Object.Instantiate(Resources.Load("slot machine - " + themeId) as GameObject, machineGo.transform);
			_config = theme.GetComponent<SlotMachineThemeConfig>();
			_model._themeConfig = _config;
			// The order matters: reels are sized from the config before LoadDataNew parses the
			// tuning, and the tuning must be parsed before the loop below reads _reelsOrder and
			// its weights for each reel.
			_model.SetupReelsForConfig(_config._reelConfigId);
			_resolver.LoadDataNew(_config);
			_scm.LoadSymbols(_config._symbols);
			for (int reel = 0; reel < _model._numReels; reel++)
			{
				_scm.LoadSymbolCollectionFromSlotDesignerReelData(brain._rnd, _resolver._reelsOrder[reel], _resolver._reelsOrderWeights[reel],
					_resolver._reelsOrderFreeSpins[reel], _resolver._reelsOrderFreeSpinsWeights[reel], reel, _config._tallSymbolHeight);
			}
			_model.UpdateBetAmounts(false);
			// With false, a test can score boards without the theme's custom mechanics and load
			// them later itself.
			if (loadMechanics)
			{
				_model.LoadSlotMachine();
			}
		}

		/// <summary>
		/// Objects start inactive, so Unity runs no Awake, OnEnable or Update on their components;
		/// the tests set every needed field by hand instead.
		/// </summary>
		static GameObject Inactive(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		// SlotMachine.SpinReelsRoutine's calls into the model
		public bool Spin()
		{
			_model.InitSpin();
			_model.DisableFreeSpinMode();
			// False on a free spin, which the free spin test asserts, and true when the bet is
			// taken.
			bool paid = _model.PayCreditsToSpin();
			_model.IncrementSpinCounter();
			_model.GenerateAndApplyFinalBoard();
			_model.EnableFreeSpinMode();
			return paid;
		}

		// Replays the next board from reel strip stops (as the forced wins do); a stop shows strip[stop + 1..3].
		public void StopAt(params int[] stops)
		{
			for (int reel = 0; reel < stops.Length; reel++)
			{
				// Only the given reels are set; any reel left out keeps its previous stop.
				_scm._lastFinalBoardPositions[reel] = stops[reel];
			}
			_scm._replayTrigger = true;
		}

		// The stop that shows the symbol on the row (0 top) of the reel.
		public int StopShowing(int reel, SymbolValue symbol, int row, bool freeReels = false)
		{
			List<SymbolValue> strip = freeReels ? _resolver._reelsOrderFreeSpins[reel] : _resolver._reelsOrder[reel];
			int index = strip.IndexOf(symbol);
			Assert.True(index >= 0, symbol + " is not on reel " + reel);
			// Row r shows strip[stop + 1 + r], so stop = index - 1 - row, with Count added so the
			// modulo never sees a negative number. Example: symbol at index 0, row 2, 30 symbols:
			// (0 - 1 - 2 + 30) % 30 = 27, and rows show 28, 29, 0. Only the symbol's first place
			// on the strip is used.
			return (index - 1 - row + strip.Count) % strip.Count;
		}

		public SymbolSpriteData[,] Board(params string[] rows)
		{
			// Indexed [reel, row], with rows written top first and symbols separated by single
			// spaces; a row with fewer names leaves its later reels null.
			SymbolSpriteData[,] board = new SymbolSpriteData[_model._numReels, rows.Length];
			for (int row = 0; row < rows.Length; row++)
			{
				string[] symbols = rows[row].Split(' ');
				for (int reel = 0; reel < symbols.Length; reel++)
				{
					board[reel, row] = new SymbolSpriteData(SlotMachineSpinResolverModel.StringToSymbolValue(symbols[reel]));
				}
			}
			return board;
		}
	}

	[Fact]
	public void PaylinesPayFromTheLeftWithTheWildStandingInAndTheBestWinPerLine()
	{
		Machine m = new Machine(100000);
		List<PaylineResult> results = m._model.GetSpinResults(m.Board(
			"J Q K A J",
			"SB W SB SB K",
			"Q K J Q A"));

		PaylineResult middle = results.Single(r => r._paylineId == 0);
		Assert.Equal(SymbolValue.Mid6, middle._symbol);
		Assert.Equal(4, middle._count);
		Assert.Equal(50.0 / 20, middle._payOut, 6);
		// The one W on reel 2 completes the run of four SB and is counted as a single
		// substitution.
		Assert.Equal(1, middle.NumActiveSubstitutions(SymbolValue.Hi_Wild));

		// the symbols must start on the first reel: no win on a line that starts with a different symbol
		List<PaylineResult> none = m._model.GetSpinResults(m.Board(
			"J Q K A J",
			"K SB SB SB SB",
			"Q K J Q A"));
		// K on reel 1 breaks the line even though SB fills reels 2 to 5.
		Assert.DoesNotContain(none, r => r._paylineId == 0);

		// a tuning that includes the global payline file takes every range it names from that file
		GameLoadingManager.instance._globalPaylineFile = new TextAsset(
			"payline line_Config5x3_1 { 2,2,2,2,2 }\npayline line_Config5x3_2 { 1,1,1,1,1 }\npayline line_Config5x3_3 { 3,3,3,3,3 }\n");
		m._config._tuningConfig = new TextAsset(m._config._tuningConfig.text
			+ "\ninclude \"Paylines.inc\"\npayline line_Config5x3_1..line_Config5x3_1\npayline line_Config5x3_3..line_Config5x3_3\n");
		m._resolver.LoadDataNew(m._config);
		Assert.Equal(new[] { new[] { 1, 1, 1, 1, 1 }, new[] { 2, 2, 2, 2, 2 } }, m._resolver._payLines);
	}

	[Fact]
	public void FourRowThemePaysItsWaysOnEveryRow()
	{
		Machine m = new Machine(100000, themeId: "goldmine");
		Assert.Equal(5, m._model._numReels);
		Assert.Equal(4, m._model._reels[0]._numSymbolsVisible);
		Assert.Equal(6, m._model._reels[0]._numSymbols);
		// No paylines, so this theme pays as ways across the four rows.
		Assert.Empty(m._resolver._payLines);
		List<PaylineResult> results = m._model.GetSpinResults(m.Board(
			"A J SF K Q",
			"K A J Q J",
			"J W A SE J",
			"Q K K A Q"));
		// aces: reel 1 once, reel 2 once plus the wild, reel 3 once, reel 4 once: 2 ways of four
		PaylineResult aces = results.Single(r => r._symbol == SymbolValue.Low7);
		Assert.Equal(4, aces._count);
		// Two ways: the A on reel 2 and the wild on reel 2 each make their own run with the single
		// A on reels 1, 3 and 4.
		Assert.Equal(2, aces._accumulate);
		Assert.Equal(5.0 / 40 * 2, aces._payOut, 6);
	}

	[Fact]
	public void ScattersAnywhereTriggerFreeSpinsThatCountDownWithoutPaying()
	{
		Machine m = new Machine(100000);
		double bet = m._model.GetBetAmount();
		// Scatters on reels 1 to 3 sit on different rows, so they can only win as scatters; reels
		// 4 and 5 show other symbols.
		m.StopAt(m.StopShowing(0, SymbolValue.Hi_Scatter, 0), m.StopShowing(1, SymbolValue.Hi_Scatter, 2),
			m.StopShowing(2, SymbolValue.Hi_Scatter, 1), m.StopShowing(3, SymbolValue.Mid5, 1), m.StopShowing(4, SymbolValue.Mid6, 1));
		m.Spin();

		PaylineResult scatter = m._model._currentPaylineResults.Single(r => r._match == PaylineResultMatchType.Scatter);
		Assert.Equal(SymbolValue.Hi_Scatter, scatter._symbol);
		Assert.Equal(3, scatter._count);
		int won = m._model._currentSpinResultSummary._freeSpins;
		Assert.Equal(8, won); // the theme's CustomFreeSpins: 3 scatters give 8
		Assert.Equal(won, m._model._numFreeSpins);
		Assert.True(m._model._isFreeSpinning);
		Assert.Equal(1, m._data.scatterMatches);

		// Total before the free spins, to check that _freeSpinPayout equals everything won during
		// them.
		double coins = m._data.numCoins;
		for (int spin = 1; spin <= won; spin++)
		{
			double before = m._data.numCoins;
			Assert.True(m._model.CanSpin());
			Assert.False(m.Spin());
			Assert.Equal(spin, m._model._freeSpinCnt);
			Assert.Equal(bet, m._model._lastBetAmount);
			// No bet is taken on a free spin; coins grow only by that spin's payout.
			Assert.Equal(before + m._model._currentSpinResultSummary._totalPayout, (double)m._data.numCoins, 6);
			if (m._model._currentSpinResultSummary._freeSpins > 0)
			{
				return; // retriggered: the count went up instead of down
			}
			Assert.Equal(won - spin, m._model._numFreeSpins);
		}
		Assert.Equal((double)m._data.numCoins - coins, m._model._freeSpinPayout, 6);
		// Leaving free spin mode makes the next spin charge the bet again.
		m._model.DisableFreeSpinMode();
		Assert.False(m._model._isFreeSpinning);
		Assert.True(m.Spin());
	}

	[Fact]
	public void BetChangesWithinTheBetAmountsAndTooFewCoinsStopTheSpin()
	{
		Machine m = new Machine(0);
		double[] bets = m._model._betAmounts;
		// Coins fall between the two lowest bets, so only bets[0] is affordable.
		m._data.numCoins = (bets[0] + bets[1]) / 2;
		m._model._currentBetAmountIndex = 1;
		Assert.Equal(bets[1], m._model.GetBetAmount());
		// An index past the end returns the last bet.
		m._model._currentBetAmountIndex = bets.Length + 3;
		Assert.Equal(bets[bets.Length - 1], m._model.GetBetAmount());
		Assert.True(m._model.IsMaxBetIndex());
		m._model._currentBetAmountIndex = bets.Length;
		// With true, an index equal to the array length wraps back to the first bet.
		Assert.Equal(bets[0], m._model.GetBetAmount(true));

		m._model._currentBetAmountIndex = 1;
		Assert.True(m._model.CheckForOutOfCoins(false));
		Assert.False(m._model.CheckForOutOfCoins(true));
		Assert.False(m._model.CanSpin());
		m._model._currentBetAmountIndex = 0;
		Assert.True(m._model.CanSpin());
		// Free spins let the machine spin at a bet the coins cannot cover.
		m._model.SetFreeSpins(3);
		m._model._currentBetAmountIndex = 1;
		Assert.True(m._model.CanSpin());
	}

	[Fact]
	public void ThemeMechanicMultipliesTheSevensPayout()
	{
		Machine m = new Machine(100000, loadMechanics: false);
		SymbolSpriteData[,] board = m.Board(
			"J Q K A J",
			"SA SA SA K Q",
			"Q K J Q A");
		PaylineResult plain = m._model.GetSpinResults(board).Single(r => r._paylineId == 0);
		// Three sevens on the middle line, scored before the theme mechanic is loaded.
		Assert.Equal(20.0 / 20, plain._payOut, 6);

		m._model.LoadSlotMachine();
		PaylineResult doubled = m._model.GetSpinResults(board).Single(r => r._paylineId == 0);
		Assert.Equal(SymbolValue.Mid7, doubled._symbol);
		// Once LoadSlotMachine adds the theme's mechanics, the same line carries a multiplier of 2
		// and pays double.
		Assert.Equal(2, doubled._multiplier);
		Assert.Equal(2 * 20.0 / 20, doubled._payOut, 6);

		m._model.UnloadSlotMachine();
		// Unloading removes the multiplier mechanic, so the payout returns to the plain value.
		Assert.Null(m._model.GetCustomMechanics<CustomMulitpliers>());
		Assert.Equal(20.0 / 20, m._model.GetSpinResults(board).Single(r => r._paylineId == 0)._payOut, 6);
	}
}
