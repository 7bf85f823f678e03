using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

// In the started game: the Lucky Sevens theme starts its free spins with the multiplier choice
// (CustomFreeSpinsStartScreen with OptionPickScreen, FreeSpinsWithMultipliers and WildsMultiplier); the Lights game's
// machine (3D reels) starts them with the lights bonus-prize selection (LightsWheelSelection, CustomFreeSpinSymbolReward).
[Collection("Engine")]
public class FreeSpinChoiceTests
{
	// Runs the free spins to their end, taking the big win banners away; their payout.
	static double PlayFreeSpins(SlotMachine machine)
	{
		// -1 marks "not ended yet", since a free spins payout can be 0.
		double freeSpinPayout = -1;
		machine.OnEndFreeSpins += p => freeSpinPayout = p;
		// The run stops after 120 seconds of game time even if the free spins never end.
		for (int i = 0; i < 120 && freeSpinPayout < 0; i++)
		{
			GameObject banner = EngineHost.Find("Cameras/Big Text/bigWinText(Clone)/banner");
			if (banner != null && banner.activeInHierarchy)
			{
				EngineHost.Tap("Cameras/Big Text/bigWinText(Clone)/banner");
			}
			EngineHost.Run(1f);
		}
		return freeSpinPayout;
	}

	// A scatter win (the admin debug button's forced scatters) opens the choice; the picked option sets the free spins
	// and the wild skin, and wild lines of the free spins pay its multipliers into the credits.
	[Fact]
	public void AScatterWinOpensTheChoiceAndTheFreeSpinsPayThePickedMultipliers()
	{
		StartTests.StartGame(10f);
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/lucky7", 10f);
		SlotMachine machine = SlotMachine.instance;
		SlotMachineModel model = machine._model;
		Assert.Equal("lucky7", machine._id);
		Tap("phone(Clone)/ui/spin", 6f);
		// ForceScatters is one of the admin's debug buttons, shown only with IsAdmin set.
		DataPersister.IsAdmin = true;
		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		Tap("options(Clone)/Debug/optionsDebugButtons(Clone)/ForceScatters", 2f);
		// No run time here; the loop below polls until the pick screen's option is active.
		Tap("phone(Clone)/ui/spin", 0f);

		GameObject red = null;
		for (int i = 0; i < 40 && (red == null || !red.activeInHierarchy); i++)
		{
			EngineHost.Run(0.5f);
			red = EngineHost.Find("option_pick(Clone)/Options/red");
		}
		Assert.True(red != null && red.activeInHierarchy);
		// Taken after the scatter spin, so the later check counts only what the free spins pay.
		double coins = DataPersister.instance._data.numCoins;
		List<PaylineResult> lines = new List<PaylineResult>();
		double paid = 0;
		// Hooked before the pick, so the results of every free spin are collected.
		machine.OnPostProcessSpinResults += (results, summary) =>
		{
			lines.AddRange(results);
			paid += summary._totalPayout;
		};
		Tap("option_pick(Clone)/Options/red", 0f);
		for (int i = 0; i < 20 && EngineHost.Find("option_pick(Clone)") != null; i++)
		{
			EngineHost.Run(0.5f);
		}
		Assert.Null(EngineHost.Find("option_pick(Clone)"));
		// The red option is the x3x5x8 multiplier set.
		Assert.Equal(FreeSpinsWithMultipliers.Multipliers.x3x5x8, model.GetCustomMechanics<FreeSpinsWithMultipliers>()._startingOption);
		Assert.Equal("red", SymbolAnimationSkinOverrides.instance.GetSkin(SymbolValue.Hi_Wild)._name);
		Assert.True(model._isFreeSpinning);
		Assert.InRange(model._numFreeSpins, 19, 20);

		double freeSpinPayout = PlayFreeSpins(machine);
		List<PaylineResult> multiplied = lines.Where(r => r._multiplier > 1).ToList();
		Assert.NotEmpty(multiplied);
		Assert.All(multiplied, r => Assert.Contains(r._multiplier, new[] { 3, 5, 8 }));
		Assert.All(multiplied, r => Assert.True(r.NumActiveSubstitutions(SymbolValue.Hi_Wild) > 0));
		Assert.Equal(paid, freeSpinPayout);
		// The coins rise by exactly what the free spins paid.
		Assert.Equal(coins + paid, (double)DataPersister.instance._data.numCoins);
		// The wild skin goes back to default once the free spins end.
		Assert.Equal("default", SymbolAnimationSkinOverrides.instance.GetSkin(SymbolValue.Hi_Wild)._name);
	}

