using System;
using System.Collections.Generic;
using Wellezo.Core.Util;
using System.Linq;
using UnityEngine;

/// <summary>
/// Places XP star or tournament overlays on the final board after each spin and awards their value.
/// It also attaches one decorative overlay per reel to a symbol scrolling past.
/// </summary>
public class CustomOverlaySymbols : CustomMechanics
{
    private class ReelConfig
    {
        public int _passingOverlaySymbolPos;
        public SlotReelSymbol _passingOverlaySymbol;
        public SlotReelSymbol _passingOverlaySymbolParent;
        public SymbolValue _passingOverlaySymbolValue;
    }

    private const int _MAX_SYMBOLS = 5;

    public Func<int, int, bool> ShouldPlaceOverlaySymbols;

    private URandom.ShuffleBagCollection<int> _prizeBag; //containes counts
    private SlotMachine _slotMachine;

    int[] weights = new int[] {400, 310, 215, 50, 15, 10 };

	private List<ReelConfig> _reelConfigs;

    /// <summary>
    /// One ReelConfig is created per reel in reel order, so a reelId indexes _reelConfigs. The
    /// passing overlay kind is fixed here, once.
    /// </summary>
    protected override void Init()
	{
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
		_slotMachine = _model._view;

		_slotMachine.OnSpinStart += OnSpinStart;

		_reelConfigs = new List<ReelConfig>();

		foreach (SlotReelDistance reel in _slotMachine._reels)
        {
			reel.OnCycleSymbol += OnCycleSymbol;
			ReelConfig cfg = new ReelConfig();
			cfg._passingOverlaySymbolValue = TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels() ? SymbolValue.Tournament_Symbol : SymbolValue.Xp_Star;
			_reelConfigs.Add(cfg);
		}
    }

	public override void Unload()
	{
		_slotMachine.OnSpinStart -= OnSpinStart;
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;

		foreach (SlotReelDistance reel in _slotMachine._reels)
		{
			reel.OnCycleSymbol -= OnCycleSymbol;
		}
	}

	/// <summary>
	/// Counts 0 to _MAX_SYMBOLS - 1 are drawn with weights[count]. For example, 0 gets 400 of 990
	/// shares.
	/// </summary>
	private void InitPrizeBag()
	{
		_prizeBag = new URandom.ShuffleBagCollection<int>(_model._brain._secureRnd._rand);
		for (int i = 0; i < _MAX_SYMBOLS; ++i)
		{
			_prizeBag.Add(i, weights[i]);
		}
	}

	// This will determine the number of overlay symbols to generate
	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
	{
		ModelOnSpinReels();
    }

