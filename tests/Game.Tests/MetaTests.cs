using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// The meta-game's rules in the started game (first scene, server stand-in), through the game's
// own classes and, where the player taps, through the views' buttons.
[Collection("Engine")]
public class MetaTests
{
	static Brain B { get { return Brain.instance; } }
	static PersistedData Data { get { return DataPersister.instance._data; } }
	static double Coins { get { return DataPersister.instance._data.numCoins; } }
	static DateTime Now { get { return ServerTimeManager.instance.GetServerTimeUtcNow(false); } }

	static void Start()
	{
		StartTests.StartGame(12f);
		Assert.True(Brain._fullyLoaded);
	}

	// Hourly = base (+ returning bonus) times the VIP daily-gift multiplier; daily adds the played-yesterday bonus; the
	// daily button counts down to the next daily gift and collects when it is ready.
	[Fact]
	public void HourlyAndDailyBonusesPayTheirBaseTimesTheVipMultiplier()
	{
		Start();
		Func<string> dailyText = () => EngineHost.Find("bottomBar(Clone)/Daily/On/Text").GetComponent<TMPro.TextMeshProUGUI>().text;
		VipManagerModel vip = B._vipManagerModel;
		vip.AddPointsNoMult(200, TrackingEventSub2.gift, Now);
		float vipMult = vip.GetCurrentDailyGiftMultiplier();
		Assert.Equal(1, vip.GetCurrentLevel());
		Assert.True(vipMult > 1f);
		EngineHost.Run(2f);
		Tap("vipPopUp(Clone)/Close", 2f);

		double coins = Coins;
		float hourly = TuningDataManager._data.hourlyBase;
		Tap("bottomBar(Clone)/Hourly/On", 3f);
		Assert.Equal(coins + hourly * vipMult, Coins, 3);
		Assert.False(Bonus.instance._IsBonusReady);

		// the player played yesterday: the daily gift is ready, with the returning multiplier
		Data.numSessions = 2;
		Data.lastDayPlayed = ServerTimeManager.instance.GetServerTimeLocal(false).Date.AddDays(-1);
		DailyGiftController.instance._nextCollectionTime = Data.lastDayPlayed.AddDays(1);
		EngineHost.Run(1f);
		Assert.Equal("COLLECT!", dailyText());
		coins = Coins;
		float daily = TuningDataManager._data.dailyBase;
		float returning = daily * (TuningDataManager._data.dailyReturningMultiplier - 1f);
		Tap("bottomBar(Clone)/Daily/On", 2f);
		Tap("dailyBonus(Clone)/Collect", 3f);
		Assert.Equal(coins + (daily + returning) * vipMult, Coins, 3);
		Assert.Equal(1, Data.daysPlayedInARow);
		Assert.False(DailyGiftController.instance._IsGiftReady);
		EngineHost.Run(2f);
		Assert.Matches(@"^\d\d:\d\d:\d\d$", dailyText());
		Assert.True(EngineHost.Find("bottomBar(Clone)/Daily/Off").activeSelf);
	}

	// A gift from the server is collected once from the gift box.
	[Fact]
	public void AGiftIsCollectedOnce()
	{
		Start();
		FreeGifts gift = FreeGiftManager.instance._freeGifts.Values.First();
		double coins = Coins;
		Tap("bottomBar(Clone)/GiftBox", 2f);
		Tap("giftBox(Clone)/Content/giftBoxRow(Clone)/Collect", 2f);
		Assert.Equal(coins + (ulong)gift.quantity, Coins);
		Assert.True(gift.claimed);

		GiftBoxWindow.instance._model.ProcessGift(gift, DateTime.UtcNow);
		Assert.Equal(coins + (ulong)gift.quantity, Coins);
		Assert.False(FreeGiftManager.instance.IsGiftClaimable(gift));
		Assert.Contains(gift.giftGuid, Data.claimedGifts);
	}