	// Scatters on the 3D reels open the lights selection; its total is the prize of each reward symbol (the wild) that
	// the free spins show, paid on top of their lines.
	[Fact]
	public void TheLightsSelectionTotalIsPaidForEachRewardSymbolOfTheFreeSpins()
	{
		StartTests.StartGame(10f, "Lights");
		Tap("UI Canvas/tiledLobby(Clone)/Scroll/Tiles/lights", 10f);
		SlotMachine machine = SlotMachine.instance;
		// _oldReels false means the machine runs the 3D reels.
		Assert.False(machine._oldReels);
		CustomFreeSpinSymbolReward reward = machine._model.GetCustomMechanics<CustomFreeSpinSymbolReward>();
		// a spin's 3D reels stop on the board that is paid
		Tap("phone(Clone)/ui/spin", 6f);
		SymbolSpriteData[,] board = machine._model._symbolCollectionManagerModel._finalBoard;
		for (int reel = 0; reel < 5; reel++)
		{
			// Sorted by visible id, each reel's slots must show rows 0 to 2 of the final board in
			// order.
			Assert.Equal(Enumerable.Range(0, 3).Select(row => "Reel3dSymbolSlot - " + board[reel, row]._symbolValue),
				Reel3dManager.instance._visibleSymbols[reel].OrderBy(s => s.GetVisibleId()).Select(s => s.name));
		}
		DataPersister.IsAdmin = true;
		Tap("topBar(Clone)/MainScreenTop/Options", 2f);
		Tap("options(Clone)/Debug/optionsDebugButtons(Clone)/ForceScatters", 2f);
		Tap("phone(Clone)/ui/spin", 0f);

		LightsWheelSelection lights = null;
		for (int i = 0; i < 40 && lights == null; i++)
		{
			EngineHost.Run(0.5f);
			lights = Object.FindObjectOfType<LightsWheelSelection>();
		}
		Assert.NotNull(lights);
		string shownTotal = null;
		// Runs until the selection is destroyed, keeping the last total it showed.
		for (int i = 0; i < 160 && lights != null; i++)
		{
			EngineHost.Run(0.5f);
			// Unity's == treats a destroyed object as null, so its text is read only while it
			// lives.
			shownTotal = lights != null ? lights._totalWinText.text : shownTotal;
		}
		Assert.True(lights == null);
		Assert.True(reward._coinRewardForSymbol > 0);
		Assert.Equal(reward._coinRewardForSymbol.ToString("N0"), shownTotal);

		int symbols = 0;
		double paid = 0, lines = 0;
		machine.OnPostProcessSpinResults += (results, summary) =>
		{
			symbols += reward._symbolsThisSpin;
			// _payOut is per unit bet, so the bet turns it into coins.
			lines += results.Sum(r => r._payOut) * machine._model._lastBetAmount;
			paid += summary._totalPayout;
		};
		double freeSpinPayout = PlayFreeSpins(machine);
		Assert.True(symbols > 0);
		Assert.Equal(paid, freeSpinPayout);
		// Compared to three decimals, since the sums are doubles.
		Assert.Equal(symbols * reward._coinRewardForSymbol, paid - lines, 3);
	}
}
