/*
 * Shows one tournament entry in the side bar and serves both the collapsed and the expanded node
 * prefabs. SetData fills the labels and starts a theme icon download and a countdown. UpdateState
 * then sets the lock, highlight and expiry state, asking the side bar to remove the node when its
 * time is up. The enter button checks several lobby conditions, then joins at once if the theme is
 * on disk or downloads it first. The static _downloadingTheme flag and UILobby's
 * _themeIsDownloading stop other nodes from entering while a download runs. Joining sets
 * TournamentDataManager._data, loads the slot machine and then raises the bet to the tournament
 * minimum.
 */
using FC;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Debug = FC.Debug;

public class TournamentSideBarNode : MonoBehaviour
{
    public TextBoxProxy _themeName;
    public TextBoxProxy _prizePool;
    public TextBoxProxy _timeLeftText;
    public TextBoxProxy _userCount;
    public TextBoxProxy _unlockLevel;
    public TextBoxProxy _downloadStatusText;

    public RectTransform _justStartedTag;

    public Image _bgImage;
    public Sprite _justStartedBg;
    public Sprite _normalBg;

    public RawImage _themeImage;
    public Button _enterButton;
    public Image _enterButtonImage;

    public RectTransform _lockedArea;

    public Tournament _data;
    CountdownTimer _timeLeft;
    bool _updatingTimer;

    static bool _downloadingTheme = false; // only allow 1 theme download at a time
    public bool _justStarted = false;

    SlotMachineLobbyConfig _config;

    void Awake()
    {
        // Each node gets its own countdown, which writes into _timeLeftText when that field is
        // assigned.
        _timeLeft = gameObject.AddComponent<CountdownTimer>();
        if (_timeLeftText != null)
        {
            _timeLeft._timerText = _timeLeftText;
        }
    }

    public void SetData(Tournament tourny)
    {
        _data = tourny;

        // Icon
        FCQuadSpriteDownload t = GetComponent<FCQuadSpriteDownload>();
        // The download component is added once and reused, so repeated SetData calls from side bar
        // updates don't stack components.
        if (t == null)
        {
            t = gameObject.AddComponent<FCQuadSpriteDownload>();
            t._image = _themeImage;
        }
        t.DownloadAndReplaceInternalTextureCacheToDisk(TournamentDataManagerModel.IconFilenameForTheme(_data.theme), DownloadRequestSource.TournamentsLobby);

        // Prize Pool
        var pp = tourny.prizePool.ToString("N0");
        // Slots vacation shows the full grouped prize pool; otherwise the short notation replaces
        // it.
        if (!GameSettings.instance._isSlotsVacation)
        {
            pp = HelperMethods.ConvertToShortNumberNotation3((float)tourny.prizePool);
        }
        _prizePool.text = "<sprite=0>" + pp;

        // Unlock Level
        int lockLevel = tourny.GetLockLevel();
        _unlockLevel.text = "level " + lockLevel;

        // Locked Area
        if (!IsUnlocked())
        {
            // SetData only switches to the locked state here; UpdateState below sets the locked
            // area either way.
            SetEnterButtonStatus(false);
            _lockedArea.gameObject.SetActive(true);
        }

        // Theme name
        if (_themeName != null)
        {
            _themeName.text = string.IsNullOrEmpty(tourny.displayName) ? SlotMachineThemeConfig.GetThemeNameFromId (tourny.name) : tourny.displayName;
        }

        // User count
        if (_userCount != null)
        {
            _userCount.text = tourny.numPlayers.ToString("N0");
        }

        if (!_justStarted) //since it may have been set when the coroutine for url image stuff finished
        {
            _bgImage.sprite = _normalBg;
        }
        
        StartTimer();
        _updatingTimer = true;
        UpdateState();
    }

