using System.IO;
using System.Linq;
using ProgressivePick;
using UnityEngine;
using Xunit;

// The bonus minigames (J12-J20): each game's rule through the game's own classes, in a small live world.
[Collection("Engine")]
public class MiniGameTests
{
	// Brain, SlotMachine (with its model) and TournamentDataManager as the minigames reach them; bet = the last bet.
	static Brain World(double bet)
	{
		EngineHost.Init(Path.Combine(Path.GetTempPath(), "minigame-tests"));
		Random.InitState(1234);
		var brain = Inactive<Brain>("Brain");
		Brain.instance = brain;
		brain._rnd = new UnityRandom(11);
		brain._secureRnd = new UnityRandom(22);
		var slotMachine = Inactive<SlotMachine>("SlotMachine");
		SlotMachine.instance = slotMachine;
		brain._slotMachine = slotMachine;
		slotMachine._model = new SlotMachineModel(brain, slotMachine);
		slotMachine._model._lastBetAmount = bet;
		TournamentDataManager.instance = Inactive<TournamentDataManager>("Tournaments");
		return brain;
	}

	static T Inactive<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static string Text(string resource)
	{
		return Resources.Load<TextAsset>(resource).text;
	}

	[Fact]
	public void ProgressivePickModelPlaysEveryRoundOfItsWeightsAndTotalsThePicks()
	{
		Brain brain = World(10);
		// Two rounds of two chests, two picks each: coins 1 + 2, then coins 4 and a x2 multiplier (applied to the running total).
		string weights = "tracking test_pick\nround\npicks 2\ncG 1 1\ncG 2 1\nround\npicks 2\ncG 4 1\nmG 0 1 1 2 1\n";
		var model = new ProgressivePickGameModel(brain, weights, 2, 3);

		Assert.Equal("test_pick", model._trackingName);
		Assert.Equal(2, model._numberOfRounds);
		Assert.Equal(4, model._chestIndexesPicked.Count);
		Assert.Equal(2.0, model._winningsMultiplier);
		Assert.Equal((10 + 20 + 40) * 2.0, model._totalWinnings);

		// The shipped weights: three rooms of nine chests, each ended by its grail (or reveal-all), coins paid per bet.
		var shipped = new ProgressivePickGameModel(brain, Text("minigames/progressive_pick_weights"), 9, 3);
		Assert.Equal(3, shipped._numberOfRounds);
		Assert.All(shipped._allRoundsPrizes.Where(r => r != null), r => Assert.Equal(9, r.Count));
		Assert.Equal(7, shipped._allRoundsPrizes[0].Count(p => p._type == PrizeType.Coins));
		Assert.Equal(1, shipped._allRoundsPrizes[0].Count(p => p._type == PrizeType.Grail));
		Assert.True(shipped._totalWinnings > 0);
	}

	[Fact]
	public void LightsSelectionTotalsTheWeightedPrizesForTheBonusSymbolCount()
	{
		Brain brain = World(60);
		var summary = SlotMachine.instance._model._currentSpinResultSummary;
		summary._freeSpinsPaylines.Add(new PaylineResult(SlotMachine.instance._model) { _count = 5 });

		// Only the 90 prize has weight; five bonus symbols give three selections; values are per 30 of bet.
		var model = new LightsWheelSelectionModel("90,300\n1,0\nlow,high\n1,1,1,1,2,3");
		Assert.Equal(new[] { 0, 0, 0 }, model._winningSelections);
		Assert.Equal(3 * 90 * 60 / 30f, model._totalWinnings);

		// The shipped weights: the total is the sum of the selected prizes.
		var shipped = new LightsWheelSelectionModel(Text("minigames/lights_selection_weights"));
		Assert.Equal(3, shipped._winningSelections.Length);
		Assert.Equal(shipped._winningSelections.Sum(i => shipped._prizes[i]._value), shipped._totalWinnings, 3);
	}
}
