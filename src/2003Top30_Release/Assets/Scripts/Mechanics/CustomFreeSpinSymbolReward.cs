/*
 * Counts a configured reward symbol on the final board during free spins and adds a fixed coin
 * amount per occurrence to the spin's payout. OnBeforeDetermineBestResultOnPayline scans the board
 * and fills _symbolsThisSpin and the per-reel counts. OnPostProcessSpinResults then pays out using
 * whatever count that scan left. Both handlers are attached to the model in Init and detached in
 * Unload.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CustomFreeSpinSymbolReward : CustomMechanics
{
    public SymbolValue _rewardSymbol;
    /// <summary>
    /// Coins per reward symbol found. The start screen overwrites this with the lights wheel's
    /// result, so the configured value may not be the one paid.
    /// </summary>
    public float _coinRewardForSymbol;

    /// <summary>
    /// Invoked by the start screen after its selection window closes; the view subscribes here to
    /// show the bonus area.
    /// </summary>
    public Action _onBonusSpinsDone;
    public int _symbolsThisSpin;
    /// <summary>
    /// Reward symbols per reel from the latest free-spin board, indexed by reel and sized once in
    /// Init from _numReels.
    /// </summary>
    public int[] _rewardsSymbolCountPerReel;
    private List<SymbolPosition> _rewardSymbolPositionsThisSpin;

    protected override void Init()
    {
        base.Init();
        _rewardsSymbolCountPerReel = new int[_model._numReels];
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
    {
        if (_symbolsThisSpin > 0)
        {
            // Example: 3 symbols at 2.5 coins each add 7.5 to both the total payout and the
            // big-win-ignored payout.
            var bonus = _symbolsThisSpin * _coinRewardForSymbol;
            summary._totalPayout += bonus;
            summary._bigWinIgnoredPayout += bonus;
        }
    }

    public void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
        if (!_model._isFreeSpinning)
        {
            // Outside free spins only the total is zeroed, so the payout step adds nothing; the
            // per-reel counts keep their last values.
            _symbolsThisSpin = 0;
        }
        else
        {
            SymbolSpriteData[,] finalBoard = _model._symbolCollectionManagerModel._finalBoard;
            _rewardSymbolPositionsThisSpin = SlotMachineSpinResolverModel.GetSymbolPositions(_rewardSymbol, finalBoard);
            _symbolsThisSpin = _rewardSymbolPositionsThisSpin.Count;
            // The array is reused across spins, so it is cleared before tallying.
            for (int i = _rewardsSymbolCountPerReel.Length, j = 0; j < i; j++)
            {
                _rewardsSymbolCountPerReel[j] = 0;
            }

            for (int i = 0; i < _symbolsThisSpin; i++)
            {
                var pos = _rewardSymbolPositionsThisSpin[i];
                _rewardsSymbolCountPerReel[pos._reel]++;
            }
        }
    }
}