    private void UpdateState()
    {
        _lockedArea.gameObject.SetActive(!IsUnlocked());
        if (IsUnlocked() == true && !IsDownloadingTheme())
        {
            SetEnterButtonStatus(true);
        }
        
        if (_timeLeft != null && _timeLeft.AlreadyStarted() && _updatingTimer)
        {
            // percent is one minus the timer's PercentComplete. An unlocked node gets the
            // just-started tag at 0.25 or below, loses it at 0.25 or above, and expires at 1.0 or
            // more; for example, PercentComplete 0.9 gives 0.1 and the tag.
            var percent = 1.0f - _timeLeft.PercentComplete();

            if (IsUnlocked() && (percent <= 0.25f) && !_justStarted)
            {
                _justStartedTag.gameObject.SetActive(true);
                _bgImage.sprite = _justStartedBg;
                _justStarted = true;
            }
            else if (percent >= 0.25 && _justStarted)
            {
                _justStartedTag.gameObject.SetActive(false);
                _bgImage.sprite = _normalBg;
                _justStarted = false;
            }

            // if it's time to expire
            if (percent >= 1.0f)
            {
                if (_timeLeftText != null)
                {
                    _timeLeft.StopTimer();
                }
                
                // Setting _updatingTimer false stops these checks and blocks joining in
                // ThemeDoneDownloading; DestroyNode removes this tournament from both side bar
                // views.
                _updatingTimer = false;
                SetEnterButtonStatus(false);

                TournamentDataManager.instance._needTournamentsRefresh = true;
                TournamentLobbySideBar.instance.DestroyNode(_data.key);
            }
        }
    }

    void SetEnterButtonStatus(bool active)
    {
        if(_enterButton != null)
        {
            _enterButton.gameObject.SetActive(active);
            _enterButtonImage.gameObject.SetActive(active);
        }
    }

    public void Refresh()
    {
        if (_themeName != null)
        {
            _themeName.text = _themeName.text;
        }
        if (_prizePool != null)
        {
            _prizePool.text = _prizePool.text;
        }
        if (_timeLeftText != null)
        {
            _timeLeftText.text = _timeLeftText.text;
        }
        if (_userCount != null)
        {
            _userCount.text = _userCount.text;
        }
        if (_unlockLevel != null)
        {
            _unlockLevel.text = _unlockLevel.text;
        }
        if (_downloadStatusText != null)
        {
            _downloadStatusText.text = _downloadStatusText.text;
        }
    }

    bool IsUnlocked()
    {
        // The node is locked when the tournament's lock level exceeds the player's XP level: a
        // level 10 tournament with a level 9 player stays locked. No data also counts as locked.
        return (_data != null) && (_data.GetLockLevel() <= (int)DataPersister.instance._data.xpLevel);
    }

    public void StartTimer()
    {
        if (_data != null)
        {
            _timeLeft.StartTimer(_data.startTime, _data.endTime);
        }
    }

    public void EnterButtonClicked()
    {
        // The bar is locked during the attempt and stays locked only when EnterTheme reports an
        // immediate join; otherwise it is unlocked again.
        TournamentLobbySideBar.instance._locked = true;
        TournamentLobbySideBar.instance._locked = EnterTheme();
    }

    public bool EnterTheme()
    {
        if (!CanEnterTheme()) return false; // ignore if waiting for another theme to download

        var config = UiManager.instance.GetThemeConfig(_data.theme);
        if (config != null)
        {
            // Entry is refused while a tournament is already set in TournamentDataManager._data.
            if (TournamentDataManager._data != null)
            {
                Debug.LogError("Tournament data is currently set!");
                return false;
            }
            
            _config = config;

            // if theme is already downloaded, start
            if (DownloadManager.instance.IsThemeDownloaded(_data.theme) || !config._Download)
            {
                // Themes whose config has _Download off also join immediately, with no request
                // passed to the completion handler.
                ThemeDoneDownloading(null);
                return true;
            }
            else
            {
                if (_downloadingTheme) return false;

                // Progress, failure and completion each get their own callback; completion goes
                // through ThemeDoneDownloading, which then tries to join.
                DownloadRequestCallbackGroup cbg = new DownloadRequestCallbackGroup();
                cbg._successCb = ThemeDoneDownloading;
                cbg._statusCb = DownloadStatus;
                cbg._errorCb = ThemeErrorDownloading;
                
                DownloadManager.instance.DownloadTheme(config._id, DownloadRequestSource.TournamentsLobby, cbg);
                // Hiding the enter button and setting both download flags stop any node from
                // entering until the download finishes or fails.
                SetEnterButtonStatus(false);
                _downloadingTheme = true;
                UILobby.instance._themeIsDownloading = true;
            }
        }
        else
        {
            Debug.LogError("Theme config not found! " + _data.key);
            return false;
        }

        return false;
    }

