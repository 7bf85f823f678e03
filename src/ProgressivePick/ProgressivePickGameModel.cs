/*
 * Builds a multi-round chest-picking bonus game and settles its whole outcome up front. The
 * constructor parses a text weight table into per-round prize weights and pick limits, then
 * immediately simulates every pick. Each round gets a freshly drawn prize list, and random picks
 * are made until a Grail or RevealAll, a pick limit, a good-pick target, running out of chests or
 * running out of lives ends it. The picked indexes, the round prize lists and the final multiplied
 * total are kept on the model so the outcome can be replayed.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using FC;
using NPack;
using URandom;
using UnityEngine;
using ProgressivePick;
using Debug = FC.Debug;

namespace ProgressivePick
{
	/// <summary>
	/// One generated chest in a round; _isGiven marks chests already opened, including those
	/// uncovered by RevealAll.
	/// </summary>
	[Serializable]
	public class PickChestPrize
	{
		public PrizeType _type;
		public bool _isGiven;
		public double _amount;
		public int _multiplier;
	}

	/// <summary>
	/// Per-round limits read from "picks" and "goodpicks" lines; -1 means that limit is not
	/// applied.
	/// </summary>
	public class RoundSettings
	{
		public int _picks = -1;
		public int _goodpicks = -1;
	}

	/// <summary>
	/// One prize line of the weight table: how many chests of this type to create, their base
	/// amount and whether they skip the random fill.
	/// </summary>
	[Serializable]
	public class PickChestWeight
	{
		public PrizeType _type;
		public int _quantity;
		public int _multiplier;
		public float _amount;
		public bool _guaranteed;
	}
}

public class ProgressivePickGameModel 
{
	public static bool _fullGameTrigger = false;

	public const double EXCALIBUR_FINISH_MULTIPLIER = 2;
	public int _numberOfRounds = 1;
	public int _livesInitial;
	public double _winningsMultiplier;
	public bool _forceFirstGoodPick;
	public double _totalWinnings;
	/// <summary>
	/// One prize list per simulated round, in round order; rounds that were never reached are
	/// absent.
	/// </summary>
	public List<List<PickChestPrize> > _allRoundsPrizes = new List<List<PickChestPrize> >();
	/// <summary>
	/// Chest indexes in the order they were picked across all rounds, so the picks can be played
	/// back.
	/// </summary>
	public Queue<int> _chestIndexesPicked = new Queue<int>();
	public string _trackingName;
    public List<RoundSettings> _roundSettings = new List<RoundSettings>();

    private Brain _brain;
	private List<List<PickChestWeight>> _weights = new List<List<PickChestWeight> >();
	public int _chestsNumber;

	public event Action OnWeightsOut;
	
	/// <summary>
	/// The weight table must be read before CalculateResults, because the rounds, settings and
	/// random draws all come from it.
	/// </summary>
	public ProgressivePickGameModel (Brain brain, string weightsData, int chestsNumber, int lives, bool forceFirstGoodPick = true)
	{
		_brain = brain;
		_chestsNumber = chestsNumber;
		_livesInitial = lives;
		_forceFirstGoodPick = forceFirstGoodPick;
		
		ReadWeightTable(weightsData);
		_totalWinnings = CalculateResults();
	}

	/// <summary>
	/// Lines are processed in order; settings and prize lines attach to the most recent "round"
	/// line, and the round count is taken from how many of those appear.
	/// </summary>
	void ReadWeightTable(string weightsData)
	{
		if (weightsData == null)
		{
			return;
		}
		
		string[] lines = weightsData.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		
		_weights.Clear();
		List<PickChestWeight> currentRoundWeights = new List<PickChestWeight>();
		RoundSettings currentRoundSettings = new RoundSettings();
		
		int rounds = 0;
		
		int lineCount = 0;
		foreach (var line in lines)
		{
			lineCount++;
			if (line.StartsWith("#"))
			{
				continue;
			}
			
			// Tokens are split on commas or spaces, so "c,2.5,3" and "c 2.5 3" parse the same.
			string[] parts = line.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries);
			
			// The keyword checks run before the single-letter prize checks, so "round",
			// "tracking", "picks" and "goodpicks" are never read as prize lines.
			if (line.StartsWith("round"))
			{
				currentRoundWeights = new List<PickChestWeight>();
				_weights.Add(currentRoundWeights);
				
				currentRoundSettings = new RoundSettings();
				_roundSettings.Add(currentRoundSettings);
				
				rounds++;
				continue;
			}
			
			if (line.StartsWith("tracking"))
			{
				if (parts.Length == 2)
				{
					_trackingName = parts[1];
				}
				continue;
			}
			
			if (line.StartsWith("picks"))
			{
				if (parts.Length == 2)
				{
					int picks = int.Parse(parts[1]);
                    currentRoundSettings._picks = picks;
				}
				continue;
			}
			
			if (line.StartsWith("goodpicks"))
			{
				if (parts.Length == 2)
				{
					int goodpicks = int.Parse(parts[1]);
                    currentRoundSettings._goodpicks = goodpicks;
				}
				continue;
			}

			// Prize lines are "type amount quantity": "c 2.5 3" makes three coin chests, each
			// worth 2.5 times the scaling base.
			if (parts.Length >= 3)
			{
				PickChestWeight w = new PickChestWeight();
				w._multiplier = 1;
				
				if (line.StartsWith("c"))
				{
					w._type = PrizeType.Coins;
				}
				else if (line.StartsWith("s"))
				{
					w._type = PrizeType.Skull;
				}
				else if (line.StartsWith("g"))
				{
					w._type = PrizeType.Grail;
				}
				else if (line.StartsWith("n"))
				{
					w._type = PrizeType.None;
				}
				else if (line.StartsWith("f"))
				{
					w._type = PrizeType.FreeSpins;
				}
				else if (line.StartsWith("r"))
				{
					w._type = PrizeType.RevealAll;
				}
				else if (line.StartsWith("m"))
				{
					w._type = PrizeType.Multiplier;
					// Multiplier lines add a pair count and then value/count pairs; "m 0 1 2 2 5 3
					// 1" passes pairs (2,5) and (3,1) to the bag. One value is drawn per line, so
					// every chest from that line shares it.
					int multipliersCount = int.Parse(parts[3]);
					URandom.ShuffleBagCollection<int> multipliers = new URandom.ShuffleBagCollection<int>(_brain._secureRnd._rand);
					
					for (int j = 4; j < multipliersCount * 2 + 4; j += 2)
					{
						multipliers.Add(int.Parse(parts[j]), int.Parse(parts[j + 1]));
					}
					w._multiplier = multipliers.Next();
				}
				
				// The second token is stored as the base amount, despite its local name.
				float chance = float.Parse(parts[1]);
				int quantity = int.Parse(parts[2]);
				
				w._quantity = quantity;
				w._amount = chance;

				// A first token ending in "G", as in "cG", puts these chests in the round before
				// any random fill.
				if (parts[0].EndsWith("G"))
				{
					w._guaranteed = true;
				}
				
				currentRoundWeights.Add(w);
			}
			else
			{
				Debug.LogError("Parse error ar line #" + lineCount + " : " + line);
			}
		}
		
		_numberOfRounds = rounds;
	}

	/// <summary>
	/// chestsPicked and goodPicks run over the whole game, while picksInEachRound restarts each
	/// round, so a goodpicks target counts good picks from earlier rounds too.
	/// </summary>
	public double CalculateResults()
	{
		int chestsPicked = 0;
		int goodPicks = 0;
		
		int lives = _livesInitial;
		
		double totalWin = 0.0;
		_winningsMultiplier = 1.0;

        MersenneTwister rand = _brain._secureRnd._rand;

		for (int currentRound = 0; currentRound < _numberOfRounds; currentRound ++)
		{
			var prizesForRound = CreatePrizesForRound(currentRound);
			if (prizesForRound == null)
			{
				break;
			}

            _allRoundsPrizes.Add(prizesForRound);
			var prizes = prizesForRound;

			int chestsNumber = prizes.Count;

            int picksInEachRound = 0;

			bool roundCompleted = false;
			PickChestPrize currentPickResult;
            while (!roundCompleted)
            {
                // after picking we must be sure that the current prize wasn't given to user before 
                // and if we haven't picked any good chests yet then the fist prize picked may not be a skull
			    bool condition = false;
                int totalTries = 0;
                int randomChest;
                // Redraws until an unopened chest comes up and, when forced, until the very first
                // pick of the game is not a Skull. After 1000 failed draws it stops and uses the
                // last chest drawn.
                do
                {
                    randomChest = (int) rand.NextUInt32(0, (uint) chestsNumber);
                    currentPickResult = prizes[randomChest];
                    condition = !currentPickResult._isGiven;

                    if (_forceFirstGoodPick && chestsPicked == 0 && currentPickResult._type == PrizeType.Skull)
                    {
                        condition = false; 
                    }
                    
                    totalTries++;
                    if (totalTries > 1000)
                    {
                        Debug.Log("ProgressivePickGameModel: Something wrong in while loop when picking prizes, breaking.");
                        break;
                    }
                   
                } while (!condition);

				picksInEachRound ++;
				
				chestsPicked++;

                _chestIndexesPicked.Enqueue(randomChest);

				// Marking the chest keeps later draws from landing on it again.
				currentPickResult._isGiven = true;
				switch (currentPickResult._type)
				{
				case PrizeType.Coins:
				case PrizeType.Diamonds:
					{
						totalWin += currentPickResult._amount;
						goodPicks++;
						break;
					}
				// A Skull still adds its scaled amount and costs one life.
				case PrizeType.Skull:
					{
						totalWin += currentPickResult._amount;
						lives--;
						break;
					}
				case PrizeType.Grail: 
					{
						totalWin += currentPickResult._amount;
						goodPicks++;
						roundCompleted = true;
						break;
					}
				case PrizeType.Multiplier:
				{
					// Multipliers stack: picks of 2 and 3 give a multiplier of 6.
					_winningsMultiplier *= currentPickResult._multiplier;
					totalWin += currentPickResult._amount;
					goodPicks++;
					break;
				}
				// Free spins add nothing to the total; the chest's amount is passed to the slot
				// machine as its bonus-game free spin count.
				case PrizeType.FreeSpins: //get free bonus games
					{
						goodPicks++;
						_brain._slotMachine._bonusGameFreeSpins = (int)currentPickResult._amount;
						break;
					}
				// Opens every Coins or Diamonds chest left in the round, including ones already
				// given, and adds their amounts.
				case PrizeType.RevealAll: //show all prizes and finish
					{
						totalWin += currentPickResult._amount;
						goodPicks++;
						
						//iterate all round prize and show only coins and diamonds
						for(int i = 0; i < chestsNumber; i++)
						{
							var p = prizes[i];
							if (p._type == PrizeType.Coins || p._type == PrizeType.Diamonds)
							{
								p._isGiven = true;
								totalWin += p._amount;
							}
						}
						roundCompleted = true;
						break;
					}
				}
			
				// Leaving here skips the round-end checks; the check after the loop then ends the
				// whole game.
				if (lives <= 0)
				{
					//dead
					break;
				}

                if (_roundSettings[currentRound]._picks != -1 && picksInEachRound >= _roundSettings[currentRound]._picks)
                {
                    roundCompleted = true;
                }
                // Reaching the good-pick target replaces any earlier multiplier with 2 instead of
                // multiplying it: stacked 6 becomes 2.
                if (_roundSettings[currentRound]._goodpicks != -1 && goodPicks == _roundSettings[currentRound]._goodpicks)
                {
                    roundCompleted = true;
                    _winningsMultiplier = EXCALIBUR_FINISH_MULTIPLIER;
                }
                // Stops the round once as many picks have been made as there are chests in the
                // list.
                if (picksInEachRound >= chestsNumber)
                {
                    roundCompleted = true;
                }

			}

			if (lives <= 0)
			{
				//dead
				break;
			}
		}

        // The multiplier is applied once to the sum from all rounds.
        totalWin *= _winningsMultiplier;
		
		if (!_brain._slotMachineModel.SimulatorRunning())
		{
			Debug.Log("ProgressivePickGameModel: Total Winnings: " + totalWin + " from " + chestsPicked + " chests.");
		}

		return totalWin;
	}

	/// <summary>
	/// Returns null after firing OnWeightsOut once the table has no entry for this round, which
	/// ends the simulation early.
	/// </summary>
	private List<PickChestPrize> CreatePrizesForRound(int currentRound)
	{
		if (currentRound >= _weights.Count)
		{
			if (OnWeightsOut != null)
			{
				OnWeightsOut();
			}
			return null;
		}
		
		var prizes = new List<PickChestPrize>();
		int guaranteedPrizes = 0;
		var bag = new ShuffleBagCollection<PickChestPrize>(_brain._secureRnd._rand);
		var shuffleBag = new ShuffleBagCollection<PickChestPrize>(_brain._secureRnd._rand);
		
		foreach (var wheightEntry in _weights[currentRound])
		{
			for (int i = 0; i < wheightEntry._quantity; i++)
			{
				var prize = new PickChestPrize();
				prize._type = wheightEntry._type;
				prize._multiplier = wheightEntry._multiplier;

				// Only Coins, Multiplier and Skull chests are scaled, by tournament base points or
				// by the last bet; other types keep an amount of zero.
				if (wheightEntry._type == PrizeType.Coins 
				    || wheightEntry._type == PrizeType.Multiplier 
				    || wheightEntry._type == PrizeType.Skull)
				{
					if (TournamentDataManager.instance.GuamStyleTournamentPoints())
					{
                    	prize._amount = wheightEntry._amount * TournamentDataManagerModel.GetBonusGameBasePointsForBet(_brain._slotMachineModel._lastBetAmount);
					}
					else
					{
                    	prize._amount = wheightEntry._amount * _brain._slotMachineModel._lastBetAmount;
					}
				}
				
				if (wheightEntry._guaranteed)
				{
					guaranteedPrizes++;
					bag.Add(prize);
				}
				else
				{
					shuffleBag.Add(prize);
				}
			}
		}
		
		// Fills the remaining slots from the non-guaranteed chests: with 9 chests and 2
		// guaranteed, up to 7 are drawn, fewer if the table has fewer.
		for (int i = guaranteedPrizes; i < _chestsNumber; i ++)
		{
			if (shuffleBag.Size > 0)
			{
				var prize = shuffleBag.Next();
				bag.Add(prize);
			}
		}
		
		// Draws the final list from the combined bag, so guaranteed chests end up at random
		// positions; a drawn prize is added only while the bag still reports a size above zero.
		for (int i = 0; i < _chestsNumber; i++)
		{
			var prize = bag.Next();
			
			if (bag.Size > 0)
			{
				prizes.Add(prize);
			}
		}

		if (!_brain._slotMachineModel.SimulatorRunning())
		{
			Debug.LogFormat("ProgressivePickGameModel.CreatePrizesForRound: generated prizes {0} for round {1}",JsonWriter.Serialize(prizes), currentRound.ToString());
		}

		return prizes;
	}
}
