/*
 * Drives the lobby VIP badge and progress bar, and is the entry point for the main VIP window and
 * the four VIP popups. Start caches the model, subscribes to level-up and points-changed events,
 * and tracks the lobby bottom bar so the badge refreshes only while it is visible. The
 * level-indexed getters read per-level settings from GameSettings and fall back to level 0 or
 * white when the level is out of range. Every popup goes through ShowVipPopUp. It loads the popup
 * prefab asynchronously when a full-screen window may be shown; otherwise it adds a retry of
 * itself to the current full-screen window's close callbacks.
 */
using UnityEngine;

// Really basic view for the VIP status in the lobby.
public class VipManagerView : MonoBehaviour
{
    // Badge in the lobby
    public UnityEngine.UI.Image _vipLobbyImage;
    /// <summary>
    /// Progress is drawn by changing this image's width, not a fill amount.
    /// </summary>
    public UnityEngine.UI.Image _progressBar;
    public UnityEngine.UI.Image _progressBarBackground;

    public TextBoxProxy _progressBarText;

    public Canvas _canvas;

    /// <summary>
    /// False while the bottom bar is hidden, which makes UpdateVipStatusBadge return early. Showing
    /// the bar again triggers a catch-up refresh.
    /// </summary>
    bool _badgeShown;

    /// <summary>
    /// The bar's width at Start counts as 100%.
    /// </summary>
    float _progressBarFilledLength;

    VipManagerModel _model;

    // Static instance used by other classes
    public static VipManagerView instance;

    // Use this for initialization
    void Start()
    {
        _model = Brain.instance._vipManagerModel;
        // Each level-up shows the popup with the number of levels gained and asks the lobby, if
        // one exists, to re-evaluate its locked features.
        _model._onVipLevelUp += (int levelDiff) => {
            ShowVipLevelUpPopUp(levelDiff);
            // Lobby might be refreshed, so we want to unlock
            // any locked features
            if (UILobby.instance != null)
                UILobby.instance.ResetLockedStatus();
        };

        // For some reason this will sometimes not be set automatically, so
        // we will set it here just to make sure
        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }

        // Store this away
        if (_progressBar != null)
        {
            _progressBarFilledLength = _progressBar.rectTransform.sizeDelta.x;
        }

        _badgeShown = true;

        LobbyBottomBar.instance._onHideComplete += OnBottomBarHideComplete;
        LobbyBottomBar.instance._onShowComplete += OnBottomBarShowComplete;

        UpdateVipStatusBadge();
        // Subscribed only after the first manual refresh, so the badge is already correct before
        // any change arrives.
        _model._onVipPointsAmountChanged += UpdateVipStatusBadge;