	// An XP gift's stars fly from its row to the XP bar and the row leaves the gift box; a spin's bet XP shows on the bar.
	[Fact]
	public void XpFromAGiftAndFromASpinReachesTheBar()
	{
		Start();
		TextBoxProxy bar = EngineHost.Find("topBar(Clone)/MainScreenTop/XP/ExpText").GetComponent<TextBoxProxy>();
		FreeGifts gift = FreeGiftManager.instance._freeGifts.Values.Single(g => g.prizeId == (int)TreasurePrizeType.ExperienceVariableAmount);
		Tap("bottomBar(Clone)/GiftBox", 2f);
		Tap("giftBox(Clone)/Content/giftBoxRow(Clone)/Collect", 5f); // the coins, then the XP
		Tap("giftBox(Clone)/Content/giftBoxRow(Clone)/Collect", 5f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<GiftBoxRow>());
		Assert.Equal((double)gift.quantity, ExpManager.instance._expAmountView);
		Assert.Equal(Mathf.FloorToInt((float)(gift.quantity / B._xp._nextExpAmount) * 100f) + "%", bar.text);

		Tap("giftBox(Clone)/Close", 2f);
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/wildfruits", 10f);
		Tap("phone(Clone)/ui/spin", 6f);
		double xp = gift.quantity + SlotMachine.instance._model._lastBetAmount;
		Assert.Equal(xp, B._xp._expAmount);
		Assert.Equal(xp, ExpManager.instance._expAmountView);
		Assert.Equal(Mathf.FloorToInt((float)(xp / B._xp._nextExpAmount) * 100f) + "%", bar.text);
	}

	// XP past the level's target levels up (extra XP carried over) after the level-up prizes are given.
	[Fact]
	public void XpCrossingALevelGivesItsPrizes()
	{
		Start();
		ExpManagerModel xp = B._xp;
		B._tuningData.jackpotPrizesPick2 = "CoinVariableAmount,1,25000";
		int raised = 0;
		xp._onLevelIncreased += level => raised = level;
		Assert.Equal(1, xp._expLevel);
		double target = xp._nextExpAmount;

		xp.AddExperienceRaw(target - 1);
		Assert.False(xp.WillLevelUp());
		xp.AddExperienceRaw(501);
		Assert.True(xp.WillLevelUp());

		double coins = Coins;
		B._levelUpModel.GeneratePrizes();
		Assert.Equal(3, B._levelUpModel._prizesToGive.Count);
		Assert.All(B._levelUpModel._prizesToGive, p => Assert.Equal(TreasurePrizeType.CoinVariableAmount, p._type));
		B._levelUpModel.GivePrizes();
		xp.IncrementLevel();

		Assert.Equal(coins + 2 * 25000, Coins);
		Assert.Equal(2, xp._expLevel);
		Assert.Equal(2, raised);
		Assert.Equal(500, xp._expAmount);
		Assert.Equal(xp._expLevels[2], xp._nextExpAmount);
		Assert.Equal(2, (int)Data.xpLevel);
		Assert.Equal(500, (double)Data.xpAmount);
		Assert.False(xp.WillLevelUp());
	}

	// VIP tiers from points, their multipliers and keys.
	[Fact]
	public void VipTiersMultipliersAndKeys()
	{
		Start();
		VipManagerModel vip = B._vipManagerModel;
		int keys = B._keyManager._keys;
		vip.AddPointsNoMult(700, TrackingEventSub2.gift, Now);
		Assert.Equal(2, vip.GetCurrentLevel());
		Assert.Equal("Gold", vip.GetCurrentVipLevelName());
		Assert.Equal(3f, vip.GetCurrentDailyGiftMultiplier());
		Assert.Equal(0.2f, vip.GetCurrentCoinPackageMultiplier());
		Assert.Equal(keys + vip.GetBonusKeysForVipLevel(1) + vip.GetBonusKeysForVipLevel(2), B._keyManager._keys);
		vip.AddPointsAndApplyMult(10, TrackingEventSub2.gift, Now);
		Assert.Equal(730, vip.GetTotalPoints());

		// closed, a level-up pop-up hands its keys to the top bar, past the ten it has room to show too
		EngineHost.Run(2f);
		Tap("vipPopUp(Clone)/Close", 10f); // the level-up above, five keys
		Tap("vipPopUp(Clone)/Close", 2f); // the Facebook sync pop-up after it
		vip.AddPointsNoMult(300000, TrackingEventSub2.gift, Now);
		Assert.Equal(5, vip.GetCurrentLevel());
		EngineHost.Run(2f);
		Tap("vipPopUp(Clone)/Close", 10f);
		Assert.Equal(B._keyManager._keys.ToString(), KeyManagerUI.instance._text.text);
	}

