using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// The tournament in the machine (J28, J30's identity screen) from the started game, as the player reaches it.
[Collection("Engine")]
public class TournamentTests
{
	const string Panel = "phone(Clone)/tournament/Panel/";

	static string Text(string path)
	{
		return EngineHost.Find(path).GetComponent<TextBoxProxy>().text;
	}

	// J28, J30: at the unlock level the side bar's Enter joins the tournament in its machine, which shows the tournament panel,
	// the bet interstitial and the guest identity screen; a bet under the minimum brings the panel's overlay; a win's points are
	// posted and fly to the player's row of the ranking, ranked by the server.
	[Fact]
	public void ASideBarJoinPlaysTheTournamentInTheMachinePanel()
	{
		StartTests.StartGame(12f);
		TournamentDataManager tdm = TournamentDataManager.instance;
		Tournament tournament = tdm._tournaments.First(t => !t.IsProgressiveTournament());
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
		Tap("betInterstitial(Clone)/Bet3", 2f);
		Assert.True(SlotMachine.instance._model.GetBetAmount(false) < tournament.minBetAmount);
		Assert.Equal(string.Format(TournamentGameUiFCE.BET_TO_JOIN_TEXT, tournament.minBetAmount), Text(Panel + "Overlay/Text"));
		Assert.True(EngineHost.Find(Panel + "Overlay").activeInHierarchy);

		Tap("phone(Clone)/ui/bet plus", 2f);
		Assert.False(EngineHost.Find(Panel + "Overlay").activeInHierarchy);
		SlotMachine.instance._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.Win };
		Tap("phone(Clone)/ui/spin", 8f);
		double points = SlotMachine.instance._model._currentSpinResultSummary._tournamentPoints;
		Assert.True(points > 0);
		Assert.Equal(points, (double)tdm._keyToScore[tournament.key]);
		TournamentSlotUi player = EngineHost.Find(Panel + "Ranking").GetComponentsInChildren<TournamentSlotUi>().Single(s => s.IsCurrentPlayer());
		Assert.Equal(points.ToString("N0"), player._coinsText.text);
		Assert.Equal(4, tdm.GetCurrentPlayerRank()); // behind the server's three players
		Assert.Equal("4", player._rankText.text);
	}

	// J29: Gold Mine, entered from the lobby, joins its progressive jackpot tournament and shows the jackpot pool in the machine.
	[Fact]
	public void GoldMineShowsItsJackpotPoolInTheMachine()
	{
		StartTests.StartGame(12f);
		TournamentDataManager tdm = TournamentDataManager.instance;
		Tournament jackpot = tdm._tournaments.First(t => t.IsProgressiveTournament());
		System.Collections.Generic.List<JackpotCounter> set = new System.Collections.Generic.List<JackpotCounter>();
		JackpotCounterManager.instance.OnSet += set.Add;
		DataPersister.instance._data.xpLevel = 3;
		Brain.instance._xp.RestoreFromDataPersister(DataPersister.instance._data);
		Assert.True(Brain.instance._keyManager.PayAndUnlockTheme(jackpot.theme));

		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/" + jackpot.theme, 10f);
		Assert.True(tdm.ProgressiveTournamentActive());
		JackpotCounter counter = EngineHost.Find("phone(Clone)/tournament/Progressive/Jackpot/slotsProgressiveCounter(Clone)").GetComponent<JackpotCounter>();
		Assert.True(counter.gameObject.activeInHierarchy);
		Assert.Contains(counter, set);
		Assert.Equal("$", counter._digits[jackpot.prizePool.ToString("F0").Length]._digitText.text); // the pool's digits, then "$"
	}
}