        // Static instance, so we can use it without needing a GameObject
        instance = this;
    }

    /// <summary>
    /// Skips the full-screen-state check that OpenVipWindow applies to badge clicks.
    /// </summary>
    public void ForceOpenVipWindow()
    {
        ShowVipMainWindow();
    }

    public void OpenVipWindow(bool fromLobbyBadge = false)
    {
        if (fromLobbyBadge)
        {
            //We can't open the window from the badge button when we are supposed to show a fullscreenwindow
            if (UiManager.instance._state == UiState.FullScreenWindow)
                return;

            // Makes the main window's opening animation start from the badge.
            FullScreenWindow._sExpandFromPosition = _vipLobbyImage.transform;
        }

        ShowVipMainWindow();
    }

    public void OnBottomBarHideComplete()
    {
        _badgeShown = false;
    }

    public void OnBottomBarShowComplete()
    {
        _badgeShown = true;
        UpdateVipStatusBadge();
    }

    /// <summary>
    /// Example: 30 of 120 points toward the next level gives a ratio of 0.25, a bar at a quarter of
    /// the full width (or the minimum fill if larger), and the label "25%".
    /// </summary>
    public void UpdateVipStatusBadge()
    {
        if (!_badgeShown)
            return;

        int level = _model.GetCurrentLevel();

        _vipLobbyImage.sprite = GetBigSpriteForVipLevel(level);

        // At max level the bar is drawn full and labelled "Max" instead of using a ratio.
        if (level == _model.GetMaxLevel() && _progressBar != null && _progressBarText != null)
        {
            _progressBar.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength, _progressBar.rectTransform.sizeDelta.y);
            _progressBarText.text = "Max";
        }
        else
        {
            float percentToNextLevel = (float)_model.GetCurrentPointsForLevel() / (float)_model.GetPointsForNextLevel();
            if (_progressBar != null)
            {
                float width = GetVIPProgressBarWidth(_progressBarFilledLength, percentToNextLevel);
                _progressBar.rectTransform.sizeDelta = new Vector2(width, _progressBar.rectTransform.sizeDelta.y);
            }

            if (_progressBarText != null)
            {
                _progressBarText.text = GetVIPProgressPercentage(percentToNextLevel);
            }
        }
    }

    /// <summary>
    /// Never draws less than the configured minimum fraction. Example: full width 200, minimum 0.05
    /// and ratio 0.01 give a target of 2, which is below 10, so 10 is returned.
    /// </summary>
    public float GetVIPProgressBarWidth(float filledWidth, float percentToNextLevel)
    {
        float targetWidth = percentToNextLevel * filledWidth;
        float minMeterFill = GameSettings.instance.minVipProgressBarFill;
        return (targetWidth < filledWidth * minMeterFill) ? filledWidth * minMeterFill : targetWidth;
    }

    /// <summary>
    /// The label never reads 100% below the next level and never reads 0% once progress exists.
    /// Example: 0.995 gives "99%", 0.004 gives "1%", exactly 0 gives "0%", and 0.5 gives "50%".
    /// </summary>
    public string GetVIPProgressPercentage(float percentToNextLevel)
    {
        if (percentToNextLevel > 0.99f)
        {
            return "99%";
        }

        if (percentToNextLevel < 0.01f && percentToNextLevel > 0.0f)
        {
            return "1%";
        }

        return Mathf.RoundToInt(percentToNextLevel * 100.0f).ToString("N0") + "%";
    }

    public Sprite GetBorderSprite(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] vipSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < vipSettings.Length)
        {
            return vipSettings[level]._border;
        }

        FC.Debug.LogWarning("VipManagerView.GetBorderSprite: " + level + " is not a valid level!");
        // For out-of-range levels the sprite getters fall back to the level 0 entry, while the
        // color getters return white.
        return vipSettings[0]._border;
    }

    public Color GetColorForLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] vipSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < vipSettings.Length)
        {
            return vipSettings[level]._color;
        }

        FC.Debug.LogWarning("VipManagerView.GetColorForSprite: " + level + " is not a valid level!");
        return Color.white;
    }

    public Color GetTextColorForLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] vipSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < vipSettings.Length)
        {
            return vipSettings[level]._textColor;
        }

        FC.Debug.LogWarning("VipManagerView.GetTextColorForSprite: " + level + " is not a valid level!");
        return Color.white;
    }

    public string GetTextColorHexForLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] vipSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < vipSettings.Length)
        {
            Color color = vipSettings[level]._textColor;

            // Builds an RRGGBB string with no alpha. Example: a channel of 0.2 becomes 51, which
            // is "33".
            string hex = Mathf.RoundToInt(255 * color.r).ToString("X2") + Mathf.RoundToInt(255 * color.g).ToString("X2")
                         + Mathf.RoundToInt(255 * color.b).ToString("X2");
            return hex;
        }

        FC.Debug.LogWarning("VipManagerView.GetTextColorForSprite: " + level + " is not a valid level!");
        return "FFFFFF";
    }

    public Sprite GetBigSpriteForVipLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] vipSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < vipSettings.Length)
        {
            return vipSettings[level]._badge;
        }

        FC.Debug.LogWarning("VipManagerView.GetBigSpriteForVipLevel: " + level + " is not a valid level!");
        return vipSettings[0]._badge;
    }

    public Sprite GetSmallSpriteForVipLevel(int level)
    {
        PrefabFootprintConfig.VipLevelSettings[] vipSettings = GameSettings.instance._footprint._vipLevelSettings;
        if (level >= 0 && level < vipSettings.Length)
        {
            return vipSettings[level]._badgeSmall;
        }

        FC.Debug.LogWarning("VipManagerView.GetBigSpriteForVipLevel: " + level + " is not a valid level!");
        return vipSettings[0]._badgeSmall;
    }

    public void ShowVipMainWindow()
    {
        // Loads the main window only if none exists and UiManager allows a full-screen window.
        // Unlike the popups, nothing is queued when it refuses.
        if (VipMainWindow.instance == null && UiManager.instance.TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.vipMain, true, null, null, false);
        }
    }

    public void AnimateVipPoints()
    {
        if (!GameSettings.instance._isClassic)
        {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.VIPPoints), 0.0f, 1.0f, null, null, 0.0f, 1.0f, 0.0f, null, AudioPlayer.SoundGroup.Important, 0.0f);
        }
    }

    ///////////////////////////////
    // POPUP FUNCTIONS
    ///////////////////////////////

    // SLOT
    public void ShowVipLevelUpPopUp(int levels)
    {
        // The retry lambda captures the same level count, so a deferred popup shows the original
        // number of levels.
        ShowVipPopUp(() => ShowVipLevelUpPopUp(levels), (VipPopUpWindow popUp) => {
            popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.LEVEL_UP, levels);
        });
    }

    // LOBBY
    public void ShowGainVipPointsPopUp()
    {
        ShowVipPopUp(ShowGainVipPointsPopUp, (VipPopUpWindow popUp) => {
            // A fixed 100 points is both displayed and granted. It is added without the VIP
            // multiplier, after the popup has been configured.
            int pointsArg = 100;
            popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.GAIN_POINTS, pointsArg);
            _model.AddPointsNoMult(pointsArg, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow(false), false);
        });
    }

    // LOBBY / FB
    public void ShowFacebookSyncPopUp()
    {
        ShowVipPopUp(ShowFacebookSyncPopUp, (VipPopUpWindow popUp) => {
            popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.FACEBOOK_CONNECT);
        });
    }

    //////////////////////////////////////
    //////////////////////////////////////
    // SLOT / LOBBY
    public void ShowDecayWarningPopup()
    {
        ShowVipPopUp(ShowDecayWarningPopup, (VipPopUpWindow popUp) => {
            popUp.SetVipPopUp(VipPopUpWindow.VipPopUpType.DECAY_WARNING);
            // Records the local time the decay warning was shown, and only once the popup actually
            // loaded.
            DataPersister.instance._log.lastVipDecayShown = System.DateTime.Now;
        });
    }
    //////////////////////////////////////
    //////////////////////////////////////

    // SLOT / LOBBY
    private void ShowVipPopUp(System.Action callBack, System.Action<VipPopUpWindow> onInstantiated)
    {
        // The first delegate configures the loaded popup. The second receives the asset and, if
        // another full-screen window has taken the state by then, queues the retry and returns
        // false; otherwise it returns true.
        if (UiManager.instance.TryShowingFullscreenWindow())
        {
            AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.vipPopUp, true,
            delegate (GameObject go) {
                if (go != null && onInstantiated != null)
                {
                    onInstantiated(go.GetComponent<VipPopUpWindow>());
                }
            },
            delegate (Object asset) {
                // another full screen popup is already showing, so we are just gonna add our displaying of the popup
                // to the close callbacks of that already showing popup, so it will show whenever it closes
                if (UiManager.instance._state == UiState.FullScreenWindow)
                {
                    if (UiManager.instance._currentFullScreenWindow != null && callBack != null)
                    {
                        UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(callBack);
                    }
                    return false;
                }

                return true;
            },
            false);
        }
        else
        {
            // When a full-screen window cannot be shown now, the retry is queued on the current
            // one. If there is none, the request is dropped.
            if (UiManager.instance._state == UiState.FullScreenWindow && UiManager.instance._currentFullScreenWindow != null && callBack != null)
            {
                UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(callBack);
            }
        }
    }
}