	// When the tuning comes (as at a start), the VIP level follows its thresholds; a VIP who last paid in an earlier
	// month loses 10% of his level's points, once that month; in the month's last week the lobby warns him.
	[Fact]
	public void TheTuningsVipThresholdsAndTheMonthlyDecayWithItsWarning()
	{
		Start();
		VipManagerModel vip = B._vipManagerModel;
		Data.vipPoints = 520;
		Data.lastPurchaseDate = Now.AddMonths(-3);
		Assert.Equal(1, vip.GetCurrentLevel()); // the built-in thresholds, 150 and 500
		TuningData tuning = TuningDataManager._data;
		tuning.vipPointsToNextLevel = new List<int> { 100, 300, 1000, 30000, 265000, 700000, 1500000, 2000000 };
		tuning.serverTime = new DateTime(Now.Year, Now.Month, DateTime.DaysInMonth(Now.Year, Now.Month) - 2, 12, 0, 0, DateTimeKind.Utc);
		DataPersister.instance._log.numVipSyncShown = 3; // not signed in: the sync pop-up shows as at a start, in the lobby pop-ups' frame
		vip.TryShowVipSyncPopUp();
		TuningDataManager.instance.GotTuningData(tuning);
		EngineHost.Run(2f);
		Assert.Equal(2, vip.GetCurrentLevel());
		Assert.Equal(420, vip.GetTotalPoints());
		TuningDataManager.instance.GotTuningData(tuning);
		EngineHost.Run(1f);
		Assert.Equal(420, vip.GetTotalPoints());

		Func<string> popUp = () => EngineHost.Find("vipPopUp(Clone)/Panel/MainText").GetComponent<TMPro.TextMeshProUGUI>().text;
		Tap("vipPopUp(Clone)/Close", 2f); // the Facebook sync pop-up comes first
		Assert.Equal("You haven't purchased coins recently!", popUp());
		Tap("vipPopUp(Clone)/Close", 2f);

		Tap("topBar(Clone)/MainScreenTop/AddCredits", 2f);
		Tap("coinSaleWindow(Clone)/Close", 2f);
		Assert.Equal("980 to next VIP level", EngineHost.Find("coinStore(Clone)/Vip/ToNext").GetComponent<TMPro.TextMeshProUGUI>().text);
	}

	// A machine unlocks for its key cost; with too few keys nothing is paid or unlocked.
	[Fact]
	public void UnlockingWithKeysAndWithoutEnoughKeys()
	{
		Start();
		KeyManager keyManager = B._keyManager;
		Assert.Equal(2, keyManager._keys);
		Assert.Equal(2, keyManager.NextMachineUnlockKeyCost("secondmachine"));
		Assert.True(keyManager.PayAndUnlockTheme("secondmachine"));
		Assert.Equal(0, keyManager._keys);
		Assert.Contains("secondmachine", Data.unlockedMachines);

		Assert.Equal(3, keyManager.NextMachineUnlockKeyCost("thirdmachine"));
		Assert.False(keyManager.PayAndUnlockTheme("thirdmachine"));
		Assert.Equal(0, keyManager._keys);
		Assert.DoesNotContain("thirdmachine", Data.unlockedMachines);
	}

	// A package's coins = base x (bonus + sale bonus) x (1 + VIP coin-package multiplier); promo packages are fixed.
	[Fact]
	public void CoinPackageAmountWithSaleAndVipBonus()
	{
		Start();
		VipManagerModel vip = B._vipManagerModel;
		IAPPackageData package = new IAPPackageData(0, 10000, 1.5f, 4.99f, 5, false, 0.5f);
		Assert.Equal(20000f, package.FinalCoinAmount(vip));
		vip.AddPointsNoMult(5000, TrackingEventSub2.gift, Now);
		Assert.Equal(1f, vip.GetCurrentCoinPackageMultiplier());
		Assert.Equal(40000f, package.FinalCoinAmount(vip));
		Assert.Equal(25000f, new IAPPackageData { finalCreditAmount = 25000, noMultiplier = true }.FinalCoinAmount(vip));
	}

