/*
 * Plays a non-interactive level-up reward: a panel slides in from the left, every prize to pick is
 * granted at once, and the panel slides back out. `StartAnimation` builds one view and one prize
 * object for each pick, pairs them, and grants all of them when the slide-in completes.
 * `WaitForShowingResult` runs on fixed timings rather than on state. `FinalizeAnim` and `Advance`
 * do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class LevelUpAnimationSilent : LevelUpAnimationBase
{
    public List<TreasurePrizeAnimator> _prizeViewPrefabs;

    public RectTransform _root;
    public RectTransform _chestsRoot;
    public GameObject _userInputListener;
    public GameObject[] _enabledGameObjects;

    LevelUpModel _model;

    List<TreasurePrize> _winningPrizes = new List<TreasurePrize>();

    State __state;
    State _state { get { return __state; } set { _prevState = __state; __state = value; } }
    State _prevState;

    private enum State
    {
        Default,
        WaitingToStart,
        StarsMovingToCenter,
        LabelAnimation,
        PrizeAnimation,
        PrizePick,
        PrizeShowAll,
        PrizeResult
    }

    void Awake()
    {
        // The panel starts 500 units left of its resting x of 0.
        _root.anchoredPosition = new Vector2(-500f, 0f);
    }

    public override void StartAnimation()
    {
        _model = Brain.instance._levelUpModel;

        _state = State.WaitingToStart;

        CreatePrizeViews(); //show crates

        // After the 0.4 s slide-in, every prize is granted in one call, and the state passes
        // through `PrizeShowAll` to `PrizeResult` within that callback.
        Slide(_root, 0f, 0.4f, Ease.OutCirc, 0f, () =>
        {
            _state = State.PrizeShowAll;
            GivePrizes();
            _state = State.PrizeResult;
        });
    }

    public override IEnumerator WaitForShowingResult()
    {
        // The panel stays on screen for 3 s regardless of state, then slides out; the second wait
        // matches the 0.4 s slide.
        yield return new WaitForSeconds(3f);
        Slide(_root, -500f, 0.4f, Ease.OutCirc);
        yield return new WaitForSeconds(0.4f);

    }

    public override void FinalizeAnim()
    {

    }

    public override void Advance()
    {
    }

    void CreatePrizeViews()
    {
        // Only the first `_numOfPrizesToPick` entries get views, and each prize keeps a reference
        // to its own view, which is null when no prefab matched.
        for( int i=0; i < _model._numOfPrizesToPick; i++ ) //create a box for each item
        {
            TreasurePrizeWeight prize = _model._prizesToGive[i];
            TreasurePrizeAnimator view = CreatePrizeView(prize);

            //now create the winning prize as well
            TreasurePrize prizePrefab = TreasurePrizeDefinitions.instance._prizeDict[prize._type];

            if( prizePrefab != null )
            {
                TreasurePrize newPrize = Instantiate(prizePrefab);
                newPrize.transform.parent = _chestsRoot.transform;
                newPrize._quantity = prize._quantity;
                newPrize._view = view;
                _winningPrizes.Add(newPrize);
            }
        }
    }

    TreasurePrizeAnimator CreatePrizeView(TreasurePrizeWeight prize)
    {
        TreasurePrizeAnimator prizeViewPrefab = _prizeViewPrefabs.Find(pw => pw._type == prize._type);
        if (prizeViewPrefab == null)
        {
            FC.Debug.LogError("Prize view not found for: " + prize._type);
            return null;
        }

        TreasurePrizeAnimator prizeView = Instantiate(prizeViewPrefab);
        // Passing `false` keeps the prefab's local layout values, so the view sits relative to the
        // chest root instead of keeping its world position.
        prizeView.transform.SetParent(_chestsRoot.transform, worldPositionStays: false);

        return prizeView;
    }

    void GivePrizes()
    {
        foreach(TreasurePrize prize in _winningPrizes)
            prize.GivePrize(syncType: SyncType.View); // Sync to the view which means do nothing since it's already updated

    }

    void Slide(RectTransform t, float to, float animTime, Ease easeType, float delay = 0f, System.Action onComplete = null)
    {
        // Only x is tweened; y is fixed at the value read when `Slide` is called.
        DOTween.To(() => t.anchoredPosition, x => t.anchoredPosition = x, new Vector2(to, t.anchoredPosition.y), animTime)
            .SetEase(easeType).SetDelay(delay).OnComplete(delegate ()
            {
                if( onComplete != null )
                    onComplete();
            });
    }
}
