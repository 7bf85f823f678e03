using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

// This is where we will add forced wins for the gameflow team and customer support
public class SymbolCollectionManagerModel
{
	public const int NUM_XP_TO_JACKPOT_SYMBOLS = 5;

	/// <summary>
	/// SymbolValue is banded by its integer value: up to 7 is low, 8 to 14 is mid, above 14 is
	/// high. See GetRandomSymbolIdOfType.
	/// </summary>
	private const int LAST_LOW_SYMBOL = 7;
	private const int LAST_MID_SYMBOL = 14;

    private SymbolCollectionManager _symbolCollectionManager;
	public SlotMachine _slotMachine;
	public SlotMachineModel _slotMachineModel;

	private PersistedData _data;
	public Brain _brain;
	private TournamentDataManager _tdm;
	private Dictionary<SymbolValue, SymbolSpriteData> _spriteIds = new Dictionary<SymbolValue, SymbolSpriteData>();
	private Dictionary<SymbolValue, Symbol> _symbolDict = new Dictionary<SymbolValue, Symbol>();
	public Symbol[] _symbols;

	//RANDOM
	List<URandom.ShuffleBagCollection<SymbolValue>> _shuffleBags;

	//RANDOM, THE ONE USED ON SPINNING
	List<URandom.ShuffleBagCollection<SymbolValue>> _shuffleBagsSpinning;

	private OrderedReels _ordered;
	private OrderedReels _orderedFreeSpins;

	public int[,] _extraTopSymbolTallPositions;
	public int[,] _extraBottomSymbolTallPositions;

	public bool _replayTrigger = false;
	private bool _replaying = false;

	private bool _useWeightsInOrderedReels = false;

	public List<int> _lastFinalBoardPositions = new List<int>();

	public List<List<SymbolValue>> _reelSymbols;

	public SymbolSpriteData[,] _finalBoard;
	public SymbolSpriteData[,] _extraTopSymbols;
	public SymbolSpriteData[,] _extraBottomSymbols;
	public Dictionary<SymbolValue, int> _boardSymbols = new Dictionary<SymbolValue, int>();

	public SymbolValue[] _reelOverrideSymbol;

	private bool _usingForcedWins = false;
	public bool _forcedWin = false;
	public int _spinsSinceStart = 0;

	public string _forcedResult;

	public Dictionary<ForcedWinType, LinkedList<ForcedWin>> _forcedWins = new Dictionary<ForcedWinType, LinkedList<ForcedWin>>();

	public SymbolCollectionManagerModel(SymbolCollectionManager symbolCollectionManager, Brain brain, SlotMachine slotMachine)
	{
		_symbolCollectionManager = symbolCollectionManager;
		_brain = brain;
		_slotMachine = slotMachine;
        _tdm = brain._tdm;

		// _slotMachineModel is not set here and must be assigned before LoadSymbols or the data
		// callbacks run.
		_slotMachine.OnReelStop += OnSlotMachineReelStop;
	}

	private void OnSlotMachineReelStop(int reelId)
	{
		if(_slotMachine._themeConfig._useSlotDesignerTuning)
		{
			OrderedReels reelConfig = GetReelsConfig();

			// This only logs. It compares the position recorded for the final board with where the
			// reel actually stopped.
			if(_lastFinalBoardPositions[reelId] != reelConfig._spinningPositions[reelId])
			{
				if (ReelSpinManager.instance.Enabled())
				{
					FC.Debug.LogError(string.Format("FinalBoard({0}) and Current Reel({1}) positions DO NOT match on reel {2}. Spin name: {3} note: this is a big deal! tell morgan! ", _lastFinalBoardPositions[reelId], reelConfig._spinningPositions[reelId], reelId, ReelSpinManager.instance._currentReelSpinSequenceName));
				}
				else
				{
					FC.Debug.LogError(string.Format("FinalBoard({0}) and Current Reel({1}) positions DO NOT match on reel {2}. RSM is disabled! note: this is a big deal! tell morgan! ", _lastFinalBoardPositions[reelId], reelConfig._spinningPositions[reelId], reelId));
				}
			}
		}
	}

	public void Start()
	{
		DataPersister.instance.AddOnDataLoadedCallback(PersistedDataLoaded);
	}

	public int _numSymbols
	{
		get
		{
			// The star symbol is always registered by LoadSymbols in addition to _symbols. The
			// tournament symbol is not counted here.
			return _symbols.Length + 1; // added one for star
		}
	}

	private void GotBigWin(int cnt)
	{
		GotForcedWinObjective(ForcedWinType.BigWin, cnt);
	}

	private void GotRegularWin(int cnt)
	{
		GotForcedWinObjective(ForcedWinType.Win, cnt);
	}

	private void GotScatterMatch(int cnt)
	{
		GotForcedWinObjective(ForcedWinType.Scatter, cnt);
	}

	private void GotBonusGame(int cnt)
	{
		GotForcedWinObjective(ForcedWinType.Bonus, cnt);
	}

	/// Got a potential objective count to increment.
	/// Example, the Game has J minigames played.
	/// We check if the next ForcedWin of this type is that J.
	/// If so, we see if it's done activating.
	/// if so, we see if it's the last forced type of this.
	/// If so, we remove the type, and unsubscribe fromt he event.
	private void GotForcedWinObjective(ForcedWinType forcedWinType, int cnt)
	{
		FC.Debug.Log(string.Format ("GotForcedWinObjective: {0} x {1}", forcedWinType, cnt));
		if (_forcedWins.ContainsKey(forcedWinType))
		{
			// Only the head of each list is checked, so entries are consumed in tuning order.
			// Lists in _forcedWins are kept non-empty: an emptied list has its key removed here
			// and in AddForcedWins, which lets First.Value be read without a count check.
			if (!_forcedWins[forcedWinType].First.Value.IsActiveForObjectiveCount(cnt))
			{
				_forcedWins[forcedWinType].RemoveFirst();

				int count = _forcedWins[forcedWinType].Count;
				if (count == 0)
				{
					FC.Debug.Log("GotForcedWinObjective: done with this forced win");
					// remove the forced wins from list.
					_forcedWins.Remove(forcedWinType);

					// unsubscribe from the question, so we don't waste execute cycles
					switch (forcedWinType)
					{
						case ForcedWinType.BigWin:
							_slotMachineModel._onSlotMachineWinBig -= GotBigWin;
							break;
						case ForcedWinType.Win:
							_slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
							break;
						case ForcedWinType.Bonus:
							_slotMachineModel._onBonusGamePlayed -= GotBonusGame;
							break;
						case ForcedWinType.Scatter:
							_slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
							break;
					}
				}
				else
				{
					FC.Debug.Log(string.Format("GotForcedWinObjective: still need more forced wins: {0}", count));
				}
			}
			else
			{
				// The objective still matches, so only the spin counter of the head entry is
				// reset. The entry stays queued.
				FC.Debug.LogFormat("GotForcedWinObjective: got {0} / {1} wins, so resetting spins since win to 0", _forcedWins[forcedWinType].First.Value._objectiveCount,cnt);
				// if the actual win msatchees, count up the num spins
				// and reset all num spins since last..
				_forcedWins[forcedWinType].First.Value._spinsSinceWin = 0;
			}
		}
		else
		{
			FC.Debug.LogError(string.Format("GotForcedWinObjective: not looking for this forced win type: {0}", forcedWinType));
		}
	}

