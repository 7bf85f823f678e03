/*
 * Base for full-screen minigame windows that pay out coins or tournament points. Awake records the
 * static instance and resets the flags. Start waits until the UI has loaded, registers with
 * FullScreenWindow, plays the bonus music and slides the window in. Subclasses run the EndGame
 * coroutine to work out and hand over the payout, show the big-win banner and count the game as
 * played. HideWindow then shrinks the window, and OnScaledDownComplete runs _closeCb, tells
 * FullScreenWindow the window is gone and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System;
using DG.Tweening;
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;

public class MiniGameBase : MonoBehaviour, iWindow
{
    public bool _fadeBackground = true;
    public FCMusicClip _music;
    public Vector3 _bonusObjectCoinPosition;
    public TripleTextBox _bonusObjectCoinPrefab;
    public bool _showing;
    public bool _shown;
    public bool _done;
    public Transform _t;
    public AnimationCurve _flyinCurve;

    //optional
    public TextBoxProxy _totalCoinsText;
    /// <summary>
    /// Cached in Awake only when _totalCoinsText is assigned; otherwise it stays null.
    /// </summary>
    private Transform _totalCoinsTextT;

    public CreditBalance _totalCoinsCreditBalance;
    /// <summary>
    /// EndGame pays from this when it is above zero; otherwise it falls back to the credit
    /// balance's credits.
    /// </summary>
    public ObscuredDouble _totalWinnings;
    public Vector3 _totalCoinsPosition;
    public AnimationCurve _coinFlyCurve;
    public TreasurePrize _genericCoinPrize;
    public tk2dSprite _topBarCoin;
    public string _name;

    public bool _showCongratsDialog = true;
    public string _customCongratsDialogText = string.Empty;
    public tk2dSprite _customCongratsDialogArt;

    public bool _showBigTextBanner;

    /// <summary>
    /// Set when Start defers to DelayedStart; while true, Start skips its readiness check.
    /// </summary>
    protected bool _delayedStart;

    protected TrackingEventType _miniGameType;
    protected string _trackingName;
    protected double _trackingVal1;
    protected double _trackingVal2;

    /// <summary>
    /// Raised by EndGame with the new bonusGamesPlayed total after each increment.
    /// </summary>
    public static event Action<int> _onBonusGamesPlayedIncremented;

    /// <summary>
    /// Subscribes and unsubscribes through one method; pass removeCallback as true to remove cb.
    /// </summary>
    public static void AddOnBonusGamesPlayedCb(Action<int> cb, bool removeCallback = false)
    {
        if (removeCallback)
            _onBonusGamesPlayedIncremented -= cb;
        else
            _onBonusGamesPlayedIncremented += cb;
    }

    /// <summary>
    /// Holds the most recently awakened minigame; each Awake overwrites it.
    /// </summary>
    public static MiniGameBase _instanceBase;

    protected virtual void Awake()
    {
        FC.Debug.Log("MiniGameBase: Awake");
        _instanceBase = this;
        _t = transform;
        if (_totalCoinsText != null)
        {
            _totalCoinsTextT = _totalCoinsText.transform;
            _totalCoinsPosition = _totalCoinsTextT.position;
        }
        _showing = true;
        _shown = false;
        _done = false;
        _delayedStart = false;
        SliderOutOfBoosts.HideAllSliders(true);
    }

    public bool Shown()
    {
        return _shown;
    }

    /// <summary>
    /// When the UI state is None or the UI is not loaded, Start hands over to DelayedStart and
    /// returns. DelayedStart loads the first configured theme's slot machine and calls Start again
    /// half a second later.
    /// </summary>
    protected virtual void Start()
    {
        if (!_delayedStart)
        {
            if (UiManager.instance._state == UiState.None || !UiManager.instance._loaded)
            {
                _delayedStart = true;
                StartCoroutine(DelayedStart());
                return;
            }
        }

        FC.Debug.Log("MiniGameBase: Start");
        FullScreenWindow.WindowIsShowing(this, _fadeBackground);

        _shown = true;
        _showing = true;

        MusicController.instance.PlayBonusMusic(_music, 0);

        if (_totalCoinsCreditBalance != null)
        {
            _totalCoinsCreditBalance._uiUpdateTime = 0.1f;
            _totalCoinsCreditBalance.Reset();
        }
        _totalWinnings = 0;

        StartCoroutine(StartCor());
    }

    IEnumerator StartCor()
    {
        // Keeps the window out of view for one frame before the zero-width scale is applied and it
        // is placed on screen.
        _t.position = new Vector3(9999, 9999, _t.position.z);
        yield return 1;
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideOpenIn);
        _t.localScale = new Vector3(0f, 1f, 1f);
        _t.position = new Vector3(512, FlexibleUICamera.height * 0.5f, _t.position.z);

        // Widens the x scale from 0 to 1 over half a second; AfterShow then clears _showing.
        DOTween.To(() => _t.localScale, value => _t.localScale = value, Vector3.one, 0.5f).OnComplete(AfterShow);
    }

    protected virtual void AfterShow()
    {
        _showing = false;
    }
    
    IEnumerator DelayedStart()
    {
        while (!UiManager.instance._loaded)
        {
            yield return 1;
        }
        UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0], true);
        yield return new WaitForSeconds(0.5f);
        _delayedStart = false;
        Start();
    }

    /// <summary>
    /// Finishes a big-win banner that is still blocking the flow. Subclasses can override this and
    /// return false to stop Hide.
    /// </summary>
    protected virtual bool Advance()
    {
        if (BigWinText.instance != null && BigWinText.instance._isBlockingFlow)
        {
            BigWinText.instance.CustomBigWinOnClick();
        }
        return true;
    }

    /// <summary>
    /// Hide does not close the window; only HideWindow runs the close tween.
    /// </summary>
    public void Hide()
    {
        if (!_shown)
            return;

        if (!Advance())
            return;
    }

    public void HideImmediately()
    {
        Hide();
    }

    public void HideWindow()
    {
        if (!_shown)
            return;

        _shown = false;

        // Child colliders are destroyed so nothing in the window can be hit while it shrinks.
        Collider[] colls = GetComponentsInChildren<Collider>();
        foreach (Collider c in colls)
        {
            Destroy(c);
        }

        FullScreenWindow.WindowIsHiding(this);
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut);
        FC.Debug.Log("MiniGameBase: HideWindow: running hide tween");
        DOTween.To(() => _t.localScale, value => _t.localScale = value, new Vector3(0f, 1f, 1f), 0.25f).OnComplete(OnScaledDownComplete);
    }

    void OnScaledDownComplete()
    {
        FC.Debug.Log("MiniGameBase: done hiding. Destroying it now. _done=" + _done);
        // Guards against running _closeCb and Destroy a second time.
        if (_done)
            return;

        if (_closeCb != null)
        {
            FC.Debug.Log("MiniGameBase: running _closeCb");
            _closeCb();
        }
        _done = true;

        FullScreenWindow.WindowIsHidden(this);
        Destroy(gameObject);
    }

    public virtual void SetBlackStatus(bool status)
    {
        if (status)
            UiManager.instance.SetBlackStatus(true, true);
        else
            UiManager.instance.SetBlackStatus(false, true);
    }

    public bool StillShowTopBar()
    {
        return false;
    }

    public bool CanCloseFromBlackClick()
    {
        return false;
    }

    public Action _closeCb;

    [HideInInspector]
    public bool _endingGame;

    /// <summary>
    /// _endingGame makes later calls exit at once. The global physics settings and
    /// Time.maximumDeltaTime are set to fixed values on every run.
    /// </summary>
    protected IEnumerator EndGame(float delay, bool addCoinsToBank = true, Action afterDelayCb = null)
    {
        if (_endingGame)
            yield break;

        UnityEngine.Physics.bounceThreshold = 2.0f;
        UnityEngine.Physics.sleepThreshold = 0.15f;
        UnityEngine.Physics.solverIterationCount = 6;
        UnityEngine.Physics.gravity = new Vector3(0f, -9.81f, 0f);
        Time.maximumDeltaTime = 1 / 3f;

        _endingGame = true;

        // For example, with _totalWinnings at 0 and a credit balance showing 500, the amount is
        // 500. With neither set, it is 0.
        double amount = (_totalWinnings > 0d) ? (double)_totalWinnings : (_totalCoinsCreditBalance != null ? _totalCoinsCreditBalance.GetCredits() : 0d);
        _genericCoinPrize.SetQuantity(amount, addCoinsToBank);

        if (delay > 0f)
            yield return new WaitForSeconds(delay);
        
        if (afterDelayCb != null)
            afterDelayCb();
        SyncType prizeSyncType = SyncType.ModelView;

        // During free spins the prize goes to the free-spin payout and syncs to the view only.
        // Credits are also added directly unless tournament points are in use.
        if (SlotMachine.instance._model._isFreeSpinning)
        {
            SlotMachine.instance._model._freeSpinPayout += _genericCoinPrize._quantity;
            prizeSyncType = SyncType.View;

            if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
            {
                Brain.instance._credits.AddCredits(_genericCoinPrize._quantity, false);
            }
        }

        // In coin mode the prize becomes a variable coin amount, starts its flight from the spin
        // button when that exists, and is stored as the slot machine's bonus-game winnings.
        if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            _genericCoinPrize._type = TreasurePrizeType.CoinVariableAmount;
            if (UiManager.instance != null && UiManager.instance._slotMachineUi != null && UiManager.instance._slotMachineUi._spinButtonCanvas != null)
            {
                _genericCoinPrize.transform.position = UiManager.instance._slotMachineUi._spinButtonCanvas.transform.position;
            }

            SlotMachine.instance._bonusGameWinnings = _genericCoinPrize._quantity;
        }

        if (SlotMachine.instance.OnEndMinigame != null)
        {
            SlotMachine.instance.OnEndMinigame(this, _genericCoinPrize);
        }

        // Only the big-text banner path hands the prize over through HandlePrizes. It checks every
        // frame until the banner stops blocking and stops the coin loop if the banner was
        // interrupted. With _showCongratsDialog false, the window hides straight away.
        if (_showCongratsDialog)
        {
            if (_showBigTextBanner)
            {
                SpinResultSummary bigWinSummary = new SpinResultSummary();
                bigWinSummary._totalPayout = Math.Round(_genericCoinPrize._quantity);
                BigWinText bigWinBanner = BigWinText.instance;
                bigWinBanner.ShowFreeSpinsSummary(bigWinSummary);
                while (bigWinBanner._isBlockingFlow)
                {
                    if (bigWinBanner._interrupted)
                    {
                        SpewManager.instance.StopCoinsLoop();
                    }
                    yield return 1;
                }
                HandlePrizes(prizeSyncType);
                CongratsScreenBeforeCloseCb();
            }
            else
            {
                FC.Debug.LogError("some how got into a legacy code path for congrats screen");
            }

            
        }
        else
        {
            HideWindow();
        }

        // The counter is incremented first, then the model is told and the event is raised with
        // the new total. The event is copied to a local before it is invoked.
        DataPersister.instance._data.bonusGamesPlayed++;
        Brain.instance._slotMachineModel.OnBonusGamePlayed(DataPersister.instance._data.bonusGamesPlayed);
        Action<int> bonusGamesPlayedCb = _onBonusGamesPlayedIncremented;
        if (bonusGamesPlayedCb != null)
            bonusGamesPlayedCb(DataPersister.instance._data.bonusGamesPlayed);

        // Points are earned only while the current spin's tournament key is still valid. The
        // amount is the prize quantity, scaled by the ratio outside Guam-style scoring. For
        // example, 1000 coins at a ratio of 0.5 gives 500 points.
        double tournamentPoints = 0f;
        // get the current spin summary
        SpinResultSummary spinSummary = Brain.instance._slotMachineModel._currentSpinResultSummary;
        if (spinSummary != null && spinSummary._tournamentKey.IsNotEmpty() && TournamentDataManager.instance.IsTournamentKeyStillValid(spinSummary._tournamentKey))
        {
            tournamentPoints = _genericCoinPrize._quantity;

            if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
            {
                tournamentPoints *= TournamentDataManager.instance.GetTournamentPointRatio();
            }
        }

        if (_trackingName.IsEmpty())
            _trackingName = gameObject.name;

        // A feature win is tracked only outside free spins, and coin_source is 0 when tournament
        // points replace coins.
        if (!Brain.instance._slotMachineModel._isFreeSpinning)
        {
            SlotMachine.instance._spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win)
            {
                feature = _trackingName,
                val = _trackingVal1,
                val2 = _trackingVal2,
                coin_source = (ulong)(TournamentDataManager.instance.GuamStyleTournamentPoints() ? 0 : (long)(ulong)_genericCoinPrize._quantity),
                tournament_gems_source = (ulong)tournamentPoints
            });
        }

        FC.Debug.Log("_genericCoinPrize._quantity = " + _genericCoinPrize._quantity);
        yield return new WaitForSeconds(1.6f);
    }

    /// <summary>
    /// In coin mode the prize is given with the requested sync type. In tournament mode the points
    /// are spewed to the free-spin balance during free spins. Otherwise they are spewed and added
    /// to the model only when syncType includes the Model flag.
    /// </summary>
    protected void HandlePrizes(SyncType syncType)
    {
        if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            _genericCoinPrize.GivePrize(null, syncType);
        }
        else
        {
            if (SlotMachine.instance._model._isFreeSpinning)
            {
                SpewManager.instance.SpewTournamentPoints(_genericCoinPrize._quantity, 0.6f, _genericCoinPrize.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
            }
            else
            {
                SpewManager.instance.SpewTournamentPoints(_genericCoinPrize._quantity, 0.6f, _genericCoinPrize.transform);
                if ((syncType & SyncType.Model) != 0)
                {
                    TournamentDataManager.instance.AddPointsToModel(_genericCoinPrize._quantity, false);
                }
            }
        }
    }

    private void CongratsScreenBeforeCloseCb()
    {
        MusicController.instance.PlaySavedMusic();
        HideWindow();
    }

    /// <summary>
    /// Only the public _closeCb field is used as a close hook; this method just logs an error.
    /// </summary>
    public void AddOnCloseCallback(Action cb)
    {
        FC.Debug.LogError("AddOnCloseCallback: not supported");
    }
    public bool IsBlackEnabled()
    {
        return true;
    }
    public void LostFocus()
    {

    }
    public void GainedFocus()
    {

    }
}
