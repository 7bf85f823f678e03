/*
 * Each model registers itself and a new SlotMachineSpinResolverModel with Brain, and keeps a pool
 * of five reel models of which SetupReelsForConfig exposes three or five. InitSpin fixes the bet
 * and PayCreditsToSpin charges it or uses up a free spin. GenerateAndApplyFinalBoard fills the
 * symbol collection's final board and has the spin resolver find the payline results. It then sums
 * them into a SpinResultSummary and applies the payout, free spins, XP and tournament points.
 * Themes hook in through the events raised along the way and through custom mechanic components
 * loaded by LoadSlotMachine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using JsonFx.Json;
using UnityEngine;

// The slot machine's game state behind the SlotMachine view: bets, the final board of a spin, its results and payout,
// free spins and the theme's custom mechanics.
public class SlotMachineModel
{
	/// <summary>
	/// Reel models are allocated once; no configuration below uses more than this many.
	/// </summary>
	public const int NUM_REELS_POOL = 5;
	/// <summary>
	/// The share of the bet given as XP for each XP star; e.g. a bet of 1000 gives 200 per star.
	/// </summary>
	public const double XP_STAR_BET_RATIO = 0.2;
	/// <summary>
	/// Used until UpdateBetAmounts loads the amounts for the player's level and theme.
	/// </summary>
	public static readonly double[] DEFAULT_BET_AMOUNTS = { 100, 200, 500, 1000, 2000, 5000, 10000 };

	public delegate void SpecialSymbolHandler(ref SymbolValue value);

	public Brain _brain;
	public SlotMachine _view;
	public SlotMachineSpinResolverModel _spinResolver;
	public SlotMachineThemeConfig _themeConfig;

	public SlotReelModel[] _reelsPool;
	public SlotReelModel[] _reels;
	public int _numReels;
	public SlotReelModel.ReelConfigId _reelConfigId;

	/// <summary>
	/// _minBetAmount and _maxBetAmount read the first and last entry, so the order of this array
	/// decides them.
	/// </summary>
	public double[] _betAmounts = DEFAULT_BET_AMOUNTS;
	public int _currentBetAmountIndex;
	/// <summary>
	/// The bet of the current spin; it stays fixed during free spins, which reuse the bet of the
	/// spin that set them off.
	/// </summary>
	public double _lastBetAmount;
	public double _lastBetAmountXp;
	public double _lastBetAmountStarsXp;
	public int _amountStarsXp;

	public List<PaylineResult> _currentPaylineResults = new List<PaylineResult>();
	public SpinResultSummary _currentSpinResultSummary = new SpinResultSummary();

	public bool _isFreeSpinning;
	public int _numFreeSpins;
	public int _freeSpinCnt;
	public double _freeSpinPayout;
	public int _freeSpinReTriggers;
	public double _freeSpinTournamentPoints;
	public double _freeSpinXp;
	/// <summary>
	/// Set when a retrigger lands on the spin that used up the last free spin.
	/// </summary>
	public bool _retriggerOnFinalFreeSpin;

	public bool _gotBigWin;
	public bool _readyForLevelUp;
	/// <summary>
	/// Used by the next GenerateAndApplyFinalBoard and then cleared.
	/// </summary>
	public ForcedWinOverride _nextSpinForcedWinOverride;

	private List<CustomMechanics> _customMechanics = new List<CustomMechanics>();
	private GameObject _customMechanicsInstance;

	public event Action<int> _onSlotMachineSpin;
	public event Action<int> _onSlotMachineWinRegular;
	public event Action<int> _onSlotMachineWinBig;
	public event Action<int> _onSlotMachineWinScatter;
	public event Action<int> _onBonusGamePlayed;

	public event Action OnBeforeFinalBoardGeneration;
	public event Action OnAfterFinalBoardGeneration;
	public event SpecialSymbolHandler OnReelSpecialSymbol;
	public event Action OnSpinReels;
	public event Action<PayoutTable.Entry, SlotMachineSpinResolverModel.ProcessPaylineData> OnProcessPayout;
	public event Action<SlotMachineSpinResolverModel.RawSpinResults> OnBeforeDetermineBestResultOnPayline;
	public event Action<List<PaylineResult>> OnPreProcessSpinResults;
	public event Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;

	public SlotMachineModel(Brain brain, SlotMachine view)
	{
		_brain = brain;
		_view = view;
		// Registers with Brain before the reels and resolver exist; CreatedSlotMachineModel is
		// called last, once all of them are built.
		_brain._slotMachineModel = this;

		_reelsPool = new SlotReelModel[NUM_REELS_POOL];
		for (int i = 0; i < NUM_REELS_POOL; i++)
		{
			_reelsPool[i] = new SlotReelModel(this, i);
		}
		// Starts with the default layout of 5 reels and 3 rows.
		SetupReelsForConfig(SlotReelModel.ReelConfigId.Default);

		_spinResolver = new SlotMachineSpinResolverModel(brain);
		_brain._slotMachineSpinResolverModel = _spinResolver;
		_brain.CreatedSlotMachineModel(this);
	}

	#region Properties
	public string _id
	{
		get { return _themeConfig != null ? _themeConfig._id : string.Empty; }
	}

	public PersistedData _data
	{
		// Takes DataPersister's data when there is a DataPersister and falls back to Brain's _pd
		// otherwise.
		get { return DataPersister.instance != null ? DataPersister.instance._data : _brain._pd; }
	}

	public ExpManagerModel _xp
	{
		get { return _brain._xp; }
	}

	public SymbolCollectionManagerModel _symbolCollectionManagerModel
	{
		get { return _view != null && _view._symbolCollectionManager != null ? _view._symbolCollectionManager._model : null; }
	}

	public int _scatterWinCount
	{
		// 3 scatters when no theme config is set.
		get { return _themeConfig != null ? _themeConfig._scatterWinCount : 3; }
	}

	public double _minBetAmount
	{
		get { return _betAmounts[0]; }
	}

	public double _maxBetAmount
	{
		get { return _betAmounts[_betAmounts.Length - 1]; }
	}

	public double bigWinAmount
	{
		// Without a theme config, a win of 4 × the bet counts as big; e.g. a bet of 500 needs
		// 2000.
		get { return _lastBetAmount * (_themeConfig != null ? _themeConfig._bigWinWager : 4f); }
	}
	#endregion

	#region Reels
	/// <summary>
	/// Only Config4x5 (4 rows) and Config3x3 (3 reels) differ from 5 reels × 3 rows; Default,
	/// Config5x3 and Config3x5 all give 5 × 3.
	/// </summary>
	public void SetupReelsForConfig(SlotReelModel.ReelConfigId config)
	{
		_reelConfigId = config;
		int rows = 3;
		_numReels = 5;
		switch (config)
		{
			case SlotReelModel.ReelConfigId.Config4x5:
				rows = 4;
				break;
			case SlotReelModel.ReelConfigId.Config3x3:
				_numReels = 3;
				break;
		}

		_reels = new SlotReelModel[_numReels];
		for (int i = 0; i < _numReels; i++)
		{
			// Reels are shared pool objects, so changing the config keeps their models and only
			// resets how many rows show.
			_reels[i] = _reelsPool[i];
			_reels[i]._numSymbolsVisible = rows;
		}
	}
	#endregion

	#region Bets
	public void UpdateBetAmounts(bool forLevelUp)
	{
		// Without an XP model the level is 0.
		int level = _xp != null ? (int)_xp._expLevel : 0;
		double[] amounts = BetAmountManager.GetBetAmountsForLevelAndTheme(level, _id, forLevelUp);
		if (amounts != null && amounts.Length > 0)
		{
			if (_themeConfig != null && _themeConfig._useMinBet)
			{
				// With _useMinBet, amounts under the theme's minimum are dropped unless that would
				// leave none; e.g. {100, 500, 1000} with a minimum of 500 becomes {500, 1000}.
				double[] aboveMin = amounts.Where(a => a >= _themeConfig._minBet).ToArray();
				if (aboveMin.Length > 0)
				{
					amounts = aboveMin;
				}
			}
			_betAmounts = amounts;
		}

		// During free spins the bet stays as it was.
		if (!_isFreeSpinning)
		{
			_lastBetAmount = GetBetAmount();
		}
	}

	public double GetBetAmount(bool dropToLowestIfOutOfRange = false)
	{
		if (_betAmounts == null || _betAmounts.Length == 0)
		{
			return 0;
		}
		// An index past the end is clamped to the top bet, or reset to the lowest with
		// dropToLowestIfOutOfRange, and the corrected index is stored; e.g. index 9 with 7 amounts
		// becomes 6, or 0.
		if (_currentBetAmountIndex >= _betAmounts.Length)
		{
			_currentBetAmountIndex = dropToLowestIfOutOfRange ? 0 : _betAmounts.Length - 1;
		}
		if (_currentBetAmountIndex < 0)
		{
			_currentBetAmountIndex = 0;
		}
		return _betAmounts[_currentBetAmountIndex];
	}

	public double GetBetAmountForIndex(int index)
	{
		// Clamps instead of failing; e.g. index -1 gives the lowest bet and index 99 the highest.
		return _betAmounts[Mathf.Clamp(index, 0, _betAmounts.Length - 1)];
	}

	public bool IsMaxBetIndex()
	{
		return _currentBetAmountIndex >= _betAmounts.Length - 1;
	}

	private double GetSpinCost(double bet)
	{
		// Whatever the tournament data manager's GetBetAnteAmount returns for the bet is added on
		// top; e.g. a bet of 1000 with 100 from it costs 1100.
		return bet + (_brain._tdm != null ? _brain._tdm.GetBetAnteAmount(bet) : 0);
	}

	/// True when the player cannot pay the current bet (or, with checkMinBet, even the smallest bet).
	public bool CheckForOutOfCoins(bool checkMinBet)
	{
		// While free spins remain, or without save data, the player is never out of coins.
		if (_numFreeSpins > 0 || _data == null)
		{
			return false;
		}
		// e.g. 1050 coins with a bet of 1000 that costs 1100 in all gives true.
		double bet = checkMinBet ? _betAmounts[0] : GetBetAmount();
		return _data.numCoins < GetSpinCost(bet);
	}
	#endregion

	#region Spin
	public bool CanSpin()
	{
		return _numFreeSpins > 0 || !CheckForOutOfCoins(false);
	}

	public void InitSpin()
	{
		if (_view != null)
		{
			_view._prevNumFreeSpins = _numFreeSpins;
		}
		_gotBigWin = false;
		_readyForLevelUp = false;
		if (_numFreeSpins <= 0)
		{
			// During free spins _lastBetAmount keeps the bet of the spin that set them off.
			_lastBetAmount = GetBetAmount();
		}
		// The rounded XP per star for this bet; e.g. 2500 × 0.2 = 500.
		_lastBetAmountXp = Math.Round(_lastBetAmount * XP_STAR_BET_RATIO);
	}

	/// Pays the bet, or uses up a free spin. Returns false for a free spin.
	public bool PayCreditsToSpin()
	{
		if (_numFreeSpins > 0)
		{
			// A free spin costs nothing and gives no bet XP or tournament bet score.
			_numFreeSpins--;
			_freeSpinCnt++;
			return false;
		}

		double cost = GetSpinCost(_lastBetAmount);
		// The full cost comes off the credits and counts toward totalCoinsBet, but the XP and
		// tournament score below use the bet alone.
		_brain._credits.AddCredits(-cost, true);
		_data.totalCoinsBet += cost;

		if (_xp != null)
		{
			bool custom = _themeConfig != null && _themeConfig._useCustomExperienceFromBet;
			// XP equals the bet, or the bet times the theme's _customExperienceFromBet; e.g. 1000
			// × 0.5 = 500.
			_xp.AddExperienceRaw(_lastBetAmount * (custom ? _themeConfig._customExperienceFromBet : 1.0), true);
		}
		if (_brain._tdm != null && _brain._tdm.IsBettingInTournament())
		{
			_brain._tdm.AddBetScore(_lastBetAmount);
		}
		return true;
	}

	public void IncrementSpinCounter()
	{
		_data.numSpins++;
		if (_brain._tdm != null && _brain._tdm.IsBettingInTournament())
		{
			_brain._tdm.AddSpin();
		}
		if (_onSlotMachineSpin != null)
		{
			_onSlotMachineSpin(_data.numSpins);
		}
	}

	/// Generates the final board of the next spin into the symbol collection's _finalBoard.
	public void GenerateFinalBoard()
	{
		SymbolCollectionManagerModel scm = _symbolCollectionManagerModel;
		if (OnBeforeFinalBoardGeneration != null)
		{
			OnBeforeFinalBoardGeneration();
		}

		// Resets the collection for the new spin before any reel is filled.
		scm.NewSpin();
		for (int reelId = 0; reelId < _numReels; reelId++)
		{
			// With slot designer tuning the collection builds each reel itself; otherwise the
			// reel's strip from the spin resolver's first reel set is loaded and one random symbol
			// is drawn for each visible row.
			if (_themeConfig._useSlotDesignerTuning)
			{
				scm.GenerateFinalBoardSymbols(reelId);
			}
			else
			{
				scm.LoadNewSymbolCollectionFromReelsData(_brain._rnd, _spinResolver._reels[0], reelId, true);
				for (int row = 0; row < _reels[reelId]._numSymbolsVisible; row++)
				{
					scm.GetRandomSymbolIdForFinalBoard(reelId);
				}
			}
		}

		if (OnAfterFinalBoardGeneration != null)
		{
			OnAfterFinalBoardGeneration();
		}
	}

	/// The spin's outcome: board, results and summary, then the payout, free spins and counters are applied.
	public void GenerateAndApplyFinalBoard()
	{
		SymbolCollectionManagerModel scm = _symbolCollectionManagerModel;
		if (_nextSpinForcedWinOverride != null)
		{
			// The forced win goes to the collection before GenerateFinalBoard runs and is used for
			// this one spin only.
			scm.ForceWin(_nextSpinForcedWinOverride, false, true, true);
			_nextSpinForcedWinOverride = null;
		}

		GenerateFinalBoard();

		if (OnSpinReels != null)
		{
			OnSpinReels();
		}

		// Results and summary are stored on the model, where LogSpin reads them again.
		_currentPaylineResults = GetSpinResults(scm._finalBoard);
		_currentSpinResultSummary = GetSpinResultSummary(_currentPaylineResults);

		// The forced result is copied into the summary and the collection's forced flags are
		// cleared, so they affect only this spin.
		if (scm._forcedWin || !string.IsNullOrEmpty(scm._forcedResult))
		{
			_currentSpinResultSummary._forcedResult = scm._forcedResult;
			scm._forcedWin = false;
			scm._forcedResult = null;
		}

		ApplySpinResults(_currentSpinResultSummary);
		LogSpin(scm._finalBoard);
	}

	private void ApplySpinResults(SpinResultSummary summary)
	{
		PersistedData data = _data;

		if (summary._freeSpins > 0)
		{
			// A scatter win during free spins counts as a retrigger, and the new spins add to
			// those left.
			if (_isFreeSpinning)
			{
				_freeSpinReTriggers++;
				// _numFreeSpins is 0 here when PayCreditsToSpin has just used up the last free
				// spin.
				_retriggerOnFinalFreeSpin = _numFreeSpins == 0;
			}
			_numFreeSpins += summary._freeSpins;
			data.scatterMatches++;
			if (_onSlotMachineWinScatter != null)
			{
				_onSlotMachineWinScatter(data.scatterMatches);
			}
		}

		double payout = summary._totalPayout;
		// Only spins played while free spin mode is on add to these totals; EnableFreeSpinMode
		// sets them back to 0.
		if (_isFreeSpinning)
		{
			_freeSpinPayout += payout;
			_freeSpinXp += summary._totalXp;
			_freeSpinTournamentPoints += summary._tournamentPoints;
		}

		if (payout > 0)
		{
			_brain._credits.AddCredits(payout);
			data.wins++;
			if (_onSlotMachineWinRegular != null)
			{
				_onSlotMachineWinRegular(data.wins);
			}

			// A payout equal to bigWinAmount counts as a big win.
			if (payout >= bigWinAmount)
			{
				_gotBigWin = true;
				data.bigWins++;
				if (_brain._tdm != null && _brain._tdm.IsBettingInTournament())
				{
					_brain._tdm.AddBigWin();
				}
				if (_onSlotMachineWinBig != null)
				{
					_onSlotMachineWinBig(data.bigWins);
				}
			}
		}

		if (summary._totalXp > 0 && _xp != null)
		{
			// Star XP goes to the model without a view update, unlike the bet XP in
			// PayCreditsToSpin.
			_xp.AddExperienceRaw(summary._totalXp);
		}

		if (summary._tournamentPoints > 0 && _brain._tdm != null)
		{
			_brain._tdm.AddPointsToModel(summary._tournamentPoints);
		}
	}

	public void HandleSpecialSymbol(ref SymbolValue value)
	{
		if (OnReelSpecialSymbol != null)
		{
			OnReelSpecialSymbol(ref value);
		}
	}

	public List<PaylineResult> GetSpinResults(SymbolSpriteData[,] board)
	{
		// Themes that use 1024 ways go through the ways-to-pay resolver and others through the
		// payline one; the list is copied before it is returned.
		List<PaylineResult> results = _themeConfig._use1024Paylines ?
			_spinResolver.ProcessSpinResultWaysToPay(board) : _spinResolver.ProcessSpinResult(board);
		return new List<PaylineResult>(results);
	}

	public SpinResultSummary GetSpinResultSummary(List<PaylineResult> results)
	{
		SpinResultSummary summary = new SpinResultSummary();

		// Listeners get the same list that is summed next, so any changes they make count.
		if (OnPreProcessSpinResults != null)
		{
			OnPreProcessSpinResults(results);
		}

		double payout = 0;
		for (int i = 0; i < results.Count; i++)
		{
			PaylineResult r = results[i];
			if (r._match == PaylineResultMatchType.Scatter)
			{
				switch (r._symbol)
				{
					case SymbolValue.Hi_Scatter:
						// Scatters flagged _awardPayoutOnly still add their payout but give no
						// free spins.
						if (!r._awardPayoutOnly)
						{
							summary._freeSpinsPaylines.Add(r);
							summary._freeSpins += GetDefaultFreeSpins(r._count);
						}
						break;
					case SymbolValue.Hi_Bonus:
						summary._minigamePaylines.Add(r);
						// Any number of bonus scatter results gives one minigame play.
						summary._minigamePlays = 1;
						break;
					case SymbolValue.Xp_Star:
						summary._bonusXp = r;
						// Each counted star adds the rounded star XP; e.g. 3 stars on a bet of
						// 1000 give 600. A second Xp_Star result replaces _bonusXp, but its XP
						// still adds up.
						summary._totalXp += r._count * Math.Round(_lastBetAmount * XP_STAR_BET_RATIO);
						break;
					case SymbolValue.Jackpot_Symbol:
						summary._jackpotPaylines.Add(r);
						summary._jackpot = true;
						break;
				}
			}
			// _payOut is a multiple of the bet, and every result, scatters included, adds its own
			// before the total is scaled.
			payout += r._payOut;
		}
		// e.g. multiples of 2 and 0.5 on a bet of 1000 pay 2500, rounded to whole coins.
		summary._totalPayout = Math.Round(payout * _lastBetAmount);

		TournamentDataManager tdm = _brain._tdm;
		if (tdm != null && summary._totalPayout > 0 && tdm.IsBettingInTournament())
		{
			summary._tournamentKey = TournamentDataManager._data.key;
			// The payout times the tournament's point ratio, given only for wins while betting in
			// a tournament.
			summary._tournamentPoints = summary._totalPayout * tdm.GetTournamentPointRatio();
		}

		if (OnPostProcessSpinResults != null)
		{
			// Listeners can change the finished summary before it is applied.
			OnPostProcessSpinResults(results, summary);
		}
		return summary;
	}

	/// Free spins for a scatter win when no theme mechanic sets them: 3 scatters give 10, each more 5 more.
	private int GetDefaultFreeSpins(int scatterCount)
	{
		// e.g. 2 scatters give 5, and 1 scatter or none give 0.
		return Math.Max(0, 5 * (scatterCount - 1));
	}

	public void InvokeOnProcessPayout(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data)
	{
		if (OnProcessPayout != null)
		{
			OnProcessPayout(entry, data);
		}
	}

	public void InvokeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		if (OnBeforeDetermineBestResultOnPayline != null)
		{
			OnBeforeDetermineBestResultOnPayline(rawSpinResults);
		}
	}

	public void OnBonusGamePlayed(int bonusGamesPlayed)
	{
		if (_onBonusGamePlayed != null)
		{
			_onBonusGamePlayed(bonusGamesPlayed);
		}
	}
	#endregion

	#region Free spins
	/// Turns free spin mode on when free spins were won and it is not on yet.
	public bool EnableFreeSpinMode()
	{
		// Returns false when the mode is already on, so a retrigger does not reset the totals.
		if (_isFreeSpinning || _numFreeSpins <= 0)
		{
			return false;
		}
		_isFreeSpinning = true;
		_freeSpinCnt = 0;
		_freeSpinPayout = 0;
		_freeSpinReTriggers = 0;
		_freeSpinXp = 0;
		_freeSpinTournamentPoints = 0;
		_retriggerOnFinalFreeSpin = false;
		LogActionFormat("Free spins won: {0}", _numFreeSpins);
		return true;
	}

	/// Turns free spin mode off once all free spins are played.
	public void DisableFreeSpinMode()
	{
		// Stays on while free spins are left, e.g. after a retrigger.
		if (_isFreeSpinning && _numFreeSpins <= 0)
		{
			_isFreeSpinning = false;
			_freeSpinCnt = 0;
			_retriggerOnFinalFreeSpin = false;
		}
	}

	public void SetFreeSpins(int freeSpins)
	{
		_numFreeSpins = freeSpins;
	}
	#endregion

	#region Load
	public void LoadSlotMachine()
	{
		LoadCustomMechanics();
		// the view loads itself once UiManager has shown it (not in a simulation)
		if (_view != null && _view.gameObject.activeInHierarchy)
		{
			_view.LoadSlotMachine();
		}
	}

	public void UnloadSlotMachine()
	{
		UnloadCustomMechanics();
		if (_view != null)
		{
			_view.UnloadSlotMachine();
		}
	}

	public T GetCustomMechanics<T>() where T : CustomMechanics
	{
		for (int i = 0; i < _customMechanics.Count; i++)
		{
			T mechanic = _customMechanics[i] as T;
			if (mechanic != null)
			{
				return mechanic;
			}
		}
		return null;
	}

	private void LoadCustomMechanics()
	{
		// Mechanics from the previous load are unloaded first, so they are not kept alongside the
		// new ones.
		UnloadCustomMechanics();
		if (_themeConfig == null)
		{
			return;
		}

		Transform parent = _view != null ? _view.transform : null;
		if (_themeConfig._customMechanicsContainer != null)
		{
			// The theme's container prefab is created under the view; its mechanic components are
			// collected below together with any added by type name.
			_customMechanicsInstance = UnityEngine.Object.Instantiate(_themeConfig._customMechanicsContainer, parent);
		}

		string[] types = _themeConfig._customMechanicsTypes;
		string[] serialized = _themeConfig._customMechanicsSerialized;
		if (types != null && types.Length > 0)
		{
			if (_customMechanicsInstance == null)
			{
				_customMechanicsInstance = new GameObject("custom mechanics");
				_customMechanicsInstance.transform.SetParent(parent, false);
			}
			for (int i = 0; i < types.Length; i++)
			{
				// Type names are looked up only in the assembly that defines CustomMechanics and
				// must be full names, namespace included.
				Type type = typeof(CustomMechanics).Assembly.GetType(types[i]);
				if (type == null || !typeof(CustomMechanics).IsAssignableFrom(type))
				{
					FC.Debug.LogError("Unknown custom mechanic type: " + types[i]);
					continue;
				}
				// A component of that type already on the container is reused instead of a second
				// one being added.
				Component mechanic = _customMechanicsInstance.GetComponent(type);
				if (mechanic == null)
				{
					mechanic = _customMechanicsInstance.AddComponent(type);
				}
				// Serialized values pair with types by index; a missing or empty entry leaves the
				// component's default field values.
				if (serialized != null && i < serialized.Length && !string.IsNullOrEmpty(serialized[i]))
				{
					ApplySerializedFields(mechanic, serialized[i]);
				}
			}
		}

		if (_customMechanicsInstance != null)
		{
			// Every mechanic, inactive children included, is sorted by executionOrder; OrderBy is
			// stable, so ties keep their hierarchy order.
			_customMechanics.AddRange(_customMechanicsInstance.GetComponentsInChildren<CustomMechanics>(true)
				.OrderBy(m => m.executionOrder));
		}

		// Every mechanic gets Init before any of them gets LateInit.
		foreach (CustomMechanics mechanic in _customMechanics)
		{
			mechanic.Init(_brain);
		}
		foreach (CustomMechanics mechanic in _customMechanics)
		{
			mechanic.LateInit();
		}
		if (_customMechanics.Count > 0)
		{
			LogActionFormat("Loaded {0} custom mechanics: {1}", _customMechanics.Count,
				string.Join(", ", _customMechanics.Select(m => m.GetType().Name).ToArray()));
		}
	}

	private void UnloadCustomMechanics()
	{
		foreach (CustomMechanics mechanic in _customMechanics)
		{
			if (mechanic != null)
			{
				// Destroyed mechanics compare equal to null in Unity and are skipped.
				mechanic.Unload();
			}
		}
		_customMechanics.Clear();
		if (_customMechanicsInstance != null)
		{
			// Destroying the container also removes the components added to it.
			UnityEngine.Object.Destroy(_customMechanicsInstance);
			_customMechanicsInstance = null;
		}
	}

	// Sets the fields named in a serialized mechanic (a JSON object of field names and values).
	private static void ApplySerializedFields(Component target, string json)
	{
		Dictionary<string, object> values = JsonReader.Deserialize<Dictionary<string, object>>(json);
		// Finds the generic JsonReader.Deserialize<T> so each value can be read back as its
		// field's own type.
		MethodInfo deserialize = typeof(JsonReader).GetMethods()
			.First(m => m.Name == "Deserialize" && m.IsGenericMethodDefinition);
		foreach (KeyValuePair<string, object> kv in values)
		{
			FieldInfo field = null;
			// Walks up the base classes, because DeclaredOnly finds a field only on the class that
			// declares it.
			for (Type t = target.GetType(); t != null && field == null; t = t.BaseType)
			{
				field = t.GetField(kv.Key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			}
			if (field == null)
			{
				FC.Debug.LogError("Custom mechanic " + target.GetType().Name + " has no field " + kv.Key);
				continue;
			}
			// Each value is written back to JSON and read again as the field's type; e.g. a JSON
			// number becomes an int for an int field.
			object value = deserialize.MakeGenericMethod(field.FieldType).Invoke(null, new object[] { JsonWriter.Serialize(kv.Value) });
			field.SetValue(target, value);
		}
	}
	#endregion

	#region Misc
	public bool SimulatorRunning()
	{
		// While any simulation runs, LogAction and LogSpin write nothing.
		return _view != null && _view._simulatorAnyRunning;
	}

	public void LogAction(string action)
	{
		if (!SimulatorRunning())
		{
			FC.Debug.Log("SlotMachineModel: " + action);
		}
	}

	public void LogActionFormat(string format, params object[] args)
	{
		LogAction(string.Format(format, args));
	}

	/// How many experience stars fly per bonus XP symbol: more for bigger bets.
	public float GetExpStarAmount()
	{
		// With one bet or none the index cannot be scaled, so 0.5 is used.
		if (_betAmounts == null || _betAmounts.Length <= 1)
		{
			return 0.5f;
		}
		// Goes from 0.3 at the lowest bet to 1 at the highest; e.g. index 3 of 7 bets gives 0.65.
		return Mathf.Lerp(0.3f, 1f, (float)_currentBetAmountIndex / (_betAmounts.Length - 1));
	}

	/// The theme's replacement of a forced win (its _forcedWinOverrides), and a reachable win type when the theme
	/// lacks the symbol the forced win needs.
	public ForcedWinOverride GetForcedWinForTheme(ForcedWinOverride forcedWin)
	{
		if (_themeConfig != null && _themeConfig._forcedWinOverrides != null)
		{
			foreach (ForcedWinOverride o in _themeConfig._forcedWinOverrides)
			{
				// The first override whose _fromWin equals the requested _toWin is used.
				if (o != null && o._fromWin == forcedWin._toWin)
				{
					return o;
				}
			}
		}

		SymbolValue needed = SymbolValue.None;
		if (forcedWin._toWin == ForcedWinType.Scatter)
		{
			needed = SymbolValue.Hi_Scatter;
		}
		else if (forcedWin._toWin == ForcedWinType.Bonus)
		{
			needed = SymbolValue.Hi_Bonus;
		}
		SymbolCollectionManagerModel scm = _symbolCollectionManagerModel;
		// Falls back to a plain Win only when the collection's symbols are loaded and none has the
		// needed value.
		if (needed != SymbolValue.None && scm != null && scm._symbols != null && !scm._symbols.Any(s => s != null && s._value == needed))
		{
			return new ForcedWinOverride() { _fromWin = forcedWin._fromWin, _toWin = ForcedWinType.Win };
		}
		return forcedWin;
	}

	private void LogSpin(SymbolSpriteData[,] board)
	{
		if (SimulatorRunning())
		{
			return;
		}
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("spin of {0}: bet {1:N0}{2}\n", _id, _lastBetAmount, _isFreeSpinning || _freeSpinCnt > 0 ? " (free spin)" : string.Empty);
		// The board is indexed [reel, row] and printed row by row, with each symbol padded to 4
		// characters.
		for (int row = 0; row < board.GetLength(1); row++)
		{
			for (int reel = 0; reel < board.GetLength(0); reel++)
			{
				sb.Append(SlotMachineSpinResolverModel.SymbolValueToString(board[reel, row]._symbolValue).PadRight(4));
			}
			sb.Append('\n');
		}
		foreach (PaylineResult r in _currentPaylineResults)
		{
			sb.AppendLine(r.ToFancyString());
		}
		sb.AppendFormat("win {0:N0}, free spins won {1}, free spins left {2}, credits {3:N0}",
			_currentSpinResultSummary._totalPayout, _currentSpinResultSummary._freeSpins, _numFreeSpins, (double)_data.numCoins);
		LogAction(sb.ToString());
	}
	#endregion
}