	private void GotSpin(int cnt)
	{
		// see if this is too high for any existing objectives
		bool foundAnyObjectives = false;
		_spinsSinceStart++;

		// Only the first pending entry of each type counts a spin. The loop breaks right after
		// ForceWin because ForceWin can call GotForcedWinObjective, which may remove a key.
		// Continuing the foreach after that would throw an InvalidOperationException. At most one
		// forced win is triggered per spin.
		foreach (KeyValuePair<ForcedWinType, LinkedList<ForcedWin>> hit in _forcedWins)
		{
			foundAnyObjectives = true;
			ForcedWinType type = hit.Key;
			ForcedWin win = hit.Value.First.Value;
			if (win.AddSpin())
			{
				ForceWin(type, false, true);
				break;
			}
		}

		// if we are done with the last one, unregister from the spins since the win collection manager doesn't need these events anymore
		if (!foundAnyObjectives)
		{
			_slotMachineModel._onSlotMachineSpin -= GotSpin;
		}
	}
	
	/// <summary>
	/// Persisted data must arrive before tuning, because SetupForcedWins prunes objectives against
	/// the counters in _data.
	/// </summary>
	private void PersistedDataLoaded(PersistedData data) {
		_data = data;

		// now wait for tuning data, which will call the below function.
		TuningDataManager.instance.AddOnGotTuningDataCallback(SetupForcedWins);
	}

	private void SetupForcedWins(TuningData tuning)
	{
		// clear out all the existing forced win stuff, so we can reload the objectives.
		_slotMachineModel._onSlotMachineSpin -= GotSpin;
		_slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
		_slotMachineModel._onBonusGamePlayed -= GotBonusGame;
		_slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
		_slotMachineModel._onSlotMachineWinBig -= GotBigWin;
		
		_forcedWins.Clear();
		int cnt = 0;
		// parse the list of wins from the top of the tuning data, using the following format:
		// "forceResults": "8, 3, 0 16, 5, 1, 30, 12, 2, 60, 30, 3"
		// 8, 3, 0 means every 8th spin will result in 3 plays of the bonus game
		// 16, 5, 1 means for the 16th spin, we'll award a scatter on a spin
		// 30, 12, 2 means every 30th spin will result in 12 wins
		// 60, 30, 3 means every 60th spin will result in 30 big wins

		// to parse complex things like this, just use a regex it's easier
		var m = Regex.Matches(tuning.forceResults, @"(\d+)[,\s]*(\d+)[,\s]*(\d+)");
		string[] tmpStrs = new string[3];
		foreach (Match r in m)
		{
			ForcedWin hit = new ForcedWin(int.Parse(r.Groups[1].Value), int.Parse(r.Groups[2].Value), int.Parse(r.Groups[3].Value), 0);

			if (!_forcedWins.ContainsKey(hit._type))
			{
				_forcedWins.Add(hit._type, new LinkedList<ForcedWin>());
			}

			// AddLast keeps tuning order. AddForcedWins only drops leading entries, so each type's
			// entries need ascending objective counts.
			_forcedWins[hit._type].AddLast(hit);

			cnt++;
		}

		FC.Debug.Log(string.Format("SymbolCollectionManager: got tuning data and processed {0} forced wins.", cnt));

		// A type's objective hook is subscribed only if entries remain after pruning against the
		// saved count.
		if (AddForcedWins(_data.bonusGamesPlayed, ForcedWinType.Bonus))
		{
			_slotMachineModel._onBonusGamePlayed += GotBonusGame;
		}
		if (AddForcedWins(_data.scatterMatches, ForcedWinType.Scatter))
		{
			_slotMachineModel._onSlotMachineWinScatter += GotScatterMatch;
		}
		if (AddForcedWins(_data.bigWins, ForcedWinType.BigWin))
		{
			_slotMachineModel._onSlotMachineWinBig += GotBigWin;
		}
		if (AddForcedWins(_data.wins, ForcedWinType.Win))
		{
			_slotMachineModel._onSlotMachineWinRegular += GotRegularWin;
		}

		// The spin hook is needed only when at least one type stayed active.
		if (_usingForcedWins)
		{
			_slotMachineModel._onSlotMachineSpin += GotSpin;
		}
	}

	/// <summary>
	/// This checks the current position in the forced wins, and sees if the first hit is in the past. If so it cleans it up.
	/// </summary>
	/// <param name="forcedWinType">The Forced Win type to check.</param>
	/// <param name="currentObjectiveCount">The number of objectives the player has.</param>
	private bool AddForcedWins(int currentObjectiveCount, ForcedWinType forcedWinType)
	{
		LinkedList<ForcedWin> forcedObjectiveWins;
		if (_forcedWins.TryGetValue(forcedWinType, out forcedObjectiveWins))
		{
			// With bonusGamesPlayed = 5 and objective counts 3, 5, 8, the entries for 3 and 5 are
			// dropped and 8 becomes the active head.
			while (forcedObjectiveWins.Count > 0 && forcedObjectiveWins.First.Value._objectiveCount <= currentObjectiveCount)
				forcedObjectiveWins.RemoveFirst();

			// after removing old stuff, if we still have records, activate this check.
			if (forcedObjectiveWins.Count > 0)
			{
				_usingForcedWins = true;
				FC.Debug.Log(string.Format("forced win active: {0}, num spins: {1}", forcedWinType, forcedObjectiveWins.First.Value._maxSpins));
				return true;
			}
			else
			{
				// if we have no forced wins, then remove this type;
				_forcedWins.Remove(forcedWinType);
			}
		}

		return false;
	}

	public void SetForceSymbols()
	{
	}

	public void ForceOdds(bool increaseOdds, int numSpins, string desc)
	{
		// only do force odds on base game.  we are handling this elsewhere
		if(_forcedWin)
			return;

		FC.Debug.Log("SymbolCollectionManager: Changing odds of spin. IncreaseOdds: " + increaseOdds + ", numSpins: " + numSpins);

		TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.dynamic_tuning)
			{
				sub1 = TrackingEventSub1.force_odds,
				sub3 = increaseOdds.ToString(),
				val = numSpins,
				cnt = 1.0
			};
		TrackingEngine.UploadEvent(trackingEvent, true);


		_forcedWin = true;

		SymbolCollectionManagerModel symbolModel = _slotMachineModel._symbolCollectionManagerModel;

		List<int> bestIndicies = new List<int>();
		// Check how many feature wins
		double winAmount = -1;

