using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static StartTests;

// The tournament in the machine (and its identity screen) from the started game, as the player reaches it.
[Collection("Engine")]
public class TournamentTests
{
	const string Panel = "phone(Clone)/tournament/Panel/";

	static string Text(string path)
	{
		return EngineHost.Find(path).GetComponent<TextBoxProxy>().text;
	}

	// Frames at the wall clock's pace until the condition holds: a round ends by the server's clock, not the game's.
	static void RunUntilInTime(Func<bool> done, double seconds)
	{
		// The deadline is in real time, since the server's round runs on the wall clock.
		DateTime until = DateTime.UtcNow.AddSeconds(seconds);
		while (!done() && DateTime.UtcNow < until)
		{
			EngineHost.Step();
			// The sleep lets real time pass between frames, so the server's round can end.
			Thread.Sleep(10);
		}
		Assert.True(done(), "timed out");
	}

	// At the unlock level the side bar's Enter joins the tournament in its machine, which shows the tournament panel,
	// the bet interstitial and the guest identity screen; a bet under the minimum brings the panel's overlay; a win's points are
	// posted and fly to the player's row of the ranking, ranked by the server. At the round's end (the server's round made to
	// end a few seconds after the post) the results screen shows the machine and the prizes of the player's rank, and claiming pays them into the save.
	[Fact]
	public void ASideBarJoinPlaysTheTournamentInTheMachinePanel()
	{
		DateTime serverStart = DateTime.UtcNow;
		StartTests.StartGame(12f);
		TournamentDataManager tdm = TournamentDataManager.instance;
		Tournament tournament = tdm._tournaments.First(t => !t.IsProgressiveTournament());
		// The player is raised to the unlock level, and the XP model is refreshed so it sees the
		// change.
		DataPersister.instance._data.xpLevel = tournament.GetLockLevel();
		Brain.instance._xp.RestoreFromDataPersister(DataPersister.instance._data);

		Tap("sideBar(Clone)/Panel/Collapsed/Title", 3f);
		Tap("sideBar(Clone)/Panel/Expanded/Content/tournamentNode(Clone)/Enter", 10f);
		Assert.Equal(GameState.SlotMachine, UiManager.instance.GetCurrentGameState());
		Assert.True(tdm.CanPlayInTournament(true));
		Assert.Equal(tournament.key, TournamentDataManager._data.key);
		Assert.True(EngineHost.Find(Panel + "Info").activeInHierarchy);
		Assert.Equal(tournament.prizePool.ToString("N0"), Text(Panel + "Info/InfoArea/PrizePool"));
		Assert.NotNull(EngineHost.Find("betInterstitial(Clone)"));
		Assert.Equal(TournamentDataManagerModel.GetGuestName(DataPersister.instance._data.guid), Text("identityScreen(Clone)/GuestText"));

		Tap("identityScreen(Clone)/Close", 2f);
		// Bet3 is below the tournament's minimum, which brings up the overlay.
		Tap("betInterstitial(Clone)/Bet3", 2f);
		Assert.True(SlotMachine.instance._model.GetBetAmount(false) < tournament.minBetAmount);
		Assert.Equal(string.Format(TournamentGameUiFCE.BET_TO_JOIN_TEXT, tournament.minBetAmount), Text(Panel + "Overlay/Text"));
		Assert.True(EngineHost.Find(Panel + "Overlay").activeInHierarchy);

		// Bet plus reaches the minimum, so the overlay goes away.
		Tap("phone(Clone)/ui/bet plus", 2f);
		Assert.False(EngineHost.Find(Panel + "Overlay").activeInHierarchy);
		// The win is forced so that the spin earns points.
		SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.Win };
		Tap("phone(Clone)/ui/spin", 8f);
		double points = SlotMachine.instance._model._currentSpinResultSummary._tournamentPoints;
		Assert.True(points > 0);
		Assert.Equal(points, (double)tdm._keyToScore[tournament.key]);
		TournamentSlotUi player = EngineHost.Find(Panel + "Ranking").GetComponentsInChildren<TournamentSlotUi>().Single(s => s.IsCurrentPlayer());
		Assert.Equal(points.ToString("N0"), player._coinsText.text);
		Assert.Equal(4, tdm.GetCurrentPlayerRank()); // behind the server's three players
		Assert.Equal("4", player._rankText.text);

