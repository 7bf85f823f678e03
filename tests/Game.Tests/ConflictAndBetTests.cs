using System;
using System.IO;
using UnityEngine;
using Xunit;
using static StartTests;

// The conflicts with the server's saves (device/guid, cloud save) and the bet buttons in the machine, in the started game.
[Collection("Engine")]
public class ConflictAndBetTests
{
	static PersistedData Data { get { return DataPersister.instance._data; } }

	// The first start, until the server has answered the first save with a guid.
	static string StartAndWaitForGuid()
	{
		// Data always reads the current DataPersister's data, so after StartAgain it is the new
		// start's data, not the first one's.
		string dir = StartGame(1f);
		// Waiting for the guid means the server holds this game's save, which the later starts
		// conflict with.
		RunUntil(() => Brain.FullyLoaded && !string.IsNullOrEmpty(Data.guid));
		return dir;
	}

	// The game started again (as the example's start does, on a running server) on a device, with its data dir (a new one:
	// installed again); the first start quits first.
	static void StartAgain(string device, string dir = null)
	{
		// The first start quits and the static fields go back to their first values before the new
		// start begins.
		EngineHost.Quit();
		GameStatics.Restore();
		// With no dir given, a fresh temp dir stands for a new install with no local save.
		EngineHost.Init(dir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")), device, 1280, 720);
		// Set before LoadRoots, so the new start's first server calls go to the test server.
		PlayerPrefs.SetString(RemoteSaves.LOCAL_SERVER_PREF, GameServer.Url);
		EngineHost.LoadRoots(Path.Combine(AppContext.BaseDirectory, "first-scene.json"));
		RunUntil(() => Brain.FullyLoaded);
	}

	// The game's data started on another device (a second start, same data dir, on the same server): the server answers its
	// save with -101, the game locks its server calls and shows DeviceGuidConflictDialog; Retry registers the guid to this
	// device (/tuning/registerGuid), unlocks, saves (now accepted) and closes the dialog.
	[Fact]
	public void AGuidOfAnotherDeviceShowsTheConflictDialogAndRetryRegistersIt()
	{
		string dir = StartAndWaitForGuid();
		StartAgain("test-device-0002", dir);
		RunUntil(() => DeviceGuidConflictDialog.instance != null && DeviceGuidConflictDialog.instance.IsShown() && !UiManager.instance._inStateTransition);
		Assert.True(RemoteSaves.instance._ApiLocked);
		Assert.Equal("Your game is currently registered to another device. Press Retry to play it on this device.",
			EngineHost.Find("deviceGuidConflict(Clone)/Body").GetComponent<TextBoxProxy>().text);

		// Taken before Retry: a higher version afterwards shows that a save after Retry was
		// accepted.
		int version = Data.versionNumber;
		Tap("deviceGuidConflict(Clone)/Retry", 0.1f);
		RunUntil(() => !RemoteSaves.instance._ApiLocked && DeviceGuidConflictDialog.instance == null && Data.versionNumber > version);
	}

	// A Facebook player's other devices: connecting there finds the first device's game (/saves/addSnId) and CloudSyncDialog
	// offers it; Yes loads it, No keeps the device's own game; either way the game goes on under that guid, its saves accepted.
	[Fact]
	public void AFacebookPlayersSecondDeviceShowsCloudSyncAndEachAnswerDoesWhatItSays()
	{
		StartAndWaitForGuid();
		Tap("bottomBar(Clone)/Facebook", 2f);
		string guid = Data.guid;
		Data.numCoins = 777777;
		DataPersister.instance.SaveData(true, true);
		// The server must hold 777777 before the other devices connect, or CloudSyncDialog would
		// offer older coins.
		RunUntil(() => GameServer.GetSave(guid).Contains("\"numCoins\":777777"));

		foreach (string answer in new[] { "Yes", "No" })
		{
			StartAgain("test-device-" + answer);
			// The new device's own coins, which "No" must keep.
			double coins = Data.numCoins;
			Tap("bottomBar(Clone)/Facebook", 0.1f);
			RunUntil(() => CloudSyncDialog.instance != null && CloudSyncDialog.instance.IsShown() && !UiManager.instance._inStateTransition);
			Assert.Contains("Coins: 777,777", CloudSyncDialog.instance._bodyText2.text);
			Tap("cloudSync(Clone)/" + answer, 0.1f);
			RunUntil(() => !UiManager.instance._getNewestSave && UiManager.instance.GetCurrentGameState() == GameState.Lobby);
			int version = Data.versionNumber;
			DataPersister.instance.SaveData(true, true);
			RunUntil(() => Data.versionNumber > version);
			Assert.Equal(guid, Data.guid);
			Assert.Equal(answer == "Yes" ? 777777d : coins, (double)Data.numCoins);
			Assert.False(RemoteSaves.instance._ApiLocked);
		}
	}

	// A new install on a device whose game the server holds gets that save back (saveVersion -2): the downloaded
	// save dialog (CloudSyncDialog only comes after a Facebook login) loads it, and the coins come back.
	[Fact]
	public void ANewInstallOnTheSameDeviceGetsTheServersSaveBack()
	{
		StartAndWaitForGuid();
		string guid = Data.guid;
		Data.numCoins = 777777;
		int version = Data.versionNumber;
		DataPersister.instance.SaveData(true, true);
		RunUntil(() => Data.versionNumber > version);

		StartAgain("test-device-0001");
		RunUntil(() => DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad) != null);
		// The download alone does not replace the local data; only the dialog's button loads it.
		Assert.NotEqual(777777d, (double)Data.numCoins);

		Tap("downloadingAndErrorDialog/Button", 0.1f);
		RunUntil(() => !UiManager.instance._getNewestSave && UiManager.instance.GetCurrentGameState() == GameState.Lobby);
		Assert.Equal(guid, Data.guid);
		Assert.Equal(777777d, (double)Data.numCoins);
	}

