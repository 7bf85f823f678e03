/*
 * Fetches other players' win notifications from RemoteSaves and keeps the valid ones in a list
 * stored in DataPersister's log, sorted by largest win first. A banner then slides in to show them
 * one at a time. A CountdownTimer sets _readyToShow, and LateUpdate shows the next notification
 * once CanShowNotif allows it, then restarts the timer. The next delay is chosen by a show tier
 * that rises with each banner and falls by one for each whole hour the app is paused. Each banner
 * waits for the Facebook picture, slides in, stays for _showTimeSeconds, then slides out through
 * Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class WinNotif
{
  public string fbId { get; set; }
  public string name { get; set; }
  public string displayName { get; set; }
  public ulong win { get; set; }
  public string machine { get; set; }
  public WinNotification.NotifType type { get; set; }
  public System.DateTime timestamp { get; set; }

  /// <summary>
  /// Valid only when every field is set, the machine has a theme config in UiManager, and the fbId
  /// is not the local player's own.
  /// </summary>
  public bool IsValid()
  {
    bool valid = !string.IsNullOrEmpty(fbId) 
                   && win != 0
                   && !string.IsNullOrEmpty(machine)
                   && type != WinNotification.NotifType.None
                   && timestamp != default(DateTime);

    if (!valid)
      return false;

    SlotMachineLobbyConfig slot = UiManager.instance.GetThemeConfig(machine);
    if (slot == null)
      return false;

    string myFbId = DataPersister.instance._data.fbUserId;
    if (!string.IsNullOrEmpty(myFbId) && myFbId == fbId)
      return false;

    return true;
  }
}

public class WinNotification : MonoBehaviour
{
  private const int SECONDS_BETWEEN_SYNC = 30;

  public static WinNotification instance;

  /// <summary>
  /// Anchored x positions of the panel when it is off screen and when it is on screen.
  /// </summary>
  public float _xHidden;
  public float _xShown;
  public float _showTimeSeconds;
  public NotifSkin[] _skins;

  public RectTransform _panel;
  public Image _banner;
  public Image _bg;
  public Image _guestImage;
  public RectTransform _guestContainter;
  public RawImage _fbImage;
  public TextBoxProxy _name;
  public TextBoxProxy _theme;
  public TextBoxProxy _coinAmount;

  private bool _inTransition = false;
  private CountdownTimer _timer;
  private bool _readyToShow = false;
  private System.DateTime _lastSyncTime;
  private System.DateTime _startTime;
  private System.DateTime _lastShowTime;
  /// <summary>
  /// Counts banners shown since start; it selects the delay range in GetNextShowTime.
  /// </summary>
  private int _showTier;
  private Coroutine _delay;

  public bool _isShowing
  {
    get;
    private set;
  }

  public enum NotifType
  {
    None, Tournament, Big, Mega, Epic, Vip, Progressive
  }

  [System.Serializable]
  public struct NotifSkin
  {
    public NotifType _type;
    public Sprite _banner;
    public Sprite _bg;
    public Material _subTextMat;
  }

  /// <summary>
  /// These properties are backed by DataPersister's log instead of fields, so the values live in
  /// persisted data.
  /// </summary>
  public List<WinNotif> _notifs
  {
    get
    { 
      return DataPersister.instance._log.winNotifs;
    }
    set
    {
      DataPersister.instance._log.winNotifs = value;
    }
  }

  public System.DateTime _newestTimestamp 
  {
    get
    { 
      return DataPersister.instance._log.newestWinNotifTimestamp;
    }
    set
    {
      DataPersister.instance._log.newestWinNotifTimestamp = value;
    }
  }

  public int _newestTier
  {
    get
    { 
      return DataPersister.instance._log.winNotifTier;
    }
    set
    {
      DataPersister.instance._log.winNotifTier = value;
    }
  }

  public System.DateTime _lastTierReset
  {
    get
    { 
      return DataPersister.instance._log.lastTierReset;
    }
    set
    {
      DataPersister.instance._log.lastTierReset = value;
    }
  }

  private void Awake()
  {
    if (instance != null)
      FC.Debug.LogError("WinNotification Error: multiple instances");

    instance = this;
    _panel.gameObject.SetActive(false);
    _timer = gameObject.AddComponent<CountdownTimer>();
  }

  private void Start()
  {
    _startTime = System.DateTime.Now;
    _lastSyncTime = System.DateTime.MinValue;

    // The first fetch waits until persisted data is loaded, because the list lives there.
    DataPersister.instance.AddOnDataLoadedCallback((data)=>
      {
        CheckForUpdate();
      }
    );

    _showTier = 0;
    StartTimer();
  }

  private void StartTimer()
  {
    _timer.StartTimer(_startTime, GetNextShowTime(), ()=>
      {
        _readyToShow = true;
      }
    );
  }

  private void OnApplicationPause(bool paused)
  {
    if (paused)
    {
      _startTime = System.DateTime.Now;
    }
    else
    {
      // Reduce tier based on time aways from game
      System.DateTime current = System.DateTime.Now;
      // Drops one tier for each whole hour away. For example, tier 4 with 2.5 hours paused gives
      // (int)2.5 = 2, so the tier becomes 2.
      _showTier = Mathf.Max(0, _showTier - (int)(current - _startTime).TotalHours);

      _startTime = current;
    }
  }

  /// <summary>
  /// Integer Random.Range excludes its upper bound, so tier 0 waits 10–19 seconds after _startTime.
  /// Tiers 1–4 wait longer, also from _startTime. Tier 5 and above waits 10–20 minutes from the
  /// last show.
  /// </summary>
  private System.DateTime GetNextShowTime()
  {
    if (_showTier == 0)
      return _startTime.AddSeconds(UnityEngine.Random.Range(10, 20));
    if (_showTier == 1)
      return _startTime.AddSeconds(UnityEngine.Random.Range(60, 120));
    if (_showTier == 2)
      return _startTime.AddSeconds(UnityEngine.Random.Range(120, 5 * 60));
    if (_showTier == 3)
      return _startTime.AddSeconds(UnityEngine.Random.Range(5 * 60, 10 * 60));
    if (_showTier == 4)
      return _startTime.AddSeconds(UnityEngine.Random.Range(10 * 60, 20 * 60));
    else
      return _lastShowTime.AddSeconds(UnityEngine.Random.Range(10 * 60, 20 * 60));
  }

  public void CheckForUpdate(bool force = false)
  {
    if (_notifs == null)
    {
      _notifs = new List<WinNotif>();
    }

    // Without force, a fetch only happens when the list is empty, and at most once every
    // SECONDS_BETWEEN_SYNC seconds.
    if (force || (_notifs.Count == 0 
                    && _lastSyncTime.AddSeconds(SECONDS_BETWEEN_SYNC) <= System.DateTime.Now))
    {
      _lastSyncTime = System.DateTime.Now;
      RemoteSaves.instance.GetWinNotifications(GotNotifs);
    }
  }

  private bool DoneLoading()
  {
    if (UiManager.instance == null
        || UiManager.instance.GetNumPlayableThemes() == 0
        || DataPersister.instance == null
        || DataPersister.instance._log == null
        || DataPersister.instance._data == null)
    {
      return false;
    }

    if (_notifs == null)
    {
      _notifs = new List<WinNotif>();
    }

    return true;
  }

  private void GotNotifs(WinNotif[] notifs)
  {
    // Drops the whole batch if the lobby themes or persisted data are not ready, since IsValid
    // needs both.
    if (notifs == null || notifs.Length == 0 || !DoneLoading())
      return;

    foreach (var n in notifs)
    {
      if (n == null || !n.IsValid())
      {
        continue;
      }
        
      _notifs.Add(n);

      if (n.timestamp > _newestTimestamp)
      {
        _newestTimestamp = n.timestamp;
      }
    }

    // Re-sorted after every batch so the largest win is shown first; wins of 500, 2000 and 1000
    // show 2000 first.
    _notifs = _notifs.OrderByDescending(notif => notif.win).ToList();
  }

  private void LateUpdate()
  {
    if (_readyToShow && CanShowNotif())
    {
      ShowNextNotification();
    }
  }

  public TimeSpan TimeLeftToShow()
  {
    return _timer._endTime - System.DateTime.Now;
  }

  public void ShowNextNotification()
  {
    if (_notifs != null && _notifs.Count > 0)
    {
      WinNotif n = GetNextNotif();
      if (n != null)
      {
        // If no notification is found, _readyToShow stays true, so LateUpdate retries every frame
        // while CheckForUpdate limits fetches to one per 30 seconds.
        _readyToShow = false;
        SetData(n);
        Show();
        StartTimer();
      }
    }

    CheckForUpdate();
  }

  private WinNotif GetNextNotif()
  {
    if (_notifs == null || _notifs.Count == 0)
    {
      return null;
    }

    WinNotif notif = _notifs[0];
    _notifs.RemoveAt(0);

    // Malformed notification
    if (notif.win == 0 || notif.type == WinNotification.NotifType.None)
    { 
      // Recurses past notifications with a zero win or no type, removing each one, until a usable
      // one is found or the list is empty.
      return GetNextNotif();
    }
    else
    { 
      return notif;
    }
  }

  private bool CanShowNotif()
  {
    return !_isShowing
           && SlotMachine.instance != null
           && !SlotMachine.instance._inBonusGame
           && PromoManager.instance != null
           && PromoManager.instance._allPromosDownloaded
           && !PromoManager.instance.PromosAvailableToShow
           && UiManager.instance != null
           && UiManager.instance._currentFullScreenWindow == null
           && !UiManager.instance._inStateTransition
           && DailyGiftController.instance != null
           && DailyGiftController.instance._checkedDailyBonus
           && UILobby.instance != null
           && !UILobby.instance._startPlayingAfterJump;
  }

  public void SetData(WinNotif notif)
  {
    if (notif == null)
      return;

    _theme.text = notif.displayName;
    // "N0" adds group separators and no decimals, so 1234567 becomes "1,234,567" in an en-US
    // culture.
    _coinAmount.text = notif.win.ToString("N0");
    SetSkin(notif.type);
    _guestImage.sprite = TournamentDataManagerModel.GetRandomGuestSprite();
    _fbImage.texture = null;

    if (!string.IsNullOrEmpty(notif.fbId))
    {
      _name.text = notif.name;
      _fbImage.gameObject.SetActive(true);
      _guestContainter.gameObject.SetActive(false);

      // Reuses one download component, adding it and wiring it to _fbImage only the first time.
      FCQuadSpriteDownload download = GetComponent<FCQuadSpriteDownload>();
      if (download == null)
      { 
        download = gameObject.AddComponent < FCQuadSpriteDownload>();
        download._image = _fbImage;
      }

      download.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(notif.fbId));
    }
    else
    {
      _name.text = "Guest";
    }
  }

  /// <summary>
  /// If several skins match, the last one wins; if none match, the previous sprites stay.
  /// </summary>
  public void SetSkin(NotifType type)
  {
    foreach (var s in _skins)
    {
      if (s._type == type)
      {
        _banner.sprite = s._banner;
        _bg.sprite = s._bg;
        _theme._tmProUGUI.fontMaterial = s._subTextMat;
      }
    }
  }

  public void CancelDelayAndHide()
  {
    if (_delay != null)
    {
      StopCoroutine(_delay);
    }

    if (!_inTransition)
      Hide();
  }

  public void Show()
  {
    _panel.anchoredPosition = new Vector2(_xHidden, _panel.anchoredPosition.y);
    _panel.gameObject.SetActive(true);
    _inTransition = true;
    _isShowing = true;

    // The tier rises when a banner is shown, so the timer restarted right after uses the next,
    // longer delay range.
    _showTier++;
    _lastShowTime = System.DateTime.Now;

    // make sure face book texture is loadded
    StartCoroutine(ShowAfterDataLoaded());
  }

  private IEnumerator ShowAfterDataLoaded()
  {
    // Waits while the Facebook image is active without a texture; in the guest layout the image is
    // inactive, so this passes at once.
    while (_fbImage.IsActive() && _fbImage.texture == null)
    {
      yield return 1;
    }

    if (_name._tmProUGUI != null)
    {
      yield return new WaitForSeconds(.1f);
      // If every character of the name is a space, including an empty name where both counts are
      // zero, the name is replaced.
      if (_name._tmProUGUI.textInfo.spaceCount == _name.text.Length)
        _name.text = "Facebook User";
    }

    Slide(_panel, _xShown, .5f, Ease.InOutCubic, 0, () =>
      { 
        _inTransition = false;
        // The hide is scheduled only after the slide-in finishes; CancelDelayAndHide can stop it
        // early.
        _delay = StartCoroutine(DelayedHide(_showTimeSeconds));
      }
    );
  }

  private IEnumerator DelayedHide(float seconds)
  {
    yield return new WaitForSeconds(seconds);
    Hide();
  }

  public void Hide()
  {
    // _inTransition stays true until the slide-out finishes, so CancelDelayAndHide will not start
    // a second Hide during it.
    _inTransition = true;

    Action onComplete = () =>
    {
      _inTransition = false;
      _isShowing = false;
      _panel.gameObject.SetActive(false);
    };

    Slide(_panel, _xHidden, .5f, Ease.InOutCubic, 0, onComplete);
  }

  private void Slide(RectTransform t, float to, float animTime, Ease easeType, float delay = 0, System.Action onComplete = null)
  {
    // Tweens only x; y is taken from the panel's position when the tween is created.
    DOTween.To(() => t.anchoredPosition, x => t.anchoredPosition = x, new Vector2(to, t.anchoredPosition.y), animTime)
      .SetEase(easeType).SetDelay(delay).OnComplete(() =>
        {
          if (onComplete != null)
            onComplete();
        }
      );
  }
}