		PersistedData data = DataPersister.instance._data;
		// serverStart is taken before the game starts, so the round's length is the time elapsed
		// so far plus 0.15 min (9 s).
		GameServer.RoundMinutes = (DateTime.UtcNow - serverStart).TotalMinutes + 0.15; // the same round, ending in 9 s
		tdm.PostScore(false, true); // the game's periodic post, whose answer brings the round's new end
		// Twenty seconds leaves room beyond the 9 s round.
		RunUntilInTime(() => EngineHost.Find("resultsScreen(Clone)/Loaded") != null && EngineHost.Find("resultsScreen(Clone)/Loaded").activeInHierarchy, 20);
		RunUntil(() => EngineHost.Find("resultsScreen(Clone)/Loaded/ThemeImage").GetComponent<RawImage>().texture != null); // the machine's icon
		Assert.Equal(tournament.displayName, Text("resultsScreen(Clone)/Loaded/ThemeName"));
		Assert.Equal("RANK 4th", Text("resultsScreen(Clone)/Loaded/Rank"));
		Assert.Equal("<sprite=0>25,000", Text("resultsScreen(Clone)/Loaded/Coins"));
		FreeGiftManager.instance.CheckForGifts(true); // the server's gift list holds the round's prizes too, until claimed
		RunUntil(() => FreeGiftManager.instance._tourneyGifts.Count == 2);
		double coins = data.numCoins, xp = data.xpAmount;
		Tap("resultsScreen(Clone)/Loaded/Claim", 2f);
		Assert.Equal(new[] { coins + 25000, xp + 500 }, new double[] { data.numCoins, data.xpAmount });
		Assert.Contains(Tournament.GetCoinGiftGuid(tournament.key), data.claimedGifts);
		Assert.Empty(FreeGiftManager.instance._tourneyGifts);
	}

	// Gold Mine, entered from the lobby, joins its progressive jackpot tournament and shows the jackpot pool in the machine.
	[Fact]
	public void GoldMineShowsItsJackpotPoolInTheMachine()
	{
		StartTests.StartGame(12f);
		TournamentDataManager tdm = TournamentDataManager.instance;
		Tournament jackpot = tdm._tournaments.First(t => t.IsProgressiveTournament());
		System.Collections.Generic.List<JackpotCounter> set = new System.Collections.Generic.List<JackpotCounter>();
		// The handler is subscribed before entering, so the counter's set is caught.
		JackpotCounterManager.instance.OnSet += set.Add;
		// Raises the player to level 3 before the theme is paid for and unlocked.
		DataPersister.instance._data.xpLevel = 3;
		Brain.instance._xp.RestoreFromDataPersister(DataPersister.instance._data);
		Assert.True(Brain.instance._keyManager.PayAndUnlockTheme(jackpot.theme));

		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/" + jackpot.theme, 10f);
		Assert.True(tdm.ProgressiveTournamentActive());
		JackpotCounter counter = EngineHost.Find("phone(Clone)/tournament/Progressive/Jackpot/slotsProgressiveCounter(Clone)").GetComponent<JackpotCounter>();
		Assert.True(counter.gameObject.activeInHierarchy);
		Assert.Contains(counter, set);
		// A pool of 12345 fills digits 0 to 4, and "$" lands at index 5.
		Assert.Equal("$", counter._digits[jackpot.prizePool.ToString("F0").Length]._digitText.text); // the pool's digits, then "$"
	}
}
