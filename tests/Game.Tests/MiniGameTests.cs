using System.IO;
using System.Linq;
using ProgressivePick;
using UnityEngine;
using Xunit;

// The bonus minigames through the game's own classes: the models in a small world, the games in the started
// game's slot machine, instantiated from their views as SlotMachine instantiates the theme's minigame prefab.
[Collection("Engine")]
public class MiniGameTests
{
	// Brain, SlotMachine (with its model) and TournamentDataManager as the minigame models reach them.
	static Brain World(double bet)
	{
		GameStatics.Restore();
		EngineHost.Init(Path.Combine(Path.GetTempPath(), "minigame-tests"));
		Brain brain = Inactive<Brain>("Brain");
		Brain.instance = brain;
		brain._rnd = new UnityRandom(11);
		brain._secureRnd = new UnityRandom(22);
		SlotMachine slotMachine = Inactive<SlotMachine>("SlotMachine");
		SlotMachine.instance = slotMachine;
		brain._slotMachine = slotMachine;
		slotMachine._model = new SlotMachineModel(brain, slotMachine);
		slotMachine._model._lastBetAmount = bet;
		TournamentDataManager.instance = Inactive<TournamentDataManager>("Tournaments");
		return brain;
	}

	static T Inactive<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// The started game in its slot machine (bet 100).
	static void InSlotMachine()
	{
		StartTests.StartGame(10f);
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0], true);
		EngineHost.Run(10f);
		Assert.True(SlotMachine.instance._loaded);
	}

	static T Start<T>(string view, System.Action<T> setup = null) where T : MiniGameBase
	{
		GameObject prefab = Resources.Load<GameObject>("views/minigames/" + view);
		T game = Object.Instantiate(prefab).GetComponent<T>();
		if (setup != null)
		{
			setup(game);
		}
		EngineHost.Run(3f);
		return game;
	}

	// Taps the big win banner the minigame ends with, until the game has gone.
	static void Finish(MiniGameBase game)
	{
		for (int i = 0; i < 30 && game != null; i++)
		{
			GameObject banner = EngineHost.Find("Cameras/Big Text/bigWinText(Clone)/banner");
			if (banner != null && banner.activeInHierarchy)
			{
				EngineHost.Tap("Cameras/Big Text/bigWinText(Clone)/banner");
			}
			EngineHost.Run(1f);
		}
		Assert.True(game == null);
	}

	static double Coins { get { return DataPersister.instance._data.numCoins; } }
	static double Bet { get { return SlotMachine.instance._model._lastBetAmount; } }

	[Fact]
	public void ProgressivePickModelPlaysEveryRoundOfItsWeightsAndTotalsThePicks()
	{
		Brain brain = World(10);
		// Two rounds of two chests, two picks each: coins 1 + 2, then coins 4 and a x2 multiplier (on the running total).
		string weights = "tracking test_pick\nround\npicks 2\ncG 1 1\ncG 2 1\nround\npicks 2\ncG 4 1\nmG 0 1 1 2 1\n";
		ProgressivePickGameModel model = new ProgressivePickGameModel(brain, weights, 2, 3);
		Assert.Equal("test_pick", model._trackingName);
		Assert.Equal(2, model._numberOfRounds);
		Assert.Equal(4, model._chestIndexesPicked.Count);
		Assert.Equal(2.0, model._winningsMultiplier);
		Assert.Equal((10 + 20 + 40) * 2.0, model._totalWinnings);

		// More picks than chests: the round ends when every chest is picked, each prize counted once.
		model = new ProgressivePickGameModel(brain, "round\npicks 3\ncG 1 1\ncG 2 1\n", 2, 3);
		Assert.Equal(2, model._chestIndexesPicked.Count);
		Assert.Equal(10 + 20, model._totalWinnings);

		// A multiplier of the first round multiplies the total once, not again at each later round.
		model = new ProgressivePickGameModel(brain, "round\npicks 2\ncG 1 1\nmG 0 1 1 2 1\nround\npicks 1\ncG 4 1\n", 2, 3);
		Assert.Equal((10 + 40) * 2.0, model._totalWinnings);
	}

	[Fact]
	public void LightsSelectionTotalsTheWeightedPrizesForTheBonusSymbolCount()
	{
		World(60);
		SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines.Add(new PaylineResult(SlotMachine.instance._model) { _count = 5 });

		// Only the 90 prize has weight; five bonus symbols give three selections; values are per 30 of bet.
		LightsWheelSelectionModel model = new LightsWheelSelectionModel("90,300\n1,0\nlow,high\n1,1,1,1,2,3");
		Assert.Equal(new[] { 0, 0, 0 }, model._winningSelections);
		Assert.Equal(3 * 90 * 60 / 30f, model._totalWinnings);
	}

	// a game (seeded) that ends on the last round's reveal all: the round's coins show on the other chests, one prize a
	// chest, without an error, and the credits show what is paid
	[Fact]
	public void ProgressivePickPaysTheModelsTotalIntoTheCreditsAndCountsTheBonusGame()
	{
		InSlotMachine();
		double coins = Coins;
		int played = DataPersister.instance._data.bonusGamesPlayed;
		// this draw ends on the third round's reveal-all, which spews the coins of every chest left at once
		Brain.instance._secureRnd = new UnityRandom(38);
		string errors = string.Empty;
		Application.LogCallback log = (text, stack, type) => errors += type == LogType.Exception ? text : string.Empty;
		Application.logMessageReceived += log;
		ProgressivePickGame game = Start<ProgressivePickGame>("progressive_pick");
		double win = game._totalWinnings;
		for (int pick = 0; pick < 40 && !game._endingGame; pick++)
		{
			ProgressivePickChest chest = game.GetComponentsInChildren<ProgressivePickChest>().FirstOrDefault(c => c._readyForPicking);
			if (chest != null)
			{
				EngineHost.Tap(game.name + "/UiRoot/" + chest.name);
			}
			EngineHost.Run(1.5f);
		}
		ProgressivePickPrize[] shown = game.GetComponentsInChildren<ProgressivePickPrize>();
		Assert.Contains(shown, p => p.transform.Find("RevealAll").gameObject.activeSelf);
		Assert.Equal(9, shown.Length);
		Assert.Equal(9, shown.Select(p => p.transform.position).Distinct().Count());
		Assert.Equal(win, game._totalCoinsCreditBalance.GetCredits());
		Finish(game);
		Application.logMessageReceived -= log;
		Assert.Equal(string.Empty, errors);
		Assert.True(win > 0);
		Assert.Equal(coins + win, Coins);
		Assert.Equal(win, SlotMachine.instance._bonusGameWinnings);
		Assert.Equal(played + 1, DataPersister.instance._data.bonusGamesPlayed);
	}

	[Fact]
	public void WhackAMolePaysItsPayoutTableForTheTargetsHit()
	{
		InSlotMachine();
		double coins = Coins;
		// four targets to hit: the payout table's 4th entry (x3 bet) is the win
		WhackAMoleGame game = Start<WhackAMoleGame>("whack_a_mole", g => g._configWeights = new TextAsset("4 1"));
		for (int i = 0; i < 400 && !game._endingGame; i++)
		{
			WhackAMoleTarget target = game.GetComponentsInChildren<WhackAMoleTarget>().FirstOrDefault(t => t.isVisible && t._ball == null);
			if (target != null)
			{
				EngineHost.Tap(game.name + "/Holes/" + target.transform.parent.name + "/" + target.name);
			}
			EngineHost.Run(0.25f);
		}
		Assert.Equal(3 * Bet, game._totalCoinsCreditBalance.GetCredits());
		Finish(game);
		Assert.Equal(coins + 3 * Bet, Coins);
	}

	// over several spins: the pointer (at the top) rests on the slice that is paid
	[Fact]
	public void BonusWheelAwardsThePrizeOfItsWinningSliceWhereItStops()
	{
		InSlotMachine();
		for (int spin = 0; spin < 3; spin++)
		{
			double coins = Coins;
			BonusWheelGame game = Start<BonusWheelGame>("bonus_wheel");
			BonusWheel wheel = BonusWheel.instance;
			int[] prizes = { 50, 10, 20, 5, 25, 15, 100, 8 };
			BonusWheelSlice[] slices = wheel.GetComponentsInChildren<BonusWheelSlice>();
			Assert.Equal(prizes.Length, slices.Length);
			Assert.Equal(string.Join("\n", prizes[3].ToString().ToCharArray()), slices[3]._amountText.text);
			double win = prizes[wheel._targetSlice] * Bet;
			Assert.Equal(win, (double)game._totalWinnings);

			EngineHost.Tap(wheel.name + "/Board/SpinButton");
			for (int i = 0; i < 60 && !game._endingGame; i++)
			{
				EngineHost.Run(0.5f);
			}
			Assert.InRange(Mathf.DeltaAngle(slices[wheel._targetSlice].transform.eulerAngles.z, 0f), -180f / prizes.Length, 180f / prizes.Length);
			Finish(game);
			Assert.Equal(coins + win, Coins);
			EngineHost.Run(1f);
			Assert.True(wheel == null);
		}
	}

	[Fact]
	public void WheelSpinPaysTheWeightedPrizeOfTheSliceItStopsOn()
	{
		InSlotMachine();
		double coins = Coins;
		WheelSpinScreen.WheelSpinPrize won = null;
		WheelSpinScreen game = Start<WheelSpinScreen>("wheel_spin", g => g._spinFinishedCb = p => won = p);
		// the slices hold the prize file's coin prizes (no cannonballs outside the board game), drawn by their weights
		int[] amounts = { 2, 5, 10, 20 };
		Assert.Equal(8, game._prizes.Length);
		Assert.All(game._prizes, p => Assert.Contains((int)p._amount, amounts));
		Assert.All(game._prizes, p => Assert.Equal(WheelSpinScreen.WheelSpinPrizeType.COINS, p._type));

		EngineHost.Tap(game.name + "/SpinButton");
		for (int i = 0; i < 60 && !game._endingGame; i++)
		{
			EngineHost.Run(0.5f);
		}
		Assert.NotNull(won);
		Finish(game);
		Assert.Equal(coins + won._amount * 100, Coins);
	}

	[Fact]
	public void PachinkoBallsPayTheBucketsTheyFallInto()
	{
		InSlotMachine();
		double coins = Coins;
		PachinkoGame game = Start<PachinkoGame>("pachinko");
		EngineHost.Run(2f);
		for (int i = 0; i < 60 && !game._endingGame; i++)
		{
			EngineHost.Tap(game.name + "/Background");
			EngineHost.Run(0.5f);
		}
		double win = game._totalWinnings;
		Assert.Equal(0f, game._ballsRemaining);
		// ten balls, each in a bucket worth 0.5, 1 or 3 bets
		Assert.InRange(win, 10 * 0.5 * Bet, 10 * 3 * Bet);
		Finish(game);
		Assert.Equal(coins + win, Coins);
	}

	// A bonus spin (OptionsScreen.ForceBonusGame's forced win: three bonus symbols) on Wild Fruits, its selector's wheel
	// spin played to its end (first tapping `tapInSelector`); the selector.
	static MiniGameSelector PlayABonus(out WheelSpinScreen.WheelSpinPrize won, string tapInSelector = null)
	{
		SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.Bonus };
		Assert.True(EngineHost.Tap("phone(Clone)/ui/spin"));
		EngineHost.Run(6f);
		Assert.Equal(SlotMachine.State.MinigGame, SlotMachine.instance._state);
		MiniGameSelector selector = Object.FindObjectOfType<MiniGameSelector>();
		Assert.NotNull(selector);
		if (tapInSelector != null)
		{
			Assert.True(EngineHost.Tap(tapInSelector));
			EngineHost.Run(1f);
		}
		Assert.True(EngineHost.Tap(selector.name + "/Panel/WheelSpin"));
		EngineHost.Run(3f);
		WheelSpinScreen.WheelSpinPrize prize = null;
		WheelSpinScreen wheel = Object.FindObjectOfType<WheelSpinScreen>();
		wheel._spinFinishedCb = p => prize = p;
		Assert.True(EngineHost.Tap(wheel.name + "/SpinButton"));
		for (int i = 0; i < 60 && !wheel._endingGame; i++)
		{
			EngineHost.Run(0.5f);
		}
		Finish(wheel);
		EngineHost.Run(5f);
		won = prize;
		return selector;
	}

	[Fact]
	public void ABonusSpinStartsTheThemesMinigameAndTheMachineGoesOnWhenItHasGone()
	{
		StartTests.StartGame(10f);
		Assert.True(EngineHost.Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/wildfruits"));
		EngineHost.Run(5f);
		double coins = Coins;
		MiniGameSelector selector = PlayABonus(out WheelSpinScreen.WheelSpinPrize won);
		Assert.True(selector == null);
		Assert.NotEqual(SlotMachine.State.MinigGame, SlotMachine.instance._state);
		// the picked game's win, paid once, is the spin's bonus win (win message, tournament points); one bonus game
		double win = won._amount * Bet;
		Assert.Equal(win, SlotMachine.instance._bonusGameWinnings);
		Assert.Equal(coins - Bet + SlotMachine.instance._model._currentSpinResultSummary._totalPayout + win, Coins);
		Assert.Equal(1, DataPersister.instance._data.bonusGamesPlayed);
		Assert.True(EngineHost.Tap("phone(Clone)/ui/spin"));
		EngineHost.Run(1f);
		Assert.True(SlotMachine.instance.IsSpinningOrEndOfSpin);
	}

	[Fact]
	public void PeterPanBoardRollsOnceForEachBonusAndItsTilesLaunchTheirGames()
	{
		StartTests.StartGame(10f);
		Assert.True(EngineHost.Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/wildfruits"));
		EngineHost.Run(5f);
		// the theme's board beside the reels
		PeterPanMiniGame board = PeterPanMiniGame.instance;
		const string Roll = "phone(Clone)/peter_pan(Clone)/RollButton";
		// no roll without a bonus
		double coins = Coins;
		Assert.True(EngineHost.Tap(Roll));
		EngineHost.Run(3f);
		Assert.False(board._isPlaying);
		Assert.Equal(coins, Coins);

		// each bonus wins a roll, not taken while the bonus game is open
		PlayABonus(out _, Roll);
		Assert.False(board._isPlaying);
		PlayABonus(out _);

		// a roll to a cannonball tile (a second tap while it rolls rolls no more): the board's wheel spin, here with a
		// 5-bet prize on every slice
		board._wheelSpinGame._prizeWeights = new TextAsset("5,1,coins");
		board._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.COLLECT_CANNON_BALLS;
		// dice that do not land the player on the enemy (which would start the jackpot pick instead)
		Brain.instance._rnd = new UnityRandom(1);
		Assert.True(EngineHost.Tap(Roll));
		EngineHost.Run(1f);
		Assert.True(EngineHost.Tap(Roll));
		EngineHost.Run(10f);
		Assert.Single(Object.FindObjectsOfType<WheelSpinScreen>());
		WheelSpinScreen wheel = Object.FindObjectOfType<WheelSpinScreen>();
		int tile = System.Array.FindIndex(board._moveLocations, l => l.transform.position.x == board._yourCharacter.transform.position.x
			&& l.transform.position.y == board._yourCharacter.transform.position.y);
		Assert.InRange(tile, 2, 10);
		coins = Coins;
		EngineHost.Tap(wheel.name + "/SpinButton");
		for (int i = 0; i < 60 && !wheel._endingGame; i++)
		{
			EngineHost.Run(0.5f);
			if (EngineHost.Find(wheel.name + "/WinDialog/Dialog/CloseButton") != null && EngineHost.Find(wheel.name + "/WinDialog/Dialog/CloseButton").activeInHierarchy)
			{
				EngineHost.Tap(wheel.name + "/WinDialog/Dialog/CloseButton");
			}
		}
		Finish(wheel);
		Assert.Equal(coins + 5 * Bet, Coins);
		EngineHost.Run(2f);
		Assert.False(board._isPlaying);

		// the second roll, to the enemy: the cannonball pick, one pick for each of the 3 cannonballs, pays the picks
		board._testJackpotGame = true;
		Assert.True(EngineHost.Tap(Roll));
		EngineHost.Run(10f);
		ProgressivePickGame pick = Object.FindObjectOfType<ProgressivePickGame>();
		Assert.NotNull(pick);
		double shown = 0, multiplier = 1;
		int picks = 0;
		pick.OnChestPick += (g, c, prize, amount) =>
		{
			picks++;
			shown += amount;
			multiplier *= prize._type == PrizeType.Multiplier ? prize._multiplier : 1;
		};
		coins = Coins;
		for (int i = 0; i < 40 && !pick._endingGame; i++)
		{
			ProgressivePickChest chest = pick.GetComponentsInChildren<ProgressivePickChest>().FirstOrDefault(c => c._readyForPicking);
			if (chest != null)
			{
				EngineHost.Tap(pick.name + "/UiRoot/" + chest.name);
			}
			EngineHost.Run(1.5f);
		}
		Finish(pick);
		Assert.Equal(3, picks);
		Assert.True(shown > 0);
		Assert.Equal(coins + shown * multiplier, Coins);
		EngineHost.Run(2f);
		Assert.True(EngineHost.Tap(Roll));
		EngineHost.Run(3f);
		Assert.False(board._isPlaying);
	}

	[Fact]
	public void AMinigameDuringFreeSpinsAddsItsWinToTheFreeSpinPayout()
	{
		InSlotMachine();
		SlotMachineModel model = SlotMachine.instance._model;
		model._isFreeSpinning = true;
		double coins = Coins;
		double freeSpinPayout = model._freeSpinPayout;
		WheelSpinScreen.WheelSpinPrize won = null;
		WheelSpinScreen game = Start<WheelSpinScreen>("wheel_spin", g => g._spinFinishedCb = p => won = p);
		EngineHost.Tap(game.name + "/SpinButton");
		for (int i = 0; i < 60 && !game._endingGame; i++)
		{
			EngineHost.Run(0.5f);
		}
		Finish(game);
		double win = won._amount * Bet;
		Assert.Equal(freeSpinPayout + win, model._freeSpinPayout);
		Assert.Equal(coins + win, Coins);
	}
}
