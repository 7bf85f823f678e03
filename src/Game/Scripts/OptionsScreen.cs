/*
 * Settings window opened from the lobby top bar. It shows the version and help entries, binds the
 * music, sound and notification toggles to persisted data, and forwards purchase, review, invite
 * and help buttons to shared managers. Awake registers the static instance and, for admins,
 * instantiates a debug panel whose text fields replace this window's own references. Start
 * subscribes LoadFromSavedData to the data-loaded callback, and that is where the toggle handlers
 * get hooked; BeforeClose removes the subscription. The panel reaches the private debug methods by
 * name, and most of them store a ForcedWinOverride on the slot model for the next spin and then
 * hide the window.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Holoville.HOTween;
using System;
using Debug = FC.Debug;

public class OptionsScreen : FullScreenWindow
{
    public SlideToggleControl _musicToggle;
    public SlideToggleControl _soundEffectToggle;
    public ToggleButton _notificationsToggle;
    /// <summary>
    /// Reset to zero in Start and counted up by SuperSecretGuidButton, whose action needs the count
    /// to pass 30.
    /// </summary>
    int _superSecretGuidButtonCounter;
    public TextBoxProxy _version;
    public Transform _feedbackButton;
    public GameObject _closeGameButton;
    public GameObject _restorePurchasesButton;
    public GameObject _reviewGameButton;
    public CCText _contactUsButtonText;
    public TextBoxProxy _cudlrIP;
    public TextBoxProxy _server;
    public TextBoxProxy _reelEditText;
    public GameObject _paytableButton;
    public TextBoxProxy _pdcvButtonText;
    public TextBoxProxy _toggleDynTuningMsg;
    public GameObject _debugButtons;
    public GameObject _debugButtonsPrefab;
    /// <summary>
    /// Assigned in Awake; OptionsScreenDebugButtons sends every debug button's method name to this
    /// instance.
    /// </summary>
    public static OptionsScreen instance;
    public static ForcedWinType _forceWinType;
    /// <summary>
    /// Static, so it outlives this window; StickFreeSpins sets it true and nothing in this class
    /// sets it back.
    /// </summary>
    public static bool _nonAutoFreeSpin;
    public NotificationBadge _supportBadge;
    public TextBoxProxy _latestBoard;
    public static bool _sendingFeedback;
    /// <summary>
    /// Starts true, and DisableAdmin is the only place in this class that clears it.
    /// </summary>
    public static bool _allowAdmin = true;

    public override void Awake()
    {
        base.Awake();
        instance = this;
        // The window expands from the lobby's options button, so LobbyTopBar.instance must already
        // exist when this Awake runs.
        _expandFromPosition = LobbyTopBar.instance._optionsButton;
        
        if (_debugButtons != null)
            _debugButtons.SetActive(DataPersister.IsAdmin);

        // For admins the prefab's text fields replace this window's references, so later writes
        // such as SetCUDLRText and the server setters land in the instantiated panel.
        if (DataPersister.IsAdmin)
        {
            var obj = (GameObject)GameObject.Instantiate(_debugButtonsPrefab);
            OptionsScreenDebugButtons debugButtons = obj.GetComponent<OptionsScreenDebugButtons>();
            // Passing false keeps the prefab's local position, rotation and scale under the
            // container instead of preserving its world placement.
            debugButtons.transform.SetParent(_debugButtons.transform, false);

            _cudlrIP = debugButtons._cudlr;
            _reelEditText = debugButtons._reelEdit;
            _server = debugButtons._server;
            _pdcvButtonText = debugButtons._pdcv;
            _latestBoard = debugButtons._latestBoard;
            _toggleDynTuningMsg = debugButtons._toggleDynTuningMsg;

            // Passes the new panel directly, so SetIapFreeToggleText skips its child search.
            SetIapFreeToggleText(debugButtons);

            if (_server != null)
            {
                _server.text = RemoteSaves.SAVE_HOST;
            }
        }
        
        // The paytable button is visible only when the window's parent UI state is SlotMachine; in
        // every other state it is hidden.
        if (UiManager.instance._parentState == UiState.SlotMachine)
        {
            if (_paytableButton != null)
            {
                _paytableButton.gameObject.SetActive(true);
            }
        }
        else
        {
            if (_paytableButton != null)
            {
                _paytableButton.gameObject.SetActive(false);
            }
        }
    }

    public override void Start()
    {
        base.Start();
        // The toggle handlers are subscribed inside LoadFromSavedData, so they are not attached
        // until this data-loaded callback runs.
        DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
        _superSecretGuidButtonCounter = 0;
        
        if (_version != null)
        {
            _version.text = string.Format("v{0}", AppVersion.fullVersion);
        }
        if (_contactUsButtonText != null)
        {
            // Payers see "Get Help" and everyone else sees "F A Q".
            _contactUsButtonText.Text = Brain.instance.IsPayer() ? "Get Help" : "F A Q";
        }

        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();

        if (_pdcvButtonText != null)
        {
            _pdcvButtonText.text = "PDCV OFF";
        }

        DoneLoading();
    }

    protected override void AfterShow()
    {
        base.AfterShow();
        
        // Refreshed on every show, but only for admins with the CUDLR server enabled, because
        // _cudlrIP exists only in the admin panel.
        if (CUDLR.Server.Enabled && DataPersister.IsAdmin)
        {
            SetCUDLRText();
        }
    }

    protected override void BeforeShow()
    {
        if (_supportBadge != null)
        {
            _supportBadge.gameObject.SetActive(true);
            // The badge is refreshed on each opening with the current support notification count.
            _supportBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(false));
        }
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        // Pairs with the subscription in Start, so a closed window stops reacting to data loads.
        DataPersister.instance.RemoveOnDataLoadedCallback(LoadFromSavedData);

        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
    }

    /// <summary>
    /// Applies the saved music and sound states before subscribing the handlers. That initial
    /// SetState call therefore cannot reach MusicTogglePressed or SoundTogglePressed, which would
    /// write the value back and upload tracking events.
    /// </summary>
    void LoadFromSavedData(PersistedData d)
    {
        if (_notificationsToggle != null)
        {
            _notificationsToggle._onPressEvent += NotificationsTogglePressed;
        }

        _musicToggle.SetState(d.music, true, true);
        _soundEffectToggle.SetState(d.sounds, true, true);
        _musicToggle._onToggle += MusicTogglePressed;
        _soundEffectToggle._onToggle += SoundTogglePressed;

        PersistedDataLog log = PersistedDataLog.GetLog();
        // Notifications count as on when PersistedDataLog.GetLog returns null.
        bool notificationsEnabled = true;
        if (log != null)
        {
            notificationsEnabled = log.notifications;
        }
        if (_notificationsToggle != null)
        {
            _notificationsToggle.UpdateState(notificationsEnabled);
        }
    }

    /// <summary>
    /// Clears both the static permission and the persisted admin flag, then hides the debug
    /// container to match.
    /// </summary>
    public void DisableAdmin()
    {
        _allowAdmin = false;
        DataPersister.IsAdmin = false;
        _debugButtons.SetActive(DataPersister.IsAdmin);
    }
    
    public void IapFreeToggle() 
    {
        SetIapFreeToggleText();
    }

    /// <summary>
    /// The label text is fixed. Without an argument the method looks for the panel among this
    /// window's children, which is how IapFreeToggle calls it.
    /// </summary>
    public void SetIapFreeToggleText(OptionsScreenDebugButtons buttons = null)
    {
        if (buttons == null)
        {
            buttons = GetComponentInChildren<OptionsScreenDebugButtons>();
        }

        buttons._freeIap.text = "IAP: not free";
    }

    /// <summary>
    /// All four server setters follow the same steps: choose a server type, store it as an int in
    /// the log's serverTypeOverride, refresh the label from SAVE_HOST, reset the promo check time
    /// and save. Only the Local setter also increments _localServerCounter.
    /// </summary>
    public void SetServerLocal()
    {
        RemoteSaves._localServerCounter++;
        RemoteSaves._server = RemoteSaves.ServerType.Local;

        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
        _server.text = RemoteSaves.SAVE_HOST;
        PromoManager.ResetCheckTime();
        DataPersister.instance.SaveData(true, true);
    }

    public void SetServerProd()
    {
        RemoteSaves._server = RemoteSaves.ServerType.Prod;

        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
        _server.text = RemoteSaves.SAVE_HOST;
        PromoManager.ResetCheckTime();
        DataPersister.instance.SaveData(true, true);
    }

    public void SetServerDev()
    {
        RemoteSaves._server = RemoteSaves.ServerType.Dev;

        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
        _server.text = RemoteSaves.SAVE_HOST;
        PromoManager.ResetCheckTime();
        DataPersister.instance.SaveData(true, true);
    }

    public void SetServerStage()
    {
        RemoteSaves._server = RemoteSaves.ServerType.Stage;

        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;
        _server.text = RemoteSaves.SAVE_HOST;
        PromoManager.ResetCheckTime();
        DataPersister.instance.SaveData(true, true);
    }

    /// <summary>
    /// Only raises the flag; the update itself is left to RemoteSaves.
    /// </summary>
    public void ForceUpdate()
    {
        RemoteSaves._forceUpdate = true;
    }

    public void SetupCUDLR()
    {
        // The coroutine runs on Brain rather than on this window, so hiding or destroying the
        // window cannot stop it.
        Brain.instance.StartCoroutine(Brain.instance.SetupCudlr(0f));
        SetCUDLRText();
    }

    void SetCUDLRText()
    {
        // The label reads "CUDLR:", then on a new line the device IP and the server port joined by
        // a colon.
        if (_cudlrIP != null)
            _cudlrIP.text = string.Format("CUDLR:\n{0}:{1}",
                                          Network.player.ipAddress,
                                          CUDLR.Server.Port);
    }

    public void ShowPaytable()
    {
        // The tournament layout is used only when a tournament is playable and the game is not
        // classic. For example, a classic game with a tournament available still gets Layout.None.
        // Otherwise a progressive tournament picks ProgressiveTournament and any other tournament
        // picks Tournament.
        bool usingTournamentLayout = TournamentDataManager.instance.CanPlayInTournament(true) && !GameSettings.instance._isClassic;
        PaytablePage.Layout layout = PaytablePage.Layout.None;
        if (usingTournamentLayout)
        {
            layout = TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.ProgressiveTournament : PaytablePage.Layout.Tournament;
        }

        UiManager.instance.ShowPaytable(layout, 0, false);
        
        CloseButtonOnClick();
    }

    public void ForceCrash()
    {
        GameObject g = null;
        g.transform.localPosition = transform.localPosition;
    }

    IEnumerator ForceCrashOOM()
    {
        Debug.Log("ForceCrashOOM");
        StringBuilder sb = new StringBuilder();
        List<string> l = new List<string>();
        for (int i = 0; i < int.MaxValue; ++i)
        {
            Debug.Log(i);
            if (i % 10 == 0)
                yield return 1;
            try 
            {
                sb.AppendFormat("!! {0},{1},{2},{3} !!\n", i, i*2, Mathf.Pow(i, 2), int.MaxValue - i);
                l.Add(sb.ToString());
            }
            catch
            {
                Debug.Log("ForceCrashOOM .... BOOOM!!");
            }
        }
    }

    public void ForceCrashWorker(int i)
    {
        ForceCrashWorker(i++);
    }

    public void OnPDCVButtonPressed()
    {
        Debug.LogWarning("OptionsScreen.OnPDCVButtonPressed: PDCV flow is disabled, so nothing to do.");
    }
    
    void IncreaseLevel()
    {
        // Adds exactly the experience that the view shows as still needed for the next level, then
        // hides the window.
        double nextExp = ExpManager.instance._nextExpAmountView;
        Brain.instance._xp.AddExperienceRaw(nextExp, true);
        Hide();
    }

    void IncreaseLevel5()
    {
        // Reads _nextExpAmountView again before each of the five calls instead of reusing a single
        // value.
        Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
        Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
        Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
        Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
        Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
        Hide();
    }

    void ToggleDynamicTuningMsg()
    {
    }

    public void IncreaseVipLevel()
    {
        // A null view is treated as the no-vip case, and the method returns without touching the
        // model.
        if (VipManagerView.instance == null)
        {
            // vip manager view is null, so user is in no-vip experiment.
            Debug.LogWarning("VipManagerView is null. Most probably that user is on no-vip experiment. So nothing will happen.");
            return;
        }

        VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;

        int pointsInCurrentLevel = vipManagerModel.GetCurrentPointsForLevel();
        int pointsForNextLevel = vipManagerModel.GetPointsForNextLevel();
        // Adds the gap to the next level without a multiplier. For example, 300 points for the
        // next level minus 120 in the current one gives 180, stamped with the model's _now.
        int pointsRequired = pointsForNextLevel - pointsInCurrentLevel;

		DateTime now = vipManagerModel._now;
		vipManagerModel.AddPointsNoMult(pointsRequired, TrackingEventSub2.none, now, false);
    }

    public void BuyCoinPack()
    {
        // Buys the last entry of _packageData, so the array must hold at least one package.
        IAPManager.instance.PurchaseWithoutConsume(IAPManager.instance._packageData[IAPManager.instance._packageData.Length - 1].sku);
    }

    public void ForceCloudSync()
    {
        StartCoroutine(ForceCloudSyncCor());
    }

    IEnumerator ForceCloudSyncCor()
    {
        string url = string.Format("http://admin.example/admin/forceCloudSync?guid={0}", DataPersister.instance._data.guid);
        WWW req = new WWW(url);
        // Waits for the request to finish. It then logs the URL, response text and error, and
        // saves whatever the outcome.
        yield return req;
        Debug.Log("ForceCloudSync: " + url + ", " + req.text + ", " + req.error);
        DataPersister.instance.SaveData(true, false);
    }

    void BuyPromoSku()
    {
        IAPManager.instance.PurchaseWithoutConsume("promo_34");
    }

    public void RestorePurchasesButtonPressed()
    {
        IAPManager.instance.RestorePurchases();
    }

    public void QuitButtonPressed()
    {
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.close.ToString(), cnt = 1 }, true);
        UiManager.instance.QuitButtonPressed();
    }

    public void FeedbackButtonPressed()
    {
        // Passes a null first context and "Options Screen" as the second.
        FeedbackButtonPressed(null, "Options Screen");
    }

    /// <summary>
    /// Opens the FAQ view, the same path FaqButtonPressed takes. SendFeedback is the method that
    /// opens a conversation.
    /// </summary>
    public static void FeedbackButtonPressed(string context1, string context2)
    {
        ShowFaq(context1, context2);
    }

    public void FaqButtonPressed()
    {
        ShowFaq("OptionsScreen", "Button");
    }

    public static void ShowFaq(string context1, string context2)
    {
        Debug.Log("OptionsScreen.ShowFaq");
        FCHelpshift.instance.onShowFAQsClick(context1, context2);
    }

    public void ReviewButtonPressed()
    {
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.rate.ToString(), cnt = 1 }, true);
        // The window is hidden immediately before the review screen opens. ForcePopUpReview
        // follows the same path but passes true instead of false.
        HideImmediately();
        UiManager.instance.ShowReviewScreen(false, 0f);
    }

    void ResetReview()
    {
        PersistedDataLog log = DataPersister.instance._log;
        // DateTime.MinValue and a zero interval clear the review timing; nothing is saved here.
        log.lastReviewAppTime = DateTime.MinValue;
        log.currentReviewAppInterval = 0;
    }

    void ForcePopUpReview()
    {
        HideImmediately();
        UiManager.instance.ShowReviewScreen(true, 0f);
    }

    static void ShowAlert(string title, string message)
    {
        EtceteraAndroid.showAlert(title, message, "OK");
    }

    public static void SendFeedback(string errorText = null, string extraText = null)
    {
        Debug.Log("OptionsScreen.SendFeedback (ask for help)");
        FCHelpshift.instance.ShowConversation(errorText, extraText);
    }

    /// <summary>
    /// The window is hidden first, then the data is reset, and finally the keys are reset through
    /// ResetKeys.
    /// </summary>
    void ResetData()
    {
        HideOrHideImmediately(true);
        UiManager.instance.ResetData(true, null);
        ResetKeys();
    }

    void FrenzyDev()
    {
    }

    void UpdateReelEditText()
    {
        // The label follows SlotMachine's _editReelMode and reads "Off" whenever no slot machine
        // exists.
        if (SlotMachine.instance != null && SlotMachine.instance._editReelMode)
        {
            _reelEditText.text = "Reel Edit: ON!";
        }
        else
        {
            _reelEditText.text = "Reel Edit: Off";
        }
    }

    void ReelEditDev()
    {
        // Without a slot machine the mode and its label are left as they are.
        if (SlotMachine.instance != null)
        {
            SlotMachine.instance.SetReelEditMode();
            UpdateReelEditText();
        }
    }

    void RunSimulator()
    {
    }

    /// <summary>
    /// The override applies to the next spin only. Hide runs even when no slot machine or model
    /// exists, so the button always closes the window.
    /// </summary>
    void ForceBonusGame()
    {
        if (SlotMachine.instance != null && SlotMachine.instance._model != null)
        {
            var o = new ForcedWinOverride();
            o._toWin = ForcedWinType.Bonus;
            SlotMachine.instance._model._nextSpinForcedWinOverride = o;
        }
        
        Hide();
    }

    void ForceBonusGameFullPath()
    {
        if (SlotMachine.instance != null && SlotMachine.instance._model != null)
        {
            var o = new ForcedWinOverride();
            o._toWin = ForcedWinType.Bonus;
            // The only difference from ForceBonusGame is _argInt set to 1.
            o._argInt = 1;
            SlotMachine.instance._model._nextSpinForcedWinOverride = o;
        }
        
        Hide();
    }

    void ForceScatters()
    {
        if (SlotMachine.instance != null && SlotMachine.instance._model != null)
        {
            var o = new ForcedWinOverride();
            o._toWin = ForcedWinType.Scatter;
            SlotMachine.instance._model._nextSpinForcedWinOverride = o;
        }
        
        Hide();
    }

    void ResetFreeSpins()
    {
        if (SlotMachine.instance != null)
        {
            SlotMachineModel m = SlotMachine.instance._model;
            // During a free-spin round one free spin is left; outside a round the count is left as
            // it is.
            if (m._isFreeSpinning)
                m._numFreeSpins = 1;
        }

        Hide();
    }

    void ResetPromoViewTimes()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        // A new empty dictionary drops every recorded promo view time. The log is not saved here.
        log.seenPromoLog = new Dictionary<string, DateTime>();
    }

    void SetPromoTestMode()
    {
        PromoManager._testMode = true;
        PromoManager.ResetCheckTime();
        DataPersister.instance.SaveData(true, false);
        Hide();
    }

    void AllowDailyBonus()
    {
        // Setting the next collection time to the current server time makes the gift collectable
        // now. lastDayPlayed also moves back one day, for example from the 10th to the 9th.
        DailyGiftController.instance._nextCollectionTime = ServerTimeManager.instance.GetServerTimeLocal(false);
        DataPersister.instance._data.lastDayPlayed = DataPersister.instance._data.lastDayPlayed.AddDays(-1);
    }

    void StickFreeSpins()
    {
        _nonAutoFreeSpin = true;
    }

    void SuperSecretGuidButton()
    {
        // The counter starts at 0 in Start, so the 31st press is the first to open the composer,
        // and every press after that opens it again. The subject carries the player's guid.
        _superSecretGuidButtonCounter++;
        if (_superSecretGuidButtonCounter > 30)
        {
            string to = "support@mail.example";
            string subject = "guid: " + DataPersister.instance._data.guid;
            string body = "9876554321.  ALL HAIL MAGIC BONUS CASINO!  EVEN MORE SLOTTIER THAN SLOTS VACATION!";
            SocialNetworkFacebook.SetPortraitEnabled();
            EtceteraAndroid.showEmailComposer(to, subject, body, false);
        }
    }

    void ReplayLatestBoard()
    {
        // Sets the replay trigger on the symbol collection model and closes the window.
        SlotMachine.instance._symbolCollectionManager._model._replayTrigger = true;
        Hide();
    }

    void ForceBonusSymbolOn3rdReel()
    {
        if (SlotMachine.instance != null && SlotMachine.instance._symbolCollectionManager != null)
        {
            var o = new ForcedWinOverride();
            // Stores the BonusSymbolOnMidReel override for the next spin.
            o._toWin = ForcedWinType.BonusSymbolOnMidReel;
            SlotMachine.instance._model._nextSpinForcedWinOverride = o;
        }
        
        Hide();
    }

    /// <summary>
    /// Each PeterPan method first sets a forced move type on the running mini game (PickX sets
    /// _testJackpotGame instead) and then forces the bonus game, so the next spin enters it.
    /// </summary>
    void PeterPanChests()
    {
        if (PeterPanMiniGame.instance != null)
        {
            PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.TREASURE_BONUS;
        }
        ForceBonusGame();
    }

    void PeterPanExtraMove()
    {
        if (PeterPanMiniGame.instance != null)
        {
            PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.EXTRA_MOVE;
        }
        ForceBonusGame();
    }

    void PeterPanWheel()
    {
        if (PeterPanMiniGame.instance != null)
        {
            PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.COLLECT_CANNON_BALLS;
        }
        ForceBonusGame();
    }

    void PeterPanPachinko()
    {
        if (PeterPanMiniGame.instance != null)
        {
            PeterPanMiniGame.instance._dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.FREE_SPINS;
        }
        ForceBonusGame();
    }

    void PeterPanPickX()
    {
        if (PeterPanMiniGame.instance != null)
        {
            PeterPanMiniGame.instance._testJackpotGame = true;
        }
        ForceBonusGame();
    }

    void ZeusMidWin()
    {
        // The three Zeus methods differ only in the ForcedWinType they pass.
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.BigWinOver10;
        ForceWin(o);
    }

    void ZeusBigWin()
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.BigWinOver25;
        ForceWin(o);
    }

    void ZeusHugeWin()
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.BigWinOver50;
        ForceWin(o);
    }

    void AllMidReelWild()
    {
        AllReelIs(2, SymbolValue.Hi_Wild);
    }

    void AllReelWithMid7()
    {
        AllReelIs(-1, SymbolValue.Mid7);
    }

    /// <summary>
    /// The reel index goes into _argInt and the symbol into _argSymbolValue; the callers here pass
    /// 2 and -1.
    /// </summary>
    void AllReelIs(int reelId, SymbolValue symbol)
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.AllSymbolsOnReelAre;
        o._argSymbolValue = symbol;
        o._argInt = reelId;
        ForceWin(o);
    }

    void ArthurWinWithArthur()
    {
        // Produces the same override as WinWithMid3.
        WinWithSymbol(SymbolValue.Mid3);
    }

    void ArthurWinWithLady()
    {
        WinWithSymbol(SymbolValue.Mid2);
    }

    void WinWithMid7()
    {
        WinWithSymbol(SymbolValue.Mid7);
    }

    void WinWithMid6()
    {
        WinWithSymbol(SymbolValue.Mid6);
    }

    void WinWithMid5()
    {
        WinWithSymbol(SymbolValue.Mid5);
    }

    void WinWithMid4()
    {
        WinWithSymbol(SymbolValue.Mid4);
    }

    void WinWithMid3()
    {
        WinWithSymbol(SymbolValue.Mid3);
    }

    void WinWithMid2()
    {
        WinWithSymbol(SymbolValue.Mid2);
    }

    void WinWithMid1()
    {
        WinWithSymbol(SymbolValue.Mid1);
    }

    void WinWithLow7()
    {
        WinWithSymbol(SymbolValue.Low7);
    }

    void WinWithLow6()
    {
        WinWithSymbol(SymbolValue.Low6);
    }
    void WinWithLow5()
    {
        WinWithSymbol(SymbolValue.Low5);
    }
    void WinWithLow4()
    {
        WinWithSymbol(SymbolValue.Low4);
    }
    void WinWithLow3()
    {
        WinWithSymbol(SymbolValue.Low3);
    }
    void WinWithLow2()
    {
        WinWithSymbol(SymbolValue.Low2);
    }
    void WinWithLow1()
    {
        WinWithSymbol(SymbolValue.Low1);
    }

    /// <summary>
    /// Every WinWith* wrapper above feeds one SymbolValue into a WinWithSymbol override.
    /// </summary>
    void WinWithSymbol(SymbolValue sym)
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.WinWithSymbol;
        o._argSymbolValue = sym;
        ForceWin(o);
    }

    void ScatterWinWithMid7()
    {
        ScatterWinWithSymbol(SymbolValue.Mid7);
    }

    void ScatterWinWithMid6()
    {
        ScatterWinWithSymbol(SymbolValue.Mid6);
    }

    void ScatterWinWithMid5()
    {
        ScatterWinWithSymbol(SymbolValue.Mid5);
    }

    void ScatterWinWithMid4()
    {
        ScatterWinWithSymbol(SymbolValue.Mid4);
    }

    void ScatterWinWithMid3()
    {
        ScatterWinWithSymbol(SymbolValue.Mid3);
    }

    void ScatterWinWithMid2()
    {
        ScatterWinWithSymbol(SymbolValue.Mid2);
    }

    void ScatterWinWithMid1()
    {
        ScatterWinWithSymbol(SymbolValue.Mid1);
    }

    void ScatterWinWithLow7()
    {
        ScatterWinWithSymbol(SymbolValue.Low7);
    }

    void ScatterWinWithLow6()
    {
        ScatterWinWithSymbol(SymbolValue.Low6);
    }
    void ScatterWinWithLow5()
    {
        ScatterWinWithSymbol(SymbolValue.Low5);
    }
    void ScatterWinWithLow4()
    {
        ScatterWinWithSymbol(SymbolValue.Low4);
    }
    void ScatterWinWithLow3()
    {
        ScatterWinWithSymbol(SymbolValue.Low3);
    }
    void ScatterWinWithLow2()
    {
        ScatterWinWithSymbol(SymbolValue.Low2);
    }
    void ScatterWinWithLow1()
    {
        ScatterWinWithSymbol(SymbolValue.Low1);
    }

    /// <summary>
    /// The ScatterWinWith* wrappers follow the same pattern with a ScatterWinWithSymbol override.
    /// </summary>
    void ScatterWinWithSymbol(SymbolValue sym)
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.ScatterWinWithSymbol;
        o._argSymbolValue = sym;
        ForceWin(o);
    }


    void WinWithScatter2X()
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.ScattersCount;
        // The scatter count goes into _argInt.
        o._argInt = 2;
        ForceWin(o);
    }

    void WinOver2()
    {
        WinOverX(2);
    }

    void WinOverX(int winWager)
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.WinOverX;
        // The threshold goes into _argInt; the only caller passes 2.
        o._argInt = winWager;
        ForceWin(o);
    }

    void WinWithWildsCount1()
    {
        WinWithWildsCount(1);
    }

    void WinWithWildsCount2()
    {
        WinWithWildsCount(2);
    }

    void WinWithWildsCount3()
    {
        WinWithWildsCount(3);
    }

    void WinWithWildsCount(int count)
    {
        var o = new ForcedWinOverride();
        o._toWin = ForcedWinType.WinWithWildsCount;
        // The wild count goes into _argInt; callers pass 1, 2 or 3.
        o._argInt = count;
        ForceWin(o);
    }

    /// <summary>
    /// This is the shared end of the forced-win buttons. The model holds a single pending override,
    /// so the last press before a spin wins: WinWithMid7 followed by ForceScatters leaves only the
    /// scatter override. Hide runs even without a slot machine.
    /// </summary>
    void ForceWin(ForcedWinOverride win)
    {
        if (SlotMachine.instance != null && SlotMachine.instance._model != null)
        {
            SlotMachineModel m = SlotMachine.instance._model;
            m._nextSpinForcedWinOverride = win;
        }
        Hide();
    }

    void AddKeys()
    {
        if (Brain.instance._keyManager != null)
        {
            // Always adds five keys when a key manager exists; the window hides either way.
            int numkeys = 5;
            Brain.instance._keyManager.AddKeys(numkeys, true);
        }
        Hide();
    }

    void ResetKeys()
    {
        if (Brain.instance._keyManager != null)
        {
            Brain.instance._keyManager.ResetKeys();
        }
        Hide();
    }

    public void FacebookButtonPressed()
    {
        // Players not yet connected get a tracking event, then a connect request tagged "options",
        // and the window hides. Players already connected only see a dialog, and the window stays
        // open.
        if (!SocialNetworkFacebook._loggedIn)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.facebook.ToString(), sub6 = TrackingEventSub6.click.ToString(), cnt = 1 }, true);
            LobbyBottomBar.instance.ConnectToFB("options");
            HideOrHideImmediately(true);
        }
        else
        {
            UiManager.instance.ShowGenericDialog("Facebook", "You are already connected to Facebook", null, "Okay!", string.Empty);
        }
    }

    public void EmailFriendButtonPressed()
    {
        HideOrHideImmediately(true);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.email.ToString(), cnt = 1 }, true);
        InviteFriends.EmailFriendButtonPressed();
    }


    public void TextFriendButtonPressed()
    {
        HideOrHideImmediately(true);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.sms.ToString(), cnt = 1 }, true);
        InviteFriends.TextFriendButtonPressed();
    }

    void MusicTogglePressed(bool status)
    {
        DataPersister.instance._data.music = status;
        // Fading out here and fading back in at the end brackets the switch of music source.
        MusicController.instance.FadeMusic(0f, false, 0f, 0);
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, status, true);
        if (status)
        {
            // Choosing a source when turned on: a classic game without lights, or MissionControl,
            // plays the first music. Otherwise theme music plays if the machine has any, and a
            // lights game with no theme music plays the ambience. For example, a lights game
            // without theme music ends in the ambience branch.
            if ((GameSettings.instance._isClassic && !GameSettings.instance._isLights) || UiManager.instance._parentState == UiState.MissionControl)
            {
                UiManager.instance.PlayFirstMusic();
            }
            else if (SlotMachine.instance._themeConfig != null && SlotMachine.instance._themeConfig._music != null)
            {
                MusicController.instance.PlayMusic(0f, false);
            }
            else if (GameSettings.instance._isLights)
            {
                MusicController.instance.Play(AudioPlayer.instance._globalAudio._inGameAmbience, false, 0f, 100, 0.25f);
            }
        }
        MusicController.instance.FadeMusic(0f, true, 0f, 0);

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings) { sub2 = TrackingEventSub2.music, sub6 = status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString(), cnt = 1 }, true);
    }

    void SoundTogglePressed(bool status)
    {
        DataPersister.instance._data.sounds = status;
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, status, true);
        if (status)
        {
            // The click plays only when sound is turned on, after the group is enabled, so it can
            // be heard.
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings) { sub2 = TrackingEventSub2.sound, sub6 = status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString(), cnt = 1 }, true);
    }

    void NotificationsTogglePressed(bool status)
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        // The choice is stored only if a log exists, but the tracking event is uploaded either
        // way.
        if (log != null)
        {
            log.notifications = status;
        }

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings) { sub2 = TrackingEventSub2.notification, sub6 = status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString(), cnt = 1 }, true);
    }
}