		for(int j = 0; j < numSpins; j++)
		{
			// Get final board
			_slotMachineModel.GenerateFinalBoard();

			// Get results from the board
			List<PaylineResult> results = _slotMachineModel.GetSpinResults(symbolModel._finalBoard);
			SpinResultSummary spinResultSummary = _slotMachineModel.GetSpinResultSummary(results);

			double currentBet = _slotMachineModel.GetBetAmount(false);

			// if the theme has an expected win per free spin, then make sure we add that to factor in free spins in this amount
			if (_slotMachineModel._themeConfig._expectedWinPerFreeSpin > 0.0f)
			{
				// The expected value of features is added to the payout. With bet 100 and 2 free
				// spins at the default 1x, this adds 200. One minigame play at the default 10x
				// adds 1000.
				spinResultSummary._totalPayout += currentBet * spinResultSummary._freeSpins * _slotMachineModel._themeConfig._expectedWinPerFreeSpin;
			}
			else
			{
				spinResultSummary._totalPayout += currentBet * spinResultSummary._freeSpins * 1.0; // add expected win of 1x bet per free spin.
			}


			if (_slotMachineModel._themeConfig._expectedWinFromBonus > 0.0f)
			{
				spinResultSummary._totalPayout += currentBet * spinResultSummary._minigamePlays * _slotMachineModel._themeConfig._expectedWinFromBonus;
			}
			else
			{
				spinResultSummary._totalPayout += currentBet * spinResultSummary._minigamePlays * 10.0; // add an expected win of 10x bet per pick
			}

			// Check if the total payout is better than the best so far
			if ((increaseOdds && spinResultSummary._totalPayout > winAmount) || (increaseOdds == false && (winAmount == -1 || spinResultSummary._totalPayout < winAmount)))
			{
				winAmount = spinResultSummary._totalPayout;

				// reelIndicies is the live _lastFinalBoardPositions list, not a copy, so its
				// values are copied out before the next board is generated.
				List<int> reelIndicies = _lastFinalBoardPositions;
				bestIndicies = new List<int>();
				for(int i = 0; i < reelIndicies.Count; i++)
				{
					bestIndicies.Add(reelIndicies[i]);
				}
			}
            //Reduce Odds if they come up with nothing
            if ((increaseOdds == false && winAmount == 0))
            {
                break;
            }
		}

		// The stored positions are replayed on the next spin through NewSpin and
		// GenerateFinalBoardSymbols.
		_replayTrigger = true;

		_forcedResult = desc;

