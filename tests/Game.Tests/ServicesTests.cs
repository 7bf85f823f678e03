using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// Services around the game in the started game (first scene, server stand-in), through
// the game's own classes and, where the player acts, through taps on the views.
[Collection("Engine")]
public class ServicesTests
{
	const string Tiles = "UI Canvas/tiledLobby(Clone)/Scroll/Tiles/";

	static PersistedData Data { get { return DataPersister.instance._data; } }

	// the audio player's errors (a sound missing its clip, a fade of a sound that already ended)
	static readonly System.Collections.Generic.List<string> AudioErrors = new System.Collections.Generic.List<string>();

	static ServicesTests()
	{
		Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error && text.StartsWith("AudioPlayer")) AudioErrors.Add(text); };
	}

	static void Start()
	{
		StartTests.StartGame(12f);
		Assert.True(Brain._fullyLoaded);
	}

	static string[] Tracked()
	{
		return GameServer.Received("/utd/event2").Select(p => p.json).ToArray();
	}

	// Connecting to Facebook logs the local player in over the sign-in stand-in: the Graph's name and id, the id kept in the
	// save the server holds, the name in the notifications a pause schedules; a disconnect logs out.
	[Fact]
	public void FacebookConnectLogsInAndKeepsTheIdInTheSave()
	{
		Start();
		Tap("bottomBar(Clone)/Facebook", 2f);
		Assert.True(SocialNetworkFacebook._loggedIn);
		Assert.Equal(Facebook.Unity.FB.LOCAL_USER_ID, Data.fbUserId);
		Assert.Equal(Facebook.Unity.FB.LOCAL_FIRST_NAME, DataPersister.instance._FirstName);
		EngineHost.Pause(true);
		Assert.All(Pushwoosh.Instance._localNotifications, n => Assert.StartsWith(Facebook.Unity.FB.LOCAL_FIRST_NAME + ", ", n.Key));
		RunUntil(() => GameServer.GetSave(Data.guid).Contains("\"fbUserId\":\"" + Facebook.Unity.FB.LOCAL_USER_ID + "\""));

		SocialNetworkFacebook.Disconnect();
		Assert.False(SocialNetworkFacebook._loggedIn);
		Assert.Null(Data.fbUserId);
	}

	// The server's win notifications reach WinNotification (biggest win first), which shows one.
	[Fact]
	public void AWinNotificationFromTheServerIsShown()
	{
		Start();
		WinNotification notification = WinNotification.instance;
		RunUntil(() => notification._notifs.Count == 2);
		Assert.Equal(new ulong[] { 1200000, 250000 }, notification._notifs.Select(n => n.win));
		Assert.False(notification._isShowing);

		// what LateUpdate does when the show timer (10-20 s of wall clock) is up; the panel then waits for the winner's
		// Facebook picture (from the server stand-in) before it slides in
		notification.ShowNextNotification();
		RunUntil(() => notification._panel.anchoredPosition.x == notification._xShown);
		Assert.True(notification._isShowing);
		Assert.True(notification._panel.gameObject.activeInHierarchy);
		Assert.NotNull(notification._fbImage.texture);
		Assert.Equal("Bob", notification._name.text);
		Assert.Equal("Bob K.", notification._theme.text);
		Assert.Equal(1200000UL.ToString("N0"), notification._coinAmount.text);
		Assert.Single(notification._notifs);
	}

	// With the tuning's ad conditions unmet (ads off, 3 days of play, level 10) no ad is shown after a spin; with
	// them met, the ad stand-in never has an ad loaded, so none is shown either.
	[Fact]
	public void NoAdIsShown()
	{
		Start();
		Tap(Tiles + "wildfruits", 5f);
		Tap("phone(Clone)/ui/spin", 6f);
		AdManager.instance.PotentiallyShowAd();

		AdManager.instance.LoadAdData(new[] { 1, 0, 0, 0, 0, 5, 0 });
		EngineHost.Run(1f);
		AdManager.instance.PotentiallyShowAd();
		Tap("phone(Clone)/ui/spin", 6f);
		Assert.Equal(GameState.SlotMachine, UiManager.instance.GetCurrentGameState());
		RunUntil(() => Tracked().Any(j => j.Contains("\"evt\":\"change_bet\"")));
		Assert.DoesNotContain(Tracked(), j => j.Contains("\"evt\":\"ad\""));
	}

	// The goldmine tile is locked until level 3; the level-up to 3 shows the new game unlocked screen, its tile then
	// offers the unlock, and a key unlocks it.
	[Fact]
	public void ALockedTileUnlocksAtItsLevelWithAKey()
	{
		Start();
		AudioErrors.Clear();
		UITileNew goldmine = EngineHost.Find(Tiles + "goldmine").GetComponent<UITileNew>();
		Func<string> tag = () => EngineHost.Find(Tiles + "goldmine/AnimationRoot/tag(Clone)/Text").GetComponent<TextBoxProxy>().text;
		Assert.True(goldmine._isLocked);
		Assert.False(goldmine._button.interactable);
		Assert.Equal("UNLOCK AT LEVEL 3", tag());

		// level 2, one XP short of level 3; a spin levels up
		ExpManagerModel xp = Brain.instance._xp;
		xp.AddExperienceRaw(xp._nextExpAmount - xp._expAmount);
		xp.IncrementLevel();
		xp.AddExperienceRaw(xp._nextExpAmount - xp._expAmount - 1);
		Tap(Tiles + "wildfruits", 5f);
		Tap("phone(Clone)/ui/spin", 4f);
		Tap("levelUp(Clone)/Chests/Chest0");
		Tap("levelUp(Clone)/Chests/Chest1");
		Tap("levelUp(Clone)/Accept", 2f);
		Assert.Equal(3, xp._expLevel);
		Assert.NotNull(EngineHost.Find("newGameUnlockedScreen(Clone)"));

		// play now: back in the lobby the tile offers its unlock and opens the key manager
		int keys = Brain.instance._keyManager._keys;
		Tap("newGameUnlockedScreen(Clone)/PlayNow", 4f);
		Assert.Equal(GameState.Lobby, UiManager.instance.GetCurrentGameState());
		Assert.True(goldmine._isLocked);
		Assert.True(goldmine._button.interactable);
		Assert.Equal("UNLOCK NOW!", tag());
		Tap("keyManager(Clone)/Unlocked/Buy", 2f);
		Assert.False(goldmine._isLocked);
		Assert.Null(EngineHost.Find(Tiles + "goldmine/AnimationRoot/tag(Clone)"));
		Assert.Contains("goldmine", Data.unlockedMachines);
		Assert.Equal(keys - 1, Brain.instance._keyManager._keys);
		Assert.Empty(AudioErrors);
	}

	// An admin device (DataPersister._adminDeviceIds) has the debug buttons in the options; Add Keys adds five keys.
	[Fact]
	public void AnAdminDevicesOptionsShowTheDebugButtons()
	{
		StartTests.StartGame(10f, device: "a-1382fa5ee4cf303cec88093ae38163ea");
		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		int keys = Brain.instance._keyManager._keys;
		Tap("options(Clone)/Debug/optionsDebugButtons(Clone)/AddKeys");
		Assert.Equal(keys + 5, Brain.instance._keyManager._keys);
	}

	// A sound effect plays in its group; the sound switch mutes that group; the lobby has its music and ambience, the
	// machine its own music; the side bar plays its sounds.
	[Fact]
	public void SoundsAndMusicFollowTheirGroupsAndContext()
	{
		Start();
		AudioErrors.Clear();
		Tap("sideBar(Clone)/Panel/Collapsed/Title", 2f);
		Tap("sideBar(Clone)/ClickBlock", 2f);
		AudioPlayer audio = AudioPlayer.instance;
		Func<AudioClip, bool> playing = clip => audio.GetComponentsInChildren<AudioSource>().Any(s => s.clip == clip && s.isPlaying);
		AudioClip lobbyMusic = audio._musicAudioSource.clip;
		Assert.Equal("FirstMusic", lobbyMusic.name);
		Assert.True(audio._musicAudioSource.isPlaying);
		AudioClip ambience = audio._globalAudio._lobbyAmbience._audioClip;
		Assert.True(playing(ambience));

		FCSoundClip click = audio._globalAudio._uiButtonClick;
		audio.PlaySoundEffect(click);
		EngineHost.Step();
		Assert.True(playing(click._audioClip));
		Assert.StartsWith("audio source: Important", audio.GetComponentsInChildren<AudioSource>().First(s => s.clip == click._audioClip).name);

		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		Tap("options(Clone)/Sound", 2f);
		Assert.False(audio.GetGroupEnabled(AudioPlayer.SoundGroup.Important));
		Assert.Equal(-80f, audio.GetGroupVolume(AudioPlayer.SoundGroup.Important));
		Assert.Equal(0f, audio.GetGroupVolume(AudioPlayer.SoundGroup.Music));
		audio.PlaySoundEffect(click);
		EngineHost.Step();
		Assert.False(playing(click._audioClip));
		Tap("options(Clone)/Close", 2f);

		Tap(Tiles + "wildfruits", 5f);
		Assert.Equal("music_wildfruits", audio._musicAudioSource.clip.name);
		Assert.True(audio._musicAudioSource.isPlaying);
		Assert.False(playing(lobbyMusic));
		Assert.False(playing(ambience));
		Assert.Empty(AudioErrors);
	}

	// A spin's tracking events reach the server's tracking endpoint; a logged exception uploads the log.
	[Fact]
	public void SpinTrackingAndTheLogReachTheServer()
	{
		Start();
		AudioErrors.Clear();
		Tap(Tiles + "wildfruits", 5f);
		Tap("phone(Clone)/ui/spin", 6f);
		Tap("topBar(Clone)/MainScreenTop/Back", 4f);
		RunUntil(() => Tracked().Any(j => j.Contains("\"evt\":\"spin\"")));
		Assert.Empty(AudioErrors); // the spin and the way back to the lobby (its daily bonus counter)
		string spin = Tracked().First(j => j.Contains("\"evt\":\"spin\""));
		Assert.Contains("\"spins\":1,", spin);
		Assert.Contains("\"coin_sink\":100,", spin);
		Assert.Contains("\"playerGuid\":\"" + Data.guid + "\"", spin);
		Assert.Contains(Tracked(), j => j.Contains("\"cat\":\"ftue\"") && j.Contains("\"sub6\":\"Spin1\""));

		FC.Debug.LogException(new InvalidOperationException("services test failure"));
		RunUntil(() => GameServer.Received("/logs/postLog").Count > 0);
		PostData log = GameServer.Received("/logs/postLog").Single();
		Assert.Equal("GenericError", log.isError);
		Assert.Contains("services test failure", log.log);
		Assert.Equal(Data.guid, log.guid);
	}

	// The lobby's tournament icon comes from the server's file host into the disk cache; an external file (a full url)
	// is downloaded into the memory cache and served from it the next time.
	[Fact]
	public void FilesAreDownloadedIntoTheCaches()
	{
		Start();
		string file = TournamentDataManagerModel.IconFilenameForTheme("wildfruits");
		byte[] served = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, GameServer.DATA_DIR, "files", file));
		Assert.Equal(served, FCDiskUtility.instanceCache.Get(file));

		string url = GameServer.Url + "/" + file;
		DownloadFlags flags = DownloadFlags.Texture | DownloadFlags.External | DownloadFlags.CacheToMemory;
		DownloadRequest loaded = null;
		FCDownloadManagerSimple.instance.Download(url, flags, r => { loaded = r; return true; });
		RunUntil(() => loaded != null);
		Assert.True(loaded._complete);
		Assert.Equal(32, loaded._texture.width);
		Assert.True(FCDownloadManagerSimple.instance.CacheAccess(url));

		DownloadRequest again = null;
		FCDownloadManagerSimple.instance.Download(url, flags, r => { again = r; return true; });
		Assert.Same(loaded, again);

		// after its directory is deleted a file is not found in the cache, and when added again it is written again
		byte[] bytes = { 1, 2, 3 };
		FCDiskUtility.instanceCache.Add("dir/file.bin", bytes);
		FCDiskUtility.instanceCache.DeleteDirectory("dir");
		Assert.Null(FCDiskUtility.instanceCache.GetFullPathIfExists("dir/file.bin"));
		FCDiskUtility.instanceCache.Add("dir/file.bin", bytes);
		Assert.Equal(bytes, FCDiskUtility.instanceCache.Get("dir/file.bin"));
	}

	// The background downloader fetches the unlocked downloadable theme (lucky7) at the start; without it in the
	// cache a tap on its tile downloads its bundle again with the tile's progress, then enters the machine from the bundle.
	[Fact]
	public void AThemeIsDownloadedWithTheTileProgressAndPlayedFromItsBundle()
	{
		Start();
		string file = DownloadManager.GetThemePackageFilename("lucky7");
		byte[] served = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, GameServer.DATA_DIR, "files", file));
		Assert.Equal(served, FCDiskUtility.instanceCache.Get(file));

		DownloadManager.instance.DeleteFile(file);
		UITileNew tile = EngineHost.Find(Tiles + "lucky7").GetComponent<UITileNew>();
		float progress = -1;
		bool downloading = false;
		Tap(Tiles + "lucky7", 0f);
		RunUntil(() =>
		{
			progress = tile._downloadAnimation != null ? tile._downloadAnimation.progress : progress;
			downloading |= DownloadManager.instance.IsAnythingDownloading();
			return SlotMachine.instance != null && SlotMachine.instance._loaded;
		});
		Assert.Equal(100f, progress);
		Assert.True(downloading);
		Assert.False(DownloadManager.instance.IsAnythingDownloading());
		Assert.True(tile._downloadAnimation == null);
		Assert.Equal("lucky7", SlotMachine.instance._id);
		Assert.Equal(served, FCDiskUtility.instanceCache.Get(file));
	}

	// The persisted-data change helpers other jobs call change the save as their callers expect.
	[Fact]
	public void PersistedDataChangeHelpersChangeTheSave()
	{
		Start();
		Brain brain = Brain.instance;
		int sessions = Data.numSessions;
		PersistedDataChangeInfoSetAppVersion.Commit(Data);
		Assert.Equal(sessions + 1, Data.numSessions);
		Assert.Equal(AppVersion.buildDateInt, Data.gameVersion);
		Assert.Equal(HelperMethods.DeviceId, Data.deviceId);

		IAPPackageData[] packages;
		Assert.Null(PersistedDataChangeInfoPurchase.UpdateCoinPackages(string.Empty, TuningDataManager._data.coinPurchaseData, out packages));
		IAPPackageData package = packages[0];
		double coins = Data.numCoins;
		float vipPoints = brain._vipManagerModel.GetTotalPoints();
		float expected = package.FinalCoinAmount(brain._vipManagerModel);
		PersistedDataChangeInfoPurchase.GiveGoodsForSku(package.sku, string.Empty, brain, DateTime.UtcNow, packages);
		Assert.Equal(coins + expected, (double)Data.numCoins, 3);
		Assert.True(brain._vipManagerModel.GetTotalPoints() >= vipPoints + package.vipPoints);

		GenericKeyValueCollection values = brain.GetGenericKeyValueCollection();
		PersistedDataChangeInfoPurchase.GiveGoodsForSku("bonus_wheel_rebuy", string.Empty, brain, DateTime.UtcNow, packages);
		Assert.True(values.GetBool("bonus_wheel_advanced_day"));
		PersistedDataChangeInfoBonusWheel.RecetAdvance(brain);
		Assert.False(values.ContainsKey("bonus_wheel_advanced_day"));

		PersistedDataChangeInfoCustomFreeSpinsMultiplier.SetMultipliers(brain, FreeSpinsWithMultipliers.Multipliers.x5x8x10);
		Assert.Equal(FreeSpinsWithMultipliers.Multipliers.x5x8x10, values.GetEnum<FreeSpinsWithMultipliers.Multipliers>(PersistedDataChangeInfoCustomFreeSpinsMultiplier.STARTING_OPTION_KEY));
		PersistedDataChangeInfoCustomFreeSpinsMultiplier.ResetMultipliers(brain);
		Assert.False(values.ContainsKey(PersistedDataChangeInfoCustomFreeSpinsMultiplier.STARTING_OPTION_KEY));
		Assert.Equal(FreeSpinsWithMultipliers.Multipliers.x5x8x10, values.GetEnum<FreeSpinsWithMultipliers.Multipliers>(PersistedDataChangeInfoCustomFreeSpinsMultiplier.BETWEEN_SPINS_OPTION_KEY));
	}

	// Going to the background schedules the local notifications and drops the server time; back, they are cleared
	// and the server time is fetched again.
	[Fact]
	public void PauseSchedulesNotificationsAndResumeRefreshesServerTime()
	{
		Start();
		EngineHost.Pause(true);
		Assert.False(ServerTimeManager.instance._hasServerTime);
		var scheduled = Pushwoosh.Instance._localNotifications;
		Assert.Equal(7, scheduled.Count);
		Assert.All(scheduled, n => Assert.True(n.Value >= 1800));
		Assert.Contains(scheduled, n => TuningDataManager._data.localBonusChestNotifs.Contains(n.Key));
		Assert.Contains(scheduled, n => TuningDataManager._data.localNotifs.Contains(n.Key));

		EngineHost.Pause(false);
		Assert.Empty(Pushwoosh.Instance._localNotifications);
		RunUntil(() => ServerTimeManager.instance._hasServerTime);
	}
}