	// Bet plus/minus step the shown bet; max bet (no confirm: game-settings' _confirmMaxBet is off) takes the highest
	// bet the coins pay and spins; leaving saves the machine's bet; a bet the coins can't pay shows the out of coins line.
	[Fact]
	public void BetButtonsChangeTheShownAndSavedBetAndTooFewCoinsShowTheMessage()
	{
		string dir = StartGame(10f);
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/wildfruits", 10f);
		SlotMachine m = SlotMachine.instance;
		Func<string> shown = () => EngineHost.Find("phone(Clone)/ui/bet/amount").GetComponent<TextBoxProxy>().text;
		double[] bets = m._model._betAmounts;
		int index = m._model._currentBetAmountIndex;
		Tap("topBar(Clone)/MainScreenTop/Back", 2f);

		Tap("phone(Clone)/ui/bet plus");
		Assert.Equal(index + 1, m._model._currentBetAmountIndex);
		Assert.Equal(bets[index + 1].ToString("N0"), shown());
		Tap("phone(Clone)/ui/bet minus");
		Assert.Equal(bets[index].ToString("N0"), shown());

		Assert.False(GameSettings.instance._confirmMaxBet);
		// Sets the coins to one less than the third bet (bets[2] = 1000 gives 999), so max bet can
		// only pay bets[1].
		Brain.instance._credits.AddCredits(bets[2] - 1 - Data.numCoins, true);
		Tap("phone(Clone)/ui/max bet", 6f);
		Assert.Equal(1, m._model._currentBetAmountIndex);
		Assert.Equal(bets[1], m._model._lastBetAmount);
		Assert.Equal(bets[1].ToString("N0"), shown());

		// The max bet spin changed the coins, so they are set below bets[2] again for the bet plus
		// below.
		Brain.instance._credits.AddCredits(bets[2] - 1 - Data.numCoins, true);
		Tap("phone(Clone)/ui/bet plus");
		Assert.Equal("Not enough coins for this bet! Lower your bet or get more coins.", EngineHost.Find("phone(Clone)/ui/info").GetComponent<TextBoxProxy>().text);
		Brain.instance._credits.AddCredits(100000, true);

		Tap("topBar(Clone)/MainScreenTop/Back", 5f);
		// The bet plus the coins could not pay still moved the machine's bet to index 2, and
		// leaving saved that index.
		Assert.Equal(2, DataPersister.instance._log.betAmounts["wildfruits"]);
		DataPersister.instance.SaveData(false);
		// SaveData(false) writes the log, with the machine bets, to Save_Log.exe in the data dir.
		Assert.Contains("\"wildfruits\":2", File.ReadAllText(Path.Combine(dir, "Save_Log.exe")));
	}
}