		// numSpins must be at least 1; otherwise bestIndicies is empty here.
		for(int i = 0; i < _slotMachineModel._numReels; i++)
		{
			_lastFinalBoardPositions[i] = bestIndicies[i];
		}
	}

	public void ForceWin(ForcedWinType forcedWinType, bool denyThisWinType = false, bool forceOverride = false)
	{
		ForceWin(new ForcedWinOverride() { _fromWin = forcedWinType, _toWin = forcedWinType }, denyThisWinType, forceOverride, false);
	}

	public void ForceWin(ForcedWinOverride forcedWin, bool denyThisWinType = false, bool forceOverride = false, bool isDebug = false)
	{
		//if we're force the next spin we don't care about this
		if(_forcedWin && !forceOverride)
			return;

		//no scatter/bonus in editreel mode
		if (_slotMachine._editReelMode)
			return;

		if(!denyThisWinType && forcedWin._toWin != ForcedWinType.None)
		{
			// see if we can get a better win hook for this theme, to make sure we always hit our win objectives
			forcedWin = _slotMachineModel.GetForcedWinForTheme (forcedWin);
		}

        if (!isDebug && _brain._slotMachineModel._isFreeSpinning)
        {
            return;
        }

		if(forcedWin._toWin == ForcedWinType.None)
		{
			FC.Debug.Log("FORCE WIN: failed! " + forcedWin);
			return;
		}
		
		FC.Debug.Log("FORCE WIN: " + forcedWin + ", deny=" + denyThisWinType + ", debug=" + isDebug);

		bool wonWinType = denyThisWinType;
		int cnt = 0;
		// wonWinType starts equal to denyThisWinType, so the loop runs at least once. It repeats
		// until the outcome flips or 20000 boards have been tried.
		while (wonWinType == denyThisWinType)
		{
			cnt++;
			// Get final board
			_slotMachineModel.GenerateFinalBoard();
	
			// Get results from the board
			List<PaylineResult> results = _slotMachineModel.GetSpinResults(_finalBoard);
			SpinResultSummary spinResultSummary = _slotMachineModel.GetSpinResultSummary(results);
            double winAmount = TournamentDataManager.instance.CheckPointsToCoinsGuam(spinResultSummary._totalPayout);
	
			if (denyThisWinType) 
			{
				// if we want to deny a type of win, lets instead check that we didnt get that type of win
				// if we did, we can just try this spin again until we dont.
				switch (forcedWin._toWin)
				{
					case ForcedWinType.Bonus:
						if (spinResultSummary._minigamePlays <= 0)
						{
							wonWinType = false;
						}
						break;
					case ForcedWinType.Scatter:
						if (spinResultSummary._freeSpins <= 0)
						{
							wonWinType = false;
						}
						break;
					case ForcedWinType.BigWin:
						if (winAmount < _slotMachineModel.bigWinAmount)
						{
							wonWinType = false;
						}
						break;
					case ForcedWinType.Win:
						if (spinResultSummary._minigamePlays <= 0 && spinResultSummary._freeSpins <= 0  && winAmount <= 0)
						{
							wonWinType = false;
						}
						break;
					default:
						// not supported
						FC.Debug.LogError("Not supported");
						break;
				}
			}
			else
			{
				// if we want to force a win, check that we actually did get that type of win.
				// if we didn't this spin, just try this spin again until we do.
				switch (forcedWin._toWin)
				{
					case ForcedWinType.Bonus:
						if (spinResultSummary._minigamePlays > 0)
						{
							wonWinType = true;
						}

						// This is set on every attempt that reaches this case, whether or not the
						// board produced minigame plays.
						if(forcedWin._argInt != 0) 
						{
							ProgressivePickGameModel._fullGameTrigger = true;
						}
						break;
					case ForcedWinType.Scatter:
						if (spinResultSummary._freeSpins > 0)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.BigWin:
						// A big win counts only without minigame plays or free spins and with a
						// payout of at least bigWinAmount.
						if (spinResultSummary._minigamePlays <= 0 && spinResultSummary._freeSpins <= 0 && winAmount >= _slotMachineModel.bigWinAmount)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.Win:
						// A regular win must be above zero and below bigWinAmount, with no
						// features.
						if (spinResultSummary._minigamePlays <= 0 && spinResultSummary._freeSpins <= 0  && winAmount > 0 && winAmount < _slotMachineModel.bigWinAmount)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.BigWinOver10:
						// The range is [10x, 25x) of the last bet. With a bet of 100, payouts from
						// 1000 up to 2499.99 qualify.
						if (winAmount >= _slotMachineModel._lastBetAmount * 10.0 && winAmount < _slotMachineModel._lastBetAmount * 25.0)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.BigWinOver25:
						if (winAmount >= _slotMachineModel._lastBetAmount * 25.0 && winAmount < _slotMachineModel._lastBetAmount * 50.0)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.BigWinOver50:
						if (winAmount >= _slotMachineModel._lastBetAmount * 50.0)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.WinWithSymbol:
						if(forcedWin._argSymbolValue != SymbolValue.None) //We need to call the specified symbol
						{
							for(int i = 0; i < results.Count; ++i) //For each payline/result to see if we match what we want to force
							{
								if(results[i]._symbol == forcedWin._argSymbolValue)
								{
									wonWinType = true;
								}
							}
						}
						else
						{
							FC.Debug.LogError("Bad argument value.");
							wonWinType = true;
						}
						break;
					case ForcedWinType.WinOverX:
						// The range is [X, 10x) of the last bet, with X at least 1. With argInt 3
						// and bet 100, payouts from 300 up to 999.99 qualify. An argInt of 10 or
						// more can never match, so the loop runs to the cap.
						int winOverX = Mathf.Max(forcedWin._argInt, 1);
						double winRequirement = (double)_slotMachineModel._lastBetAmount * winOverX;
						if (winAmount >= winRequirement && winAmount < _slotMachineModel._lastBetAmount * 10.0)
						{
							wonWinType = true;

						}
						break;

					case ForcedWinType.AllSymbolsOnReelAre:
						// argInt for the reel (0,1,2,3,4) starts at 0, -1 for any reel
						int forceWinReel = Mathf.Max(forcedWin._argInt, -1);
						// argSymbolValue for the symbol value to check
						SymbolValue symbolVal = forcedWin._argSymbolValue;
						if (forceWinReel != -1)
						{
							// if we are forcing a specific reel, lets check that.
							if (_slotMachineModel._symbolCollectionManagerModel.FinalBoardReelIsCoveredWithSymbol(forceWinReel, symbolVal))
							{
								wonWinType = true;
							}
						}
						else
						{
							// else just check all reels to see if they hit that value.
							for (int j = 0; j < _slotMachineModel._numReels; j++) {							
								if (_slotMachineModel._symbolCollectionManagerModel.FinalBoardReelIsCoveredWithSymbol (j, symbolVal)) {
									wonWinType = true;
								}
							}	
						}
						break;

					case ForcedWinType.ScattersCount:
						// hardcode this for Indochina.  if we need to clean this up, then do this with multiple data.
						// i.e. xp jackpot, old scatters count, etc.
						if (_boardSymbols.ContainsKey(SymbolValue.Hi_Scatter) && (_boardSymbols[SymbolValue.Hi_Scatter]) == forcedWin._argInt)
						{
							wonWinType = true;
						}
						break;
					case ForcedWinType.ScatterWinWithSymbol:

						if(forcedWin._argSymbolValue != SymbolValue.None) //We need to call the specified symbol
						{
							for(int i = 0; i < results.Count; ++i) //For each payline/result to see if we match what we want to force
							{
								if(results[i]._symbol == forcedWin._argSymbolValue && results[i]._match == PaylineResultMatchType.Scatter)
								{
									wonWinType = true;
								}
							}
						}
						else
						{
							FC.Debug.LogError("Bad argument value.");
							wonWinType = true;
						}
						break;
					case ForcedWinType.NoWin:
						// check that the win amount is zero, and not just not a win type we know of.
						if (winAmount <= 0)
						{
							wonWinType = true;
						}
						break;
					default:
						// not supported
						FC.Debug.LogError("Not supported");
						// Jumping cnt to the cap ends the loop after this single board for
						// unsupported types.
						cnt = 20000;
						break;
				}
			}

			if (cnt >= 20000)
			{
				FC.Debug.LogError("tried to force win but failed: " + forcedWin._toWin + ", " + denyThisWinType);
				break;
			}
		}

		// Success sets the replay trigger, so the next NewSpin makes GenerateFinalBoardSymbols
		// reuse the stored positions of this board.
		if (wonWinType != denyThisWinType)
		{
			_replayTrigger = true;

			_forcedResult = "Forced: " + forcedWin._toWin;

			// a win turned for the theme stands for the objective it was turned from
			if (forcedWin._fromWin != forcedWin._toWin && _forcedWins.ContainsKey(forcedWin._fromWin))
			{
				GotForcedWinObjective(forcedWin._fromWin, _forcedWins[forcedWin._fromWin].First.Value._objectiveCount);
			}
		}

		// In deny mode a success leaves wonWinType false, so a denial never blocks a later forced
		// win on the same spin.
		_forcedWin = wonWinType;

		FC.Debug.Log("!!!!!!!!!!!!!!!! force win(" + forcedWin._toWin + ") deny(" + denyThisWinType + ") cnt(" + cnt + ") gotWin(" + wonWinType + ")");

	}

	public void LoadSymbols(Symbol[] symbols)
	{
		int numReels = _slotMachineModel._numReels;
		_shuffleBags = new List<URandom.ShuffleBagCollection<SymbolValue>>(numReels);
		_shuffleBagsSpinning = new List<URandom.ShuffleBagCollection<SymbolValue>>(numReels);
		_reelSymbols = new List<List<SymbolValue>>(numReels);

		// Every reel's row count is taken from reel 0, so reels are expected to share the same
		// visible height.
		_finalBoard = new SymbolSpriteData[numReels, _slotMachineModel._reels[0]._numSymbolsVisible];
		_extraTopSymbols = new SymbolSpriteData[numReels, SlotReelModel.EXTRA_SYMBOLS_TOP];
		_extraBottomSymbols = new SymbolSpriteData[numReels, 1];

		for (int i = 0; i < numReels; i++)
		{
			for (int j = 0; j < _slotMachineModel._reels[i]._numSymbolsVisible; j++)
			{
				_finalBoard[i, j] = new SymbolSpriteData(SymbolValue.None);
			}
		}

		_lastFinalBoardPositions = new List<int>(numReels);

		for(int i = 0; i < numReels; i++)
		{
			_lastFinalBoardPositions.Add(0);
		}

		_symbols = symbols;
		_spriteIds.Clear();
		_symbolDict.Clear();
		_boardSymbols.Clear();

		_reelOverrideSymbol = new SymbolValue[numReels];
		for (int i = 0; i < _symbols.Length; i++)
		{
			Symbol symbol = _symbols[i];

			SymbolSpriteData symbolSpriteData = new SymbolSpriteData(symbol);

			if (symbol._tallSymbolSprites != null && symbol._tallSymbolSprites.Length > 0)
			{
				symbolSpriteData._tallSymbolCollections = new tk2dSpriteCollectionData[symbol._tallSymbolSprites.Length];
				symbolSpriteData._tallSymbolSpriteIds = new int[symbol._tallSymbolSprites.Length];
				for (int j = 0; j < symbol._tallSymbolSprites.Length; j++)
				{
					symbolSpriteData._tallSymbolCollections[j] = symbol._tallSymbolSprites[j].Collection;
					symbolSpriteData._tallSymbolSpriteIds[j] = symbol._tallSymbolSprites[j].spriteId;			
				}
			}

			// We're using prefabs instead of the symbol sprite
			if(symbol._useCustomAnimationForSprite)
			{
				symbolSpriteData._symbolAnimationPrefab = symbol._symbolAnimation;
				symbolSpriteData._symbolStaticPrefab = symbol._symbolStatic;
				symbolSpriteData._useCustomAnimationForSprite = true;
				if(symbol._symbolAnimation == null && symbol._symbolStatic == null)
				{
					FC.Debug.LogError("No symbol animation attached to symbol:  " + symbol._value);
				}
			}

			// This symbol has two different static symbols it can be, depending on how the previous symbol ended.
			if(symbol._dynamicHeightStaticSymbols != null && symbol._dynamicHeightStaticSymbols.Length > 0)
			{
				symbolSpriteData._dynamicHeightTallSymbols = new SymbolAnimation[symbol._dynamicHeightStaticSymbols.Length];
				for (int j = 0; j < symbol._dynamicHeightStaticSymbols.Length; j++)
				{
					symbolSpriteData._dynamicHeightTallSymbols[j] = symbol._dynamicHeightStaticSymbols[j];
				}
				
			}
			
			symbolSpriteData._stackableShortSymbol = symbol._stackableShortSymbol;
			
			if(symbol._expandingSymbolAnimation != null)
			{
				symbolSpriteData._expandingSymbolAnimation = symbol._expandingSymbolAnimation;
			}

			symbolSpriteData._zOffset = symbol._zOffset;
			symbolSpriteData._offscreenCameraDepthOffset = symbol._offscreenCameraDepthOffset;
			symbolSpriteData._overlaySymbol = SymbolValue.None;

			_spriteIds[symbol._value] = symbolSpriteData;
			_symbolDict[symbol._value] = symbol;
			// Add throws on a duplicate key. A star or tournament value equal to one of the
			// symbols fails here, while the indexer writes above would silently overwrite.
			_boardSymbols.Add(symbol._value, 0);
		}
		// star
		{
			SymbolSpriteData symbolSpriteData = new SymbolSpriteData(_symbolCollectionManager._starSymbol);

			_spriteIds[_symbolCollectionManager._starSymbol._value] = symbolSpriteData;
			_symbolDict[_symbolCollectionManager._starSymbol._value] = _symbolCollectionManager._starSymbol;
			_boardSymbols.Add(_symbolCollectionManager._starSymbol._value, 0);
		}

		// tournament.
		{
			if (_symbolCollectionManager._tourneySymbol != null)
			{
				SymbolSpriteData symbolSpriteData = new SymbolSpriteData(_symbolCollectionManager._tourneySymbol);

				_spriteIds[_symbolCollectionManager._tourneySymbol._value] = symbolSpriteData;
				_symbolDict[_symbolCollectionManager._tourneySymbol._value] = _symbolCollectionManager._tourneySymbol;
				_boardSymbols.Add(_symbolCollectionManager._tourneySymbol._value, 0);
			}
		}

		_reelSymbols.Clear();
		for (int j = 0; j < numReels; j++)
		{
			_reelSymbols.Add(new List<SymbolValue>());

			_reelOverrideSymbol[j] = SymbolValue.None;

		}
		// Bags are refilled per reel by LoadNewSymbolCollectionFromReelsData. The list index
		// equals reelId only if reels are loaded in order.
		_shuffleBags.Clear();
		_shuffleBagsSpinning.Clear();
	}

	// Here we reset the symbol index for reeling from the beginnning on all reels
	public void NewSpin()
	{
		// Clear the previous spin from memory, we dont want them still assigned
		_shuffleBags.Clear();
		_shuffleBagsSpinning.Clear();

		for (int i = 0; i < _reelSymbols.Count; i++) {
			_reelSymbols[i].Clear();
			_reelOverrideSymbol [i] = SymbolValue.None;
		}
		// This is the tracking of symbols for wins
		foreach (SymbolValue sv in _symbolDict.Keys){
			_boardSymbols[sv] = 0;
		}
		_replaying = false;

		// The replay trigger is consumed here, so a forced board is replayed for exactly one spin.
		if (_replayTrigger) {
			_replaying = true;
			_replayTrigger = false;
		}


	}
	
	public string GetNameForSymbolId(SymbolValue symbolId)
	{
		return _symbolDict[symbolId]._name;
	}

	public string GetNameForSymbolIdSafe(SymbolValue symbolId, string defaultValue)
	{
		if (_symbolDict.ContainsKey(symbolId))
		{
			return _symbolDict[symbolId]._name;
		}

		return defaultValue;
	}

	public Symbol GetSymbolForSymbolId(SymbolValue symbolId)
	{
		return _symbolDict[symbolId];
	}

	public SymbolSpriteData PutSpriteInfoIntoSymbolData(SymbolSpriteData data)
	{
		SymbolSpriteData newData = GetSpriteIdForSymbolId(data._symbolValue);
		// A new object is built because GetSpriteIdForSymbolId hands back the shared per-symbol
		// entry from _spriteIds. Per-cell fields such as tall position or strip position must not
		// be written into that shared entry.
		SymbolSpriteData symbolSpriteData = new SymbolSpriteData(data._symbolValue);
		symbolSpriteData._spriteId = newData._spriteId;
		symbolSpriteData._collection = newData._collection;
		symbolSpriteData._sprite = newData._sprite;
		symbolSpriteData._tallSymbolSpriteIds = newData._tallSymbolSpriteIds;
		symbolSpriteData._tallSymbolCollections = newData._tallSymbolCollections;
		symbolSpriteData._tallSymbolPosition = data._tallSymbolPosition;
		symbolSpriteData._tallSymbolHeight = data._tallSymbolHeight;
		symbolSpriteData._stackableShortSymbol = newData._stackableShortSymbol;
		symbolSpriteData._reelStripPosition = data._reelStripPosition;
		symbolSpriteData._symbolAnimationPrefab = newData._symbolAnimationPrefab;
		symbolSpriteData._symbolStaticPrefab = newData._symbolStaticPrefab;
		symbolSpriteData._useCustomAnimationForSprite = newData._useCustomAnimationForSprite;
		symbolSpriteData._zOffset = newData._zOffset;
		symbolSpriteData._offscreenCameraDepthOffset = newData._offscreenCameraDepthOffset;

		if (newData._dynamicHeightTallSymbols != null && newData._dynamicHeightTallSymbols.Length > 0)
		{
			symbolSpriteData._dynamicHeightTallSymbols = new SymbolAnimation[newData._dynamicHeightTallSymbols.Length];
			for (int j = 0; j < newData._dynamicHeightTallSymbols.Length; j++)
			{
				symbolSpriteData._dynamicHeightTallSymbols[j] = newData._dynamicHeightTallSymbols[j];
			}
		}

		return symbolSpriteData;
	}

	public SymbolSpriteData GetSpriteIdForSymbolId(SymbolValue symbolId)
	{
		if(symbolId == SymbolValue.None)
		{
			// None yields null unless it was registered. Any other unregistered value throws
			// KeyNotFoundException.
			if(_spriteIds.ContainsKey(SymbolValue.None))
				return _spriteIds[symbolId];
			else
				return null;
		}

		return _spriteIds[symbolId];
	}

	public void SetupSymbolCollectionForLanding(int reelId, SymbolValue symbolIdToLandOn, int symbolsToPass)
	{
	}


	public SymbolValue GetCurrentSymbolId(int reelId)
	{
		return SymbolValue.Hi_Bonus;
	}

	public SymbolValue GetNextSymbolId(int reelId)
	{
		return SymbolValue.Hi_Bonus;
	}

	public SymbolSpriteData GetNextSymbolSpriteId(int reelId)
	{
		if (_reelOverrideSymbol [reelId] != SymbolValue.None) {
			return GetSpriteIdForSymbolId (_reelOverrideSymbol [reelId]);
		}
		return GetSpriteIdForSymbolId (_shuffleBags [reelId].Next ());
	}
	
	
	public SymbolSpriteData GetNextSpinningSymbolSpriteId(int reelId)
	{
		return GetSpriteIdForSymbolId (_shuffleBagsSpinning [reelId].Next ());
	}
	
	public void AddSymbolOverride (int reelId, SymbolValue sv){
		_reelOverrideSymbol [reelId] = sv;
	}

	public SymbolValue GetRandomSymbolIdOfType(int reelId, SymbolType symbolTypeOverride)
	{
		SymbolValue randomSymbol = SymbolValue.None;

		bool complete = false;
		// Redraws until the symbol falls in the requested band. The bag must hold at least one
		// such symbol, and the type must be Low, Mid or Hi, or this never returns.
		while(!complete)
		{
			randomSymbol = _shuffleBags[reelId].Next();
			
			switch (symbolTypeOverride) {
			case SymbolType.Low:
				if((int)randomSymbol <= LAST_LOW_SYMBOL)
				{
					complete = true;
				}
				break;
			case SymbolType.Mid:
				if((int)randomSymbol > LAST_LOW_SYMBOL && (int)randomSymbol <= LAST_MID_SYMBOL)
				{
					complete = true;
				}
				break;
			case SymbolType.Hi:
				if((int)randomSymbol > LAST_MID_SYMBOL)
				{
					complete = true;
				}
				break;
			}
		}
		return randomSymbol;
	}

	public void ReplaceExistingSymbolValueInFinalBoard(int reelId, int row, SymbolSpriteData data)
	{
		// decrement the old one...
		SymbolValue previousValue = _finalBoard[reelId, row]._symbolValue;
		if (previousValue != SymbolValue.None)
		{
			_boardSymbols[previousValue]--;
			// The count is clamped at zero so a board out of sync cannot go negative.
			if (_boardSymbols[previousValue] < 0)
			{
				_boardSymbols[previousValue] = 0;
				FC.Debug.LogError("SymbolCollectionManager error!  Board symbol has been reduced below zero: " + previousValue);
			}
		}

		// replace the value
		_finalBoard[reelId, row] = data;

		// update the reel symbols list
		_reelSymbols[reelId][row] = data._symbolValue;

		// update the board symbols list
		if (data._symbolValue != SymbolValue.None)
		{
			_boardSymbols[data._symbolValue]++;
		}
	}
	
	public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, SymbolValue symbolValueOverride)
	{
		// Rows are filled in order from 0 by the current list length. A call after all visible
		// rows are filled indexes past the board.
		_finalBoard[reelId, _reelSymbols[reelId].Count]._symbolValue = symbolValueOverride;

		_reelSymbols[reelId].Add(symbolValueOverride);

		_boardSymbols[symbolValueOverride]++;

		return symbolValueOverride;
	}

	public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, bool notFinal = false)
	{
		
		SymbolValue randomSymbol = SymbolValue.None;

		bool complete = false;
		while(!complete)
		{
			randomSymbol = _shuffleBags[reelId].Next();

			// Bonus and scatter are limited to three on the board and one per reel, and are
			// redrawn otherwise. A bag holding only these can loop forever once the limits are
			// reached.
			if (randomSymbol == SymbolValue.Hi_Bonus || randomSymbol == SymbolValue.Hi_Scatter)
			{
				if (_boardSymbols[randomSymbol] >= 3)
					continue;

				bool skip = false;
				foreach(SymbolValue sv in _reelSymbols[reelId])
				{
					if (sv == randomSymbol)
					{
						skip = true;
						break;
					}
				}

				if (skip)
					continue;
			}
			break;
		}

		// notFinal returns the draw without recording it on the board or in the counts.
		if (notFinal)
			return randomSymbol;

		return GetRandomSymbolIdForFinalBoard(reelId, randomSymbol);
	}
	
	public void LoadNewSymbolCollectionFromReelsData(UnityRandom rnd, Dictionary<SymbolValue, int[]> data, int reelId, bool finalSymbols = true)
	{
		URandom.ShuffleBagCollection<SymbolValue> bag = new URandom.ShuffleBagCollection<SymbolValue>(rnd._rand);

		foreach (KeyValuePair<SymbolValue, int[]> kvp in data) {

			SymbolValue symbolId = kvp.Key;
			if (_symbolDict.ContainsKey(symbolId))
			{
				int symbolCount = kvp.Value[reelId];
				if (symbolCount > 0) {
					// Counts are indexed by reelId. Symbols not registered in LoadSymbols, and
					// zero or negative counts, are left out of the bag.
					bag.Add(symbolId, symbolCount);
				} 
			}
		}

		if (finalSymbols) {
			_shuffleBags.Add (bag);
		} else {
			_shuffleBagsSpinning.Add (bag);
		}
	}
	
	private int GetStartReelPosition (UnityRandom rand, int reelId, SymbolValue symbolOnStart, int symbolOnStartPosition)
	{
		List<SymbolValue> reels = _ordered._symbols [reelId];
		int reelSize = reels.Count;
		int startPos = 0;
		if (symbolOnStart == SymbolValue.None) {
			return startPos;
		}
		bool found = false;

		int id = -1;
		int numFixedPositions = _slotMachineModel._reels [reelId]._numSymbolsVisible; // show 3 symbols at a time
		for (int i = startPos, j = startPos + reelSize; i < j; i++) {
			// The scan starts above the window by the visible rows plus top extras and wraps. With
			// 4 such rows on a 20-long strip, i = 0 maps to id 16.
			id = i - (numFixedPositions + SlotReelModel.EXTRA_SYMBOLS_TOP);
			id %= reelSize;
			if( id < 0 ) {
				id += reelSize;
			}
			bool goodPosition = true;
			bool shortSymbol = true;
			if (reels [id] == symbolOnStart) {
				int tallPosition = _ordered._tallPositions [reelId] [id];
				if (tallPosition != -1) {
					// TALL SYMBOL...
					// if we have the right tall symbol, lets try and generate the reels so that we keep it tall.
					shortSymbol = false;
					// A tall symbol is accepted only at its last segment, so it appears whole.
					goodPosition = tallPosition == _slotMachineModel._themeConfig._tallSymbolHeight - 1;
				}
				if (goodPosition) {
					found = true;
					id = i;

					if (shortSymbol) {
						// now set it at a random position!
						// if we are in on reel 5 (index 4) then we need to set the position so we dont end up
						// cutting off the short symbols around the stack.
						int posSel = (int)rand.Range (0, numFixedPositions - 1);
						if (symbolOnStartPosition != -1) {
							posSel = symbolOnStartPosition;
						}

						int startTallPosition = _ordered._tallPositions [reelId] [id];
						// On the last reel a short symbol is not placed on the bottom row.
						if (startTallPosition == -1 && reelId == _slotMachineModel._reels.Length - 1 && posSel == numFixedPositions - 1) {
							// don't allow setup on medium symbols that might show the next symbol.
							posSel--;
						}
						id -= posSel;
						id %= reelSize;
						if (id < 0) {
							id += reelSize;
						}
					}

					break;
				}
			}
		}

		if (found) {
			return id;		
		} else {
			FC.Debug.LogErrorFormat ("GetStartReelPosition: can't find symbol {0} in reel id {1}", symbolOnStart, reelId);
			// Falls back to strip start when the symbol is not on this reel.
			return 0;
		}
	}

	public int GetNumWeightings (int reelId, bool freespins)
	{
		OrderedReels config = freespins ? _orderedFreeSpins : _ordered;
		return config._weightsShuffleBags [reelId].Size;
	}

	public SymbolValue GetSymbolAt (int reelId, int pos, bool freespins)
	{
		OrderedReels config = freespins ? _orderedFreeSpins : _ordered;
		return config._symbols [reelId] [pos];
	}

	public int GetReelPosition (int reelid)
	{
		OrderedReels config = GetReelsConfig ();
		return config._spinningPositions [reelid];
	}

	public void LoadSymbolCollectionFromSlotDesignerReelData (UnityRandom rnd, List<SymbolValue> data, List<int> dataWeights, List<SymbolValue> dataFS, List<int> dataFSWeights, int reelId, int tallSymbolHeight, SymbolValue symbolOnStart = SymbolValue.None, int symbolOnStartPosition = -1)
	{
		// These checks only log; execution continues with the bad input.
		if (data == null || dataFS == null) {
			FC.Debug.LogError("Bad data input.");
		}
		if (rnd == null) {
			FC.Debug.LogError("Random not initialized.");
		}
		if (_ordered == null) {
			_ordered = new OrderedReels (_slotMachineModel);
		}
		_ordered.SetSymbols (reelId, data, tallSymbolHeight, dataWeights);

		int startPosition = 0;
		if (symbolOnStart != SymbolValue.None) {
			startPosition = GetStartReelPosition (rnd, reelId, symbolOnStart, symbolOnStartPosition);
		}
		_ordered.SetPosition (reelId, startPosition);

		if (dataFS != null && dataFS.Count != 0) {
			if (_orderedFreeSpins == null) {
				_orderedFreeSpins = new OrderedReels (_slotMachineModel);
			}
			_orderedFreeSpins.SetSymbols (reelId, dataFS, tallSymbolHeight, dataFSWeights);
			int freeSpinStartPosition = (int)rnd.Range (0, dataFS.Count - 1);
			_orderedFreeSpins.SetPosition (reelId, freeSpinStartPosition);
		} else {
			_orderedFreeSpins = null;
		}
	}

	public void SaveReelPositions ()
	{
		List<int> positions = _slotMachineModel._isFreeSpinning && _orderedFreeSpins != null ? _orderedFreeSpins._spinningPositions : _ordered._spinningPositions;
		// Copies only as many positions as both lists hold.
		for (int i = 0, j = positions.Count, k = _lastFinalBoardPositions.Count; i < j && i < k; i++) {
			_lastFinalBoardPositions [i] = positions [i];
		}
	}

	public void AdvanceConfigSymbolDifference (int reelId, int diff)
	{
		OrderedReels config = GetReelsConfig ();
		config.AdvanceNumeric (reelId, diff);
	}

	public SymbolSpriteData GetNextSymbolSpriteIdSlotDesigner (int reelId, bool backwards = false)
	{
		OrderedReels reelsConfig = GetReelsConfig ();
		OrderedReels.SymbolData symbolValue = reelsConfig.Advance (reelId, _slotMachineModel, backwards);
		// this one sees if it is one of our replaced symbols
		symbolValue._value = CheckForSpecialSymbol (symbolValue._value);
		SymbolSpriteData dataToReturn = this.GetSpriteIdForSymbolId (symbolValue._value);
		if (dataToReturn != null) {			
			// dataToReturn is the shared _spriteIds entry, so these per-cell fields stay on it for
			// every later lookup of the same symbol until overwritten.
			dataToReturn._tallSymbolPosition = symbolValue._tallPosition;
			dataToReturn._tallSymbolHeight = symbolValue._tallHeight;
			dataToReturn._reelStripPosition = symbolValue._reelStripPosition;
		}
		else {
			FC.Debug.LogError("Something bad");
		}
		return dataToReturn;
	}
	public SymbolSpriteData PeekNextSymbolSpriteIdSlotDesigner (int reelId, bool backwards = false)
	{
		OrderedReels reelsConfig = GetReelsConfig ();
		OrderedReels.SymbolData symbolValue = reelsConfig.Advance (reelId, _slotMachineModel, backwards);
		SymbolSpriteData dataToReturn = this.GetSpriteIdForSymbolId (symbolValue._value);
		if (dataToReturn != null) {			
			dataToReturn._tallSymbolPosition = symbolValue._tallPosition;
			dataToReturn._tallSymbolHeight = symbolValue._tallHeight;
			dataToReturn._reelStripPosition = symbolValue._reelStripPosition;
		} else {
			FC.Debug.LogError("Something bad");
		}
		// Advancing in the opposite direction restores the strip position, so a peek leaves the
		// reel where it was. Unlike the Get variant, the value is not passed through
		// CheckForSpecialSymbol.
		reelsConfig.Advance (reelId, _slotMachineModel, !backwards); // this puts it back to its old value...
		return dataToReturn;
	}
	public void SetReelPositionAndGenerateFinalBoardSymbols (int reelId, int position)
	{
		_lastFinalBoardPositions[reelId] = position;
		SetupFinalBoard (reelId, position, GetReelsConfig (), true);
	}

	public SpinResultSummary GetSpinResultSummaryForIndexes(List<int> indexes)
	{
		SymbolSpriteData[,] board = GetBoardFromIndexes (indexes);
		List<PaylineResult> results = _slotMachineModel.GetSpinResults(board);
		return _slotMachineModel.GetSpinResultSummary(results);
	}
	public SymbolSpriteData[,] GetBoardFromIndexes (List<int> indexes)
	{
		SymbolSpriteData[,] _board = new SymbolSpriteData[indexes.Count, _slotMachineModel._reels[0]._numSymbolsVisible];
		OrderedReels reelSetup = GetReelsConfig ();
		for (int i = 0, j = indexes.Count; i < j; i++) {
			SymbolSpriteData[] ssData = SetupFinalBoard(i, indexes[i], reelSetup, false, true);
			for (int k = 0, l = ssData.Length; k < l; k++) {
				_board [i, k] = ssData [k];
			}
		}
		return _board;
	}
	private SymbolSpriteData[] SetupFinalBoard (int reelId, int randomPosition, OrderedReels config, bool replacing = false, bool returnBoard = false)
	{	
		// Calculate which tall symbol positions we need... 
		if (_slotMachineModel._themeConfig._variableHeightTallSymbols) {
			// neededSymbols runs bottom-up: entry i lands on row (visible - 1 - i). With 3 visible
			// rows, entry 0 fills row 2 and entry 2 fills row 0. The last EXTRA_SYMBOLS_TOP
			// entries are the rows above the window.
			config.UpdateTallPositions (reelId, 3, (randomPosition + SlotReelModel.EXTRA_SYMBOLS_TOP) % config.SymbolsCount (reelId), 3);
		}
		SymbolSpriteData[] ssData = null;
		SymbolSpriteData extraBottomSymbol = new SymbolSpriteData(SymbolValue.None);
		List<SymbolSpriteData> neededSymbols = config.GetSymbolsAtPosition (randomPosition, reelId, _slotMachineModel._reels[reelId]._numSymbolsVisible + SlotReelModel.EXTRA_SYMBOLS_TOP, ref extraBottomSymbol);

		for (int i = 0; i < neededSymbols.Count; i++) {
			neededSymbols [i]._symbolValue = CheckForSpecialSymbol (neededSymbols [i]._symbolValue);
			neededSymbols [i] = PutSpriteInfoIntoSymbolData (neededSymbols [i]);
		}

		extraBottomSymbol._symbolValue = CheckForSpecialSymbol (extraBottomSymbol._symbolValue);
		extraBottomSymbol = PutSpriteInfoIntoSymbolData(extraBottomSymbol);

		int symbolStart = 0;
		int symbolLength = _slotMachineModel._reels [reelId]._numSymbolsVisible;
		if (returnBoard) {
			ssData = new SymbolSpriteData[symbolLength];
		}
		for (int i = symbolStart; i < symbolLength; i++) {
			int index = symbolLength - i - 1;
			if (replacing) {
				ReplaceExistingSymbolValueInFinalBoard (reelId, index, neededSymbols[i]);
			}else if (returnBoard) {
				ssData [i] = neededSymbols [i];

			} else {
				// Last symbols are at the end of the list
				_finalBoard [reelId, index] = neededSymbols [i];
				_reelSymbols [reelId].Add (neededSymbols [i]._symbolValue);
				_boardSymbols [neededSymbols [i]._symbolValue]++;
				
			}
			
		}	
		
		// Give the top extra symbols
		if (!returnBoard) {
			// Set up extra top symbols which will be used for matches/winning sequence
			for (int i = 0; i < SlotReelModel.EXTRA_SYMBOLS_TOP; i++) {
				_extraTopSymbols[reelId, i] = neededSymbols[neededSymbols.Count - SlotReelModel.EXTRA_SYMBOLS_TOP + i];
			}
			
			_extraBottomSymbols[reelId, 0] = extraBottomSymbol;
		}
		return ssData;
	}
	public void GenerateFinalBoardSymbols (int reelId, int forcedPosition = -1)
	{		
		OrderedReels config = GetReelsConfig ();
		int randomPosition = forcedPosition == -1 ? GetRandomPosition (config, reelId) : forcedPosition;
		if (_replaying || (this._slotMachine._editReelMode && forcedPosition == -1)) {	
			// So that we keep generating the same board as we tweak it....
			if (_lastFinalBoardPositions [reelId] != -1) {
				
				randomPosition =  _lastFinalBoardPositions [reelId];
			}
		} else {
			// Always store this value
			 _lastFinalBoardPositions [reelId] = randomPosition;
		}
		SetupFinalBoard (reelId, randomPosition, config);
	}
	private SymbolValue CheckForSpecialSymbol (SymbolValue value) {
		if (value == SymbolValue.Hi_Special1 || value == SymbolValue.Hi_Special2) {
			_slotMachineModel.HandleSpecialSymbol (ref value);
			// When the theme leaves a special or None value with no registered symbol, Low7 is
			// shown instead.
			if ((value == SymbolValue.Hi_Special1 || value == SymbolValue.Hi_Special2 || value == SymbolValue.None) && !_symbolDict.ContainsKey(value)){
				return SymbolValue.Low7;
			}
		}
		return value;
	}
	
	public OrderedReels GetReelsConfig(){
		// Free-spin strips are used only while free spinning with spins left and a free-spin
		// config loaded.
		if (_slotMachineModel._isFreeSpinning && _slotMachineModel._freeSpinCnt != 0 && _orderedFreeSpins != null) {
			return _orderedFreeSpins;
		}
		return _ordered;
	}
	
	public int GetCurrentReelIndex (int reelId) {
		return GetReelsConfig () ._spinningPositions [reelId];
	}
	public int GetReelLength (int reelId) {
		return GetReelsConfig()._symbols[reelId].Count();
	}
	private int GetRandomPosition (OrderedReels config, int reelId) {
		// Weighted strips draw a stop from the weight bag; otherwise every stop is equally likely.
		if (config._useWeights) {
			return config._weightsShuffleBags [reelId].Next () ;
		} else {
			return (int)_brain._secureRnd.Range(0, config.SymbolsCount (reelId));
		}
	}
	public void SetReelPos(int reelId, int pos, bool checkBlank = true)
	{
		OrderedReels config = GetReelsConfig ();
		if (checkBlank && config.WouldPutBlankSymbolsTogether (reelId, pos)) {
			FC.Debug.LogError("BIG PROBLEM WITH CUTTING! BLANK SYMBOLS ARE TOGETHER ON REEL ID: " + reelId);
		}
		config.SetPosition(reelId, pos);
	}


	public bool SetOrderedReelPos(int reelId, int spinTime, bool blankSymbols = false, int overridePos = -1) 
	{
		OrderedReels config = GetReelsConfig ();
		int cnt = config.SymbolsCount (reelId);
		int pos = overridePos >= 0 ? overridePos : _lastFinalBoardPositions [reelId];
		pos += spinTime;
		if (cnt > 0) {
			// Wraps into [0, cnt). With cnt 30, a last position of 25 and spinTime 12, 37 becomes
			// 7.
			while (pos >= cnt) {
				pos -= cnt;
			}
			
			while (pos < 0) {
				pos += cnt;
			}

			if (blankSymbols) {
				if (config.WouldPutBlankSymbolsTogether (reelId, pos)) {
					FC.Debug.LogError("BIG PROBLEM WITH CUTTING! BLANK SYMBOLS ARE TOGETHER!");
				}
			}

			config.SetPosition(reelId, pos);
		} else {
			FC.Debug.LogError(string.Format("Not setting ordered reel pos because symbols count is messed up! reelid: {0} count: {1}", reelId, cnt));
		}

		// Always returns false.
		return false;
	}
	public int NumFinalBoardSymbols (SymbolValue symbol)
	{
		if (!_boardSymbols.ContainsKey (symbol))
			return 0;
		return _boardSymbols[symbol];
	}

	/// <summary>
	/// Because it seems weird to save the reels in _finalBoard by reel cell [X,Y] and not [Y,X],
	/// I wrote this helper to make it less confusing.
	/// </summary>
	public bool FinalBoardReelIsCoveredWithSymbol(int reelId, SymbolValue symbol)
	{
		// A reelId outside the board returns false.
		for (int i = 0; i < _finalBoard.GetLength(0); i++) {
			if (i != reelId)
				continue;

			for (int j = 0; j < _finalBoard.GetLength(1); j++) {
				SymbolValue sv = _finalBoard [i, j]._symbolValue;
				if (sv != symbol) {
					return false;
				}
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Ok, helper seems like a good idea.
	/// </summary>
	public int NumSymbolOnFinalReel(int reelId, SymbolValue symbol)
	{
		int cnt = 0;
		for (int i = 0; i < _finalBoard.GetLength(0); i++) {
			if (i != reelId)
				continue;

			for (int j = 0; j < _finalBoard.GetLength(1); j++) {
				if (symbol == _finalBoard [i, j]._symbolValue) {
					cnt++;
				}
			}
		}
		return cnt;
	}
}
