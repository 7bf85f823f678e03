using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// The jobs the server stand-in feeds (promos, progressive jackpot, version check), from the start.
[Collection("Engine")]
public class ServerJobsTests
{
	// Frames, until the condition holds (a frame waits for the server's answers in flight).

	// The server's promo is ranked, its bundle downloaded, its window shown among the lobby pop-ups; Buy asks billing for its sku.
	[Fact]
	public void TheServersPromoIsDownloadedShownAndItsSaleBundleIsOffered()
	{
		// Zero seconds of start, so the session count below is set before any frame ranks the
		// promos.
		StartTests.StartGame(0.2f);
		DataPersister.instance._data.numSessions = 2; // a returning player (PromoManager.ShouldShowPromo)
		RunUntil(() =>
		{
			if (EngineHost.Find("dailyBonus(Clone)/Collect") != null)
			{
				EngineHost.Tap("dailyBonus(Clone)/Collect");
			}
			return EngineHost.Find("coinSaleWindow(Clone)/Buy") != null;
		});
		Promo promo = PromoManager.instance._promos.Single();
		Assert.Equal("coin-sale", promo._id);
		double coins = DataPersister.instance._data.numCoins;
		Assert.True(EngineHost.Tap("coinSaleWindow(Clone)/Buy"));
		EngineHost.Run(1f);
		Assert.Equal("sale4_99", promo._createdPurchasePackage.sku);
		// Buy only asks billing for the sku; no coins arrive without a completed purchase, so the
		// balance stays as it was.
		Assert.Equal(coins, (double)DataPersister.instance._data.numCoins);
	}

	// Spins when the machine is idle (a tap on spin now and then) until the condition holds.
	static void SpinUntil(Func<bool> done)
	{
		RunUntil(() =>
		{
			// Taps only on every 30th frame, so a spin just asked for gets frames to leave the
			// idle state before the next tap.
			if (!SlotMachine.instance.IsSpinningOrEndOfSpin && Time.frameCount % 30 == 0)
			{
				UiManager.instance.SpinReels();
			}
			return done();
		});
	}

	// The progressive tournament's pool shows on the counters; the post that makes the jackpot hit brings the server's gift,
	// which the next spin in the tournament claims with the winner dialog.
	[Fact]
	public void TheProgressiveJackpotShowsAndItsWinnerDialogAppears()
	{
		StartTests.StartGame(5f);
		TournamentDataManager tdm = TournamentDataManager.instance;
		RunUntil(() => tdm._tournaments != null && tdm._tournaments.Any(t => t.IsProgressiveTournament()));
		Tournament jackpot = tdm._tournaments.First(t => t.IsProgressiveTournament());
		// The counters count up towards the pool, so this waits until they reach it.
		RunUntil(() => JackpotCounterManager.instance.GetCounterShowAmount(jackpot.key) >= jackpot.prizePool);

		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes.First(t => t._id == jackpot.theme));
		RunUntil(() => SlotMachine.instance != null && SlotMachine.instance._themeLoaded);
		tdm.StartTournament(jackpot);
		Assert.True(tdm.ProgressiveTournamentActive());
		// Only a spin at or above the tournament's minimum bet counts for the progressive post.
		SpinUntil(() => SlotMachine.instance._model._lastBetAmount >= jackpot.minBetAmount);
		RunUntil(() => tdm.IsProgressiveWinner());
		double coins = DataPersister.instance._data.numCoins;
		SpinUntil(() => EngineHost.Find("progressiveWinDialogPhone(Clone)") != null);
		Assert.Equal(jackpot.key, EngineHost.Find("progressiveWinDialogPhone(Clone)").GetComponent<JackpotWinnerDialog>()._tournamentKey);
		// Claiming the gift clears the winner flag.
		Assert.False(tdm.IsProgressiveWinner());
		// Leaves room for the bet of the spin that claims the prize.
		Assert.True(DataPersister.instance._data.numCoins > coins + jackpot.prizePool - jackpot.minBetAmount);
	}

	// At the start, a version file that requires a newer client brings the new version dialog, without its close buttons.
	[Fact]
	public void ARequiredNewVersionShowsTheDialog()
	{
		StartTests.StartGame(0f);
		GameServer.VersionFile = "66,65";
		// Set after a zero-second start, so the version check in the following frames reads this
		// file.
		RunUntil(() => NewVersionAvailableDialog.instance != null && NewVersionAvailableDialog.instance.Shown());
		Assert.True(NewVersionAvailableDialog.instance._required);
		Assert.False(NewVersionAvailableDialog.instance._closeButton.activeSelf);
	}
}
