using UnityEngine;

public class CustomRandomSymbols : CustomMechanics
{
    // Store old state here, for use when leaving free spins and no longer need to override the symbols
    // This is for tall symbols
    public class ChangedSymbol
    {
        public SymbolValue _oldValue;
        public SymbolValue _newValue;

        public ChangedSymbol(SymbolValue oldVal, SymbolValue newVal)
        {
            _oldValue = oldVal;
            _newValue = newVal;
        }
    }

    public bool _triggered {get; private set;}
    public ChangedSymbol[,] _changedSymbols {get; private set;}

    private SymbolValue _randomSymbol = SymbolValue.Hi_Wild;

    protected override void Init()
    {
        _triggered = false;

        _model.OnSpinReels += ModelOnSpinReels;
    }

    public override void Unload()
    {
        _model.OnSpinReels -= ModelOnSpinReels;
    }

    private void ModelOnSpinReels()
    {
        _triggered = false;
        // Rebuilt each spin, so a null entry means the cell was not changed on this spin. Every
        // reel is assumed to have reel 0's visible count.
        _changedSymbols = new ChangedSymbol[_model._numReels, _model._reels[0]._numSymbolsVisible];

        // Only trigger if we have a full Wild reel, similar to force wild reels behaviour
        _triggered = _model._symbolCollectionManagerModel.FinalBoardReelIsCoveredWithSymbol(2, _randomSymbol);

        if (_triggered)
        {
            // Reel 2 is the full-wild reel checked above. The two ranges below sit on either side
            // of it.
            int numToReplaceOnSide = GetNumToReplaceOnSide();

            // Pick one reel on each side of the center, and put in the right amount of symbols
            for (int i = 0; i < 2; i++) 
            {
                // Matches each side of the full Wild reel
                int startReel = i == 0 ? 0 : 3;
                int endReel = i == 0 ? 2 : 5;

                for (int j = 0; j < numToReplaceOnSide; j++)
                {
                    bool validPositionFound = false;
                    int attempts = 0;
                    
                    // The 100-attempt cap stops the loop when a side has no cell left that is
                    // neither a scatter nor already changed. Giving up skips only this one symbol.
                    while (!validPositionFound)
                    {
                        int randomReel = NextRandomInRange(startReel, endReel);
                        int randomSymbolOffset = NextRandomInRange(0, _model._reels[0]._numSymbolsVisible);

                        SymbolValue oldVal = _model._symbolCollectionManagerModel._finalBoard[randomReel, randomSymbolOffset]._symbolValue;

                        // Check that we're not overwritting a scatter, and that there hasn't already been a change there (No need to overwrite multiple times)
                        if (oldVal != SymbolValue.Hi_Scatter && _changedSymbols[randomReel, randomSymbolOffset] == null)
                        {
                            // Store the change
                            _changedSymbols[randomReel, randomSymbolOffset] = new ChangedSymbol(oldVal, _randomSymbol);

                            // Actually change the value
                            _model._symbolCollectionManagerModel._finalBoard[randomReel, randomSymbolOffset]._symbolValue = _randomSymbol;
                            _model._symbolCollectionManagerModel._finalBoard[randomReel, randomSymbolOffset]._useCustomAnimationForSprite = false;

                            validPositionFound = true;
                        }
                        else
                        {
                            attempts++;

                            if (attempts >= 100)
                            {
                                if (!SlotMachine.instance._simulatorRunning)
                                {
                                    FC.Debug.LogError("Couldn't find good position to place random symbol.");
                                }
                                // This break leaves only the while loop, so the remaining symbols
                                // for this side are still tried.
                                break;
                            }
                        }
                    }
                }
            }

            // Strip all remaining original wilds, so that the wilds boost doesn't trigger
            for (int i = 0; i < _model._numReels; i++)
            {
                // Don't change full reel
                if (i == 2)
                {
                    continue;
                }

                // This also matches the wilds placed above, since _randomSymbol is Hi_Wild.
                for (int j = 0; j < _model._reels[0]._numSymbolsVisible; j++)
                {
                    if (_model._symbolCollectionManagerModel._finalBoard[i, j]._symbolValue == SymbolValue.Hi_Wild)
                    {
                        _model._symbolCollectionManagerModel._finalBoard[i, j]._symbolAnimationPrefab = null;
                        _model._symbolCollectionManagerModel._finalBoard[i, j]._symbolStaticPrefab = null;
                        _model._symbolCollectionManagerModel._finalBoard[i, j]._dynamicHeightTallSymbols = null;
                    }
                }
            }
        }
    }

    // Returns the number of symbols that should be changed ahead of the current center symbol
    private int GetNumToReplaceOnSide()
    {
        // Only free spins with a count of zero counts as the base game here.
        int numToReplace = 0;
        
        // Can't seem to find a way to find if this model is a bonus magic one, they all use the same brain
        // so instead use free spins bool
        // Base game, more likely to be 1
        if (_model._numFreeSpins == 0)
        {
            // 70% chance of replacing 1 symbol on each side
            if (Random.value <= 0.3f)
            {
                // 30% chance of replacing 2 symbols on each side
                numToReplace = 2;
            }
            else
            {
                numToReplace = 1;
            }
        }
        // Free spins, more likely to be 3
        else
        {
            // 70% chance of replacing 3 symbols on each side
            if (Random.value <= 0.3f)
            {
                numToReplace = 3;
            }
            // 30% chance of replacing 2 symbols on each side
            else
            {
                numToReplace = 2;
            }
        }

        return numToReplace;
    }

    // Start is inlusive, end is exclusive
    private int NextRandomInRange(int start, int end)
    {
        return (int)_brain._secureRnd.Range(start, end);
    }
}