	// The coin store shows each package's coins (base x bonus factor) at the store's price; a purchase from it ends
	// unpaid against the billing stand-in: no coins, no purchase recorded.
	[Fact]
	public void APurchaseIsRefusedWhileUnpaid()
	{
		Start();
		double coins = Coins;
		Tap("topBar(Clone)/MainScreenTop/AddCredits", 2f);
		Tap("coinSaleWindow(Clone)/Close", 2f); // the server's running sale shows first; closing it opens the coin store
		Assert.NotNull(IAPScreen.instance);
		IAPPackage[] shown = EngineHost.Find("coinStore(Clone)/Packages").GetComponentsInChildren<IAPPackage>();
		IAPPackage small = shown.Single(p => p._data.sku == "coin4_99"), big = shown.Single(p => p._data.sku == "coin199_99");
		Assert.Equal(new[] { "33,000", "$4.99", "3,200,000", "$199.99" }, new[] { small._totalCredits.text, small._dollarPrice.text, big._totalCredits.text, big._dollarPrice.text });
		Assert.EndsWith("+10%</color>", small._percentBonus.text);
		Tap("coinStore(Clone)/Packages/coinPackage(Clone)/Buy", 3f);
		Assert.Equal(coins, Coins);
		Assert.Equal(0, Data.numPurchases);
		Assert.True(Data.purchasedSkus == null || Data.purchasedSkus.Count == 0);
		Assert.Null(EngineHost.Find("coinStorePostPurchase(Clone)"));
	}

	// In each segment the promo with the best (lowest) priority is the one fetched and shown.
	[Fact]
	public void PromosAreRankedByPriorityInTheirSegment()
	{
		Start();
		PromoInfo[] promos =
		{
			new PromoInfo { _id = "sale-a", _segmentName = "all", _priority = 2, _url = "promos/sale-a" },
			new PromoInfo { _id = "sale-b", _segmentName = "all", _priority = 1, _url = "promos/sale-b" },
			new PromoInfo { _id = "vip-c", _segmentName = "vip", _priority = 5, _url = "promos/vip-c" },
		};
		PromoManager.instance.StartCoroutine(PromoManager.instance.GotNewPromos(promos));
		EngineHost.Run(2f);
		Assert.Contains("all-sale-b", PromoManager.instance._downloadRequests.Keys);
		Assert.Contains("vip-vip-c", PromoManager.instance._downloadRequests.Keys);
		Assert.DoesNotContain("all-sale-a", PromoManager.instance._downloadRequests.Keys);
	}

	// A tournament score posted to the server is kept; the top final score brings the top payout (TournamentTests plays
	// a round's end).
	[Fact]
	public void ATournamentScoreIsPostedAndPaysOut()
	{
		Start();
		TournamentDataManager tdm = TournamentDataManager.instance;
		Tournament tournament = tdm._tournaments.First(t => !t.IsProgressiveTournament());
		tdm.StartTournament(tournament);
		tdm.GetPayoutForTournament();
		EngineHost.Run(2f);
		tdm.AddPointsToModel(500000);
		tdm.PostScore();
		EngineHost.Run(2f);
		Assert.Equal(500000, (double)tdm._keyToScore[tournament.key]);

		tdm.PostScore(true);
		EngineHost.Run(2f);
		TournamentUserScore result = tdm._finalUserScore;
		TournamentPayoutLevel top = tdm.GetPayouts().First(p => p.p[0] == 1);
		Assert.Equal(tournament.key, result.key);
		Assert.Equal(500000, result.score);
		Assert.Equal(top.c, result.coinPrize);
		Assert.Equal(top.x, result.xpPrize);
	}

	// The music switch in the options is saved in the player's data and mutes the music group.
	[Fact]
	public void AnOptionsToggleIsSaved()
	{
		Start();
		Assert.True(Data.music);
		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		Tap("options(Clone)/Music");
		Assert.False(Data.music);
		Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music));
		Tap("options(Clone)/Close", 2f);

		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		Assert.False(EngineHost.Find("options(Clone)/Music").GetComponent<SlideToggleControl>()._state);
		Assert.True(EngineHost.Find("options(Clone)/Sound").GetComponent<SlideToggleControl>()._state);
	}
}