    void DownloadStatus(int status)
    {
        // Callbacks can arrive after the node is destroyed; Unity's overloaded == makes this ==
        // null true for a destroyed object, so they return early.
        if (this == null || this.gameObject == null || _data == null) return;

        if(_downloadStatusText != null)
        {
            _downloadStatusText.gameObject.SetActive(true);
            _downloadStatusText.text = string.Format("Downloading: {0}%", status);
        }
    }

    void ThemeErrorDownloading(DownloadRequest req)
    {
        if (this == null || this.gameObject == null || _data == null) return;
        
        // Failure clears both download flags so any node may try again; this node's enter button
        // stays hidden until UpdateState shows it.
        _downloadingTheme = false;
        UILobby.instance._themeIsDownloading = false;

        if (_downloadStatusText != null)
        {
            _downloadStatusText.gameObject.SetActive(true);
            _downloadStatusText.text = "Error";
        }
    }
    
    bool ThemeDoneDownloading(DownloadRequest req)
    {
        if (this == null || this.gameObject == null || _data == null) return true; // node was destroyed
        
        // The flags are cleared before CanEnterTheme below, which would otherwise refuse because
        // of this node's own download.
        _downloadingTheme = false;
        UILobby.instance._themeIsDownloading = false;
        
        SetEnterButtonStatus(true);

        if (_downloadStatusText != null)
        {
            _downloadStatusText.gameObject.SetActive(false);
        }

        // Joining also needs the timer still running; an expired node only shows its button again.
        if (_updatingTimer && UiManager.instance.ShouldLoadSlotMachine() && CanEnterTheme())
        {
            DataPersister.instance._log.playedTournament = true;

            // The previous response is dropped before the new tournament is set and its first
            // score is posted.
            TournamentDataManager.instance._response = null;
            TournamentDataManager._data = _data;

            Debug.Log("TournamentSideBarNode: Joining tournament: " + _data.key);
            TournamentDataManager.instance.PostFirstScore();

            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.start,
                sub3 = _data.theme,
                val = 1,
            }, true);

            UiManager.instance.HideLobbyAndLoadSlotMachine(_config, false, true);
            UILobby.instance._lastThemeIndex = -1;

            StartCoroutine(SetBetForTournament());
        }

        return true;
    }

    IEnumerator SetBetForTournament()
    {
        // Waits one frame at a time until the slot machine reports its theme loaded and the
        // tournament data is set.
        while(SlotMachine.instance._themeLoaded == false || TournamentDataManager.instance == null || TournamentDataManager._data == null)
        {
            yield return 1;
        }

        int minBet = TournamentDataManager.instance.GetMinBetIndex();
        int currentBet = SlotMachine.instance._model._currentBetAmountIndex;

        // Raises the bet by the index difference, so a minimum of 5 with a current index of 2
        // changes it by 3. A negative minimum, or a current bet already at or above it, leaves the
        // bet alone.
        if (minBet >= 0 && minBet > currentBet)
        {
            SlotMachine.instance.ChangeBetIndex(minBet - currentBet);
        }
    }

    bool CanEnterTheme()
    {
        // Any one of these blocks entry: a node download, the lobby refusing to be left, this node
        // being inactive, a locked lobby, an open full-screen window, a state transition, or
        // another theme downloading. Each flag's state is logged.
        if (_downloadingTheme ||
            !UiManager.instance.CanLeaveLobby() || 
            !this.gameObject.activeInHierarchy ||
            UILobby.instance._locked ||
            UiManager.instance._currentFullScreenWindow != null ||
            UiManager.instance._inStateTransition ||
            UILobby.instance._themeIsDownloading)
        {
            Debug.Log("--------- 1 TournamentSideBarNode waiting: " + _downloadingTheme +
               " / leave: " + UiManager.instance.CanLeaveLobby() +
               " / in trans: " + UiManager.instance._inStateTransition +
               " / seeking: " + UILobby.instance._locked + 
               " / _currentFullScreenWindow: " + (UiManager.instance._currentFullScreenWindow != null) +
               " / another theme downloading: " + UILobby.instance._themeIsDownloading
               );

            return false;
        }
        return true;
    }

    public bool IsDownloadingTheme()
    {
        // A theme already on disk clears the shared flag, so UpdateState can show the enter button
        // again.
        if (DownloadManager.instance.IsThemeDownloaded(_data.theme))
            _downloadingTheme = false;
        return _downloadingTheme;
    }
}
