/*
 * During free spins, after the final board is generated, each reel whose symbol list contains
 * _replaceValue has its final board symbols regenerated from _newReelPosition. Outside free spins
 * the board is left exactly as generated.
 */
using UnityEngine;

public class CustomReelReposition : CustomMechanics
{
    public SymbolValue _replaceValue;
    public int _newReelPosition;

    protected override void Init()
    {
        _model.OnAfterFinalBoardGeneration += OnAfterFinalBoardGeneration;
    }

    public override void Unload()
    {
        _model.OnAfterFinalBoardGeneration -= OnAfterFinalBoardGeneration;
    }

    private void OnAfterFinalBoardGeneration()
    {
        if (_model._isFreeSpinning)
        {
            for (int i=0, iMax=_model._numReels; i < iMax; i++)
            {
                if (_model._symbolCollectionManagerModel._reelSymbols[i].Contains(_replaceValue))
                {
                    _model._symbolCollectionManagerModel.GenerateFinalBoardSymbols(i, _newReelPosition);
                }
            }
        }
    }
}