	// Determine the number of symbols to generate
	private void ModelOnSpinReels()
	{
		_model.LogAction("--------------------------------");
		_model.LogAction("CustomOverlaySymbols.ModelOnSpinReels is called");

		// The bag is rebuilt every spin, so shuffle state never carries over between spins.
		InitPrizeBag ();

		// If we dont have a gem in hearing range, calculate exp star number
		if(GameSettings.instance._useCustomOverlayExpStars || TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
		{
			// Determine the number of symbols to generate
			int numOverlaySymbols = PlaceOverlaySymbols ();

			// Create the result summary based on the number of overlay symbols
			HandleOverlaySymbols (numOverlaySymbols);
		}
		else
		{
			// No overlay symbols, clear the board and reset the summary
			PlaceOverlaySymbols (0);
			HandleOverlaySymbols (0);
		}
	}


    // place stars on blanks and spined symbols, return star count
	private int PlaceOverlaySymbols (int numSymbolsOverride = -1)
    {
		int numOverlaySymbols = _prizeBag.Next();

		if (numSymbolsOverride >= 0)
			numOverlaySymbols = numSymbolsOverride;

		_model.LogAction("PlaceOverlaySymbols is called");
		_model.LogActionFormat ("Generating {0} exp stars.", numOverlaySymbols.ToString ());

        //array of final symbols
        SymbolSpriteData[,] finalSymbols = _model._symbolCollectionManagerModel._finalBoard;

        //number of reels
        int numSymbolsVisible = _model._reels[0]._numSymbolsVisible;
		int numReels = _model._numReels;

        SymbolValue[,] overlaySymbols = new SymbolValue[numReels, numSymbolsVisible];
        OverlayReplacementType[,] overlaySymbolTypes = new OverlayReplacementType[numReels, numSymbolsVisible];
		int overlayTypesCount = 0;

		// FILL THE BOARD WITH SOMETHING TO START

        //add one slot fpr specials
        for (int j = 0; j < numReels; ++j)
        {
            for (int i = 0; i < numSymbolsVisible; ++i)
            {
                //if special or blank, we cant replace it with star
                if ((Symbol.IsSpecialSymbol(finalSymbols[j, i]._symbolValue)) || (finalSymbols[j, i]._symbolValue == SymbolValue.None) || (finalSymbols[j, i]._tallSymbolPosition != -1))
                {
                    overlaySymbolTypes[j, i] = OverlayReplacementType.Special;
					++overlayTypesCount;
                }
            }
        }
		
		// Fill LINE Symbols in
		List<PaylineResult> results = _model.GetSpinResults(finalSymbols);
		// A cell on several paylines is marked and counted only once.
		for (int resultIndex = 0; resultIndex < results.Count; ++resultIndex)
		{
			int count = results[resultIndex]._reelPositions.Length;
			for (int reelIndex = 0; reelIndex < count; ++reelIndex)
			{
				int reelPos = results[resultIndex]._reelPositions[reelIndex];
				int symbolPos = results[resultIndex]._symbolPositions[reelIndex];
				
				//we need to overlay payline symbols, but not specials, since they have priority
				if (overlaySymbolTypes[reelPos, symbolPos] == OverlayReplacementType.None)
				{
					overlaySymbolTypes[reelPos, symbolPos] = OverlayReplacementType.Payline;
					++overlayTypesCount;
				}
			}
		}
		
		
		//total symbols on the screen, taking into account thay tall symbols have specific free slots next to them
		int totalScreenSymbols = numReels * numSymbolsVisible;
		
        int randomReel;
        int randomVisible;
        bool freeSlotFound;

		//if we need to fill specials and paylines
		bool doneWithSpecials = numOverlaySymbols <= totalScreenSymbols - overlayTypesCount;
		
		SymbolValue starSymbol = SymbolValue.None;

		if (TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
			starSymbol = SymbolValue.Tournament_Symbol;
		else
			starSymbol = SymbolValue.Xp_Star;

		for (int j = 0; j < numOverlaySymbols; ++j)
		{
			int count = 0;

			do
			{
				randomReel = (int) _model._brain._secureRnd.Range(0, numReels - 1);
				randomVisible = (int) _model._brain._secureRnd.Range(0, numSymbolsVisible - 1);

				count++;

				// After 1000 tries, the current pick is used as is, even if the rules reject it.
				if (count >= 1000)
				{
					//never gotten here during testing, but better safe than loopy
					if (!_model.SimulatorRunning())
					{
						FC.Debug.Log("Error when determining random placement of exp stars. Breaking to avoid infinite loop.");
					}

					break;
				}

                //We always need star on specials and on paylines
                //and if we can have it spin reels, if that option is enabled
                if (doneWithSpecials)
				    freeSlotFound = overlaySymbolTypes[randomReel, randomVisible] != OverlayReplacementType.None;
                else
                    freeSlotFound = overlaySymbolTypes[randomReel, randomVisible] == OverlayReplacementType.Special;

                // The callback can veto a cell by returning false.
                if (ShouldPlaceOverlaySymbols != null)
                {
                    bool shouldPlace = ShouldPlaceOverlaySymbols(randomReel, randomVisible);

                    if (!shouldPlace)
                    {
                        freeSlotFound = true;
                    }
                }

			}
			while (freeSlotFound || (overlaySymbols[randomReel, randomVisible] != SymbolValue.None));

			overlaySymbols[randomReel, randomVisible] = starSymbol;
		}

		//leave signal in reel model
		for (int j = 0; j < numReels; ++j)
		{
			for (int i = 0; i < numSymbolsVisible; ++i)
            {
				_slotMachine._reels[j]._finalOverlaySymbols[i] = overlaySymbols[j, i];
            }
		}

		// Returns the requested count, even if a placement loop gave up.
		return numOverlaySymbols;
	}

	// Create the result summary based on the number of overlay symbols
	private void HandleOverlaySymbols (int overlaySymbolCount)
	{
		// First, calculate the bonus based on the number of symbols
		if (overlaySymbolCount > 0)
		{
			double totalXp = 0;

			if (TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
			{
				totalXp = TournamentDataManager.instance.GetReelTournamentPointAmount() * overlaySymbolCount;

				if (_model._isFreeSpinning)
				{
					_model.LogActionFormat ("HandleOverlaySymbols: tournament points given to freespin credie balance: {0}", totalXp.ToString());
				}
				else
				{
					_model.LogActionFormat ("HandleOverlaySymbols: tournament points given: {0}", totalXp.ToString());
					SlotMachine.instance._model._currentSpinResultSummary._tournamentPoints += totalXp;
				}

			}
			else
			{
				totalXp = _model._lastBetAmount * SlotMachineModel.XP_STAR_BET_RATIO * overlaySymbolCount * _brain._vipManagerModel.GetCurrentXpMultiplier();

           		_model.LogActionFormat ("HandleOverlaySymbols: xp {0} -> {1}", _model._xp._expAmount.ToString(), (_model._xp._expAmount + totalXp).ToString());
           		_model._xp.AddExperienceRaw (totalXp);
			}

			// Add the amount of stars found on the slot machine
			_model._amountStarsXp = overlaySymbolCount;
			
			//Save off info to model
			_model._lastBetAmountStarsXp = totalXp;
		}
		else
		{
			// Since we have no symbols, just reset all settings
			_model._lastBetAmountStarsXp = 0;
			_model._amountStarsXp = 0;
		}
	}
	
	//called on each reel symbol inowcycling modeActive within cycling routine    
    //sybmol is what passes out of the visible area
    //just set current pending overlay symbol
	private void OnCycleSymbol(int reelId, SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
		SlotReelDistance slotReel = _slotMachine._reels[reelId];
		SlotReelModel reelModel = _slotMachine._model._reels[reelId];
		ReelConfig config = _reelConfigs[reelId];

		//if add
		if (symbol == config._passingOverlaySymbolParent)
        {
			config._passingOverlaySymbol.gameObject.SetActive(false);
			config._passingOverlaySymbolParent = null;
		}

		//if this is final board symbol, parent gets granny, not parent
		if ((newSprite._overlaySymbol != SymbolValue.None) && (slotReel.IsFinalBoardSymbol()))
		{
			AddOverlaySymbol(newSprite._overlaySymbol, symbol, true, reelModel);
		}

		if ((reelModel.symbolsToPass == config._passingOverlaySymbolPos) && (config._passingOverlaySymbol == null) && (!slotReel.IsFinalBoardSymbol()))
		{
			//if a special symbol passes through, we need to move the overlay symbol one symbol earlier
			if (Symbol.IsSpecialSymbol(newSprite._symbolValue))
				config._passingOverlaySymbolPos--;

			AddOverlaySymbol(config._passingOverlaySymbolValue, symbol, false, reelModel);
		}
    }

	/// <summary>
	/// Destroyed overlays compare equal to null in Unity, which lets the next spin add a new
	/// passing overlay.
	/// </summary>
	private void OnSpinStart ()
	{
		//clear old overlay symbols
		for (int reelId = 0; reelId < _slotMachine._model._numReels; reelId++)
		 {
			SlotReelModel model = _slotMachine._model._reels[reelId];
			ReelConfig config = _reelConfigs[reelId];
			if (config._passingOverlaySymbol != null)
			{
				GameObject.Destroy(config._passingOverlaySymbol.gameObject);
				config._passingOverlaySymbolParent = null;
			}

			// Integer Random.Range excludes the max: with 3 visible and 20 to pass, the position
			// falls between 5 and 19. This pick is only cosmetic, so it uses UnityEngine.Random
			// rather than _secureRnd.
			config._passingOverlaySymbolPos = UnityEngine.Random.Range(model._numSymbolsVisible + 2, model.symbolsToPass);
		}
	}
	
	//creates an overlay symbol for given reel
	//overlaySymbolValue - the symbol overlayed on parent symbol
	//parentSymbol - the symbol to overlay on top
	//isFinalSymbol - should we end reel cycle, because this is a final symbol
	private void AddOverlaySymbol(SymbolValue overlaySymbolValue, SlotReelSymbol parentSymbol, bool isFinalSymbol, SlotReelModel reelModel)
	{
		ReelConfig config = _reelConfigs[reelModel._reelId];

		//instantiate from prefab
		SlotReelSymbol overlaySymbol = GameObject.Instantiate(_slotMachine._symbolPrefab);
		SymbolSpriteData newSymbolData = _slotMachine._symbolCollectionManager._model.GetSpriteIdForSymbolId(overlaySymbolValue);

		// This will frequently show up on purple prizes reels, since only one symbol is in the atlas on there
		if (overlaySymbol._spriteArt != null)
		{
			overlaySymbol._spriteArt.sprite = newSymbolData._sprite;
		}

		//set it as a child to parent symbol
		//and place right in front of it
		overlaySymbol.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
		overlaySymbol.name = string.Format("overlay on {0}", parentSymbol._symbolValue.ToString());
		overlaySymbol._t.parent = parentSymbol._t;
		overlaySymbol._t.localScale = Vector3.one;
		overlaySymbol._symbolValue = overlaySymbolValue;
		float nudge = -100;
		overlaySymbol._t.localPosition = new Vector3(0, 0, parentSymbol._t.localPosition.z + nudge);

		//add animations script if final symbol, or keep pending
		if (isFinalSymbol)
		{
			CustomOverlayAnimations script = overlaySymbol.gameObject.AddComponent<CustomOverlayAnimations>();
			script._reelId = reelModel._reelId;

			// If we have stars they need the amount of xp to be divided by how many stars there are for colorization purposes
			if (_slotMachine._model._amountStarsXp > 0)
			{
				// Math.Round rounds halves to even: 300 over 3 shows 100, and 250 over 4 shows 62.
				overlaySymbol.SetExpText(Math.Round(_slotMachine._model._lastBetAmountStarsXp / _slotMachine._model._amountStarsXp));
			}
			else
			{
				// This is a weird fallback, but makes sure we dont crash if things are poorly stored.
				overlaySymbol.SetExpText(_slotMachine._model._lastBetAmountStarsXp);
			}
		}
		else
		{
			//save stuff
			config._passingOverlaySymbol = overlaySymbol;
			config._passingOverlaySymbolParent = parentSymbol;
			//and hide it for now
			overlaySymbol.HideText();
		}

		// This runs after the unit scale set above and overrides it on four-row reels.
		if (reelModel._numSymbolsVisible == 4)
		{
			overlaySymbol._t.localScale = new Vector3(0.75f, 0.75f, 1f);
			overlaySymbol._text.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		}
    }
}
