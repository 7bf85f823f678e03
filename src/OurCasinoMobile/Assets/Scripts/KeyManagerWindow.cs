/*
 * Full-screen popup for unlocking a slot theme, shown either with the player's key count
 * (SetFromPrefab) or as a locked panel with a purchase price (SetLocked). SetLocked maps the
 * required key count to an in-app purchase SKU and caches its price and VIP points. Those cached
 * values are read later by the tracking events and by the purchase itself, so SetLocked must run
 * before a purchase starts. BeforeShow registers the purchase callbacks with IAPManager and
 * BeforeClose removes them. UnlockButtonPressed starts the DoPurchase coroutine, and IAPManager
 * then answers through PurchaseComplete, which unlocks the theme and hides the window, or through
 * PurchaseError, which clears the in-progress state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class KeyManagerWindow: FullScreenWindow
{
  public const string UNLOCK_SKU_199 = "unlock1_99";
  public const string UNLOCK_SKU_299 = "unlock2_99";
  public const string UNLOCK_SKU_499 = "unlock4_99";
  public Action<KeyManagerWindow> OnBuy;
  public Action<KeyManagerWindow> OnUnlock;
  public Action<KeyManagerWindow> OnBeforeDestroy;
  private bool _doingPurchase = false;
  public GameObject _unlockButton;
  public Canvas _canvas;
  public RectTransform _panelMain;
  public Transform _themeIconRoot;
  public Transform _unlockedPanel;
  public TextBoxProxy _keyCountText;
  public Transform _smallKeyT;
  public Transform _lockedPanel;
  public TextBoxProxy _lockedTitle;
  public GameObject _spinner;
  public GameObject[] _debugObjects;
  public string _themeId;
  public UnityEngine.Object _sender;

  /// <summary>
  /// Set in Awake, so it points at the most recently awakened window; a later one replaces it.
  /// </summary>
  public static KeyManagerWindow instance;
  private bool _active;
  private bool _animating;
  private Transform _iconInstance;
  private AudioSource _unlockMusic;
  public TextBoxProxy _unlockButtonText;
  public TextBoxProxy _descriptionText;
  private string _currentSku;
  private float _currentSkuPrice;
  private float _currentSkuVipPoints;

  public override void Awake ()
  {
    transform.localScale = Vector3.zero;
    KeyManagerWindow.instance = this;
    base.Awake();

    if (_canvas != null)
    {
      // Points the canvas at the UI camera so the window renders through it.
      _canvas.worldCamera = CameraLocator.instance._ui;
    }
  }

  public override void Start ()
  {
    base.Start();
    DoneLoading();
    _active = true;

    // Every entry must be assigned, since each is deactivated without a null check.
    foreach (var go in _debugObjects)
    {
      go.SetActive(false);
    }
  }

  private void OnDestroy()
  {
    if (_unlockMusic != null)
    {
      // _unlockMusic is captured by the callback passed in BeforeShow; it is faded out here and
      // then dropped.
      AudioPlayer.instance.FadeAudioSource(_unlockMusic, 1f, 0f, 0f, false);
      _unlockMusic = null;
    }

    if (OnBeforeDestroy != null) 
    {
      OnBeforeDestroy(this);
    }
  }

  protected override bool Advance ()
  {
    // Also reports true while a purchase is in flight, on top of the base result.
    return base.Advance() || _doingPurchase;
  }

  protected override void BeforeShow ()
  {
    base.BeforeShow();
    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockPopUp, 0, 1f, null, null, 0, 1f, 0);
    // The callback stores the AudioSource playing the music so OnDestroy can fade it later.
    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockMusic, 0, 1f, aSrc => { _unlockMusic = aSrc; });

    // Paired with RemoveCallbacks in BeforeClose; both calls must pass the same three methods.
    IAPManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);

    var trackingEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine)
    {
      interaction = "view",
      tournament = TournamentDataManager.instance.IsTournamentLiveOnTheme(_themeId) ? "tournament" : string.Empty,
      sku = _currentSku,
      machine = _themeId,
      val = 1
    };
    TrackingEngine.UploadEvent(trackingEvent);

    LobbyTopBar.instance.MoveKeyManagerToTop();
  }

  public override void CloseButtonOnClick ()
  {
    if (!_animating)
    {
      LobbyTopBar.instance.RestoreKeyManager();
      this.Hide();
    }
  }

  /// <summary>
  /// Fires OnBuy once. Clearing _active blocks repeat clicks, and _animating stops
  /// CloseButtonOnClick until AnimationIsCompleted hides the window.
  /// </summary>
  public void BuyOnClick()
  {
    if (!_active)
      return;

    if (OnBuy != null)
    {
      OnBuy(this);
    }

    _active = false;
    _animating = true;

  }

  public void DebugUnlockOnClick()
  {
    if (!_active)
      return;

    if (OnUnlock != null)
    {
      OnUnlock(this);
    }

    this.Hide();
  }

  public void AnimationIsCompleted()
  {
    LobbyTopBar.instance.RestoreKeyManager();
    Hide();
  }

  public void SetFromPrefab(int keyCount)
  {
    if (_unlockedPanel != null)
      _unlockedPanel.gameObject.SetActive(true);

    if (_lockedPanel != null)
      _lockedPanel.gameObject.SetActive(false);

    SetIcon();

    if (_keyCountText != null)
      _keyCountText.text = keyCount.ToString();
  }

  /// <summary>
  /// Shows the locked panel and caches the SKU, the USD price and the VIP points for keyCount. For
  /// example, keyCount 3 gives UNLOCK_SKU_299, and the button reads "Unlock for $" followed by the
  /// price in default float formatting. _unlockButtonText must be assigned. An empty description
  /// leaves the existing description text unchanged.
  /// </summary>
  public void SetLocked(int keyCount, string title, string description = "")
  {
    if (_lockedPanel != null)
      _lockedPanel.gameObject.SetActive(true);

    if (_unlockedPanel != null)
      _unlockedPanel.gameObject.SetActive(false);

    SetIcon();

    if (_lockedTitle != null)
      _lockedTitle.text = title;

    _currentSku = GetSkuForKeys(keyCount);
    _currentSkuPrice = IAPManager.instance.GetUsdPriceForSku(_currentSku);
    _currentSkuVipPoints = IAPManager.instance.GetVipPointsForSku(Brain.instance, _currentSku);

    _unlockButtonText.text = "Unlock for $" + _currentSkuPrice;

    if (_descriptionText != null && description != string.Empty)
      _descriptionText.text = description;
  }

  public void HideKeys()
  {
  }

  /// <summary>
  /// 2 keys maps to UNLOCK_SKU_199 and 3 keys to UNLOCK_SKU_299; every other count, including 1 or
  /// 4, maps to UNLOCK_SKU_499.
  /// </summary>
  private string GetSkuForKeys(int keyCount)
  {
    if (keyCount == 2)
    {
      return KeyManagerWindow.UNLOCK_SKU_199;
    }
    else if (keyCount == 3)
    {
      return KeyManagerWindow.UNLOCK_SKU_299;
    }
    else
    {
      return KeyManagerWindow.UNLOCK_SKU_499;
    }
  }

  /// <summary>
  /// Reverse of GetSkuForKeys, except that any unknown SKU counts as 5 keys. So 4 keys maps to
  /// UNLOCK_SKU_499, which this method turns back into 5.
  /// </summary>
  private int GetKeysForSku(string sku)
  {
    if (sku == KeyManagerWindow.UNLOCK_SKU_199)
    {
      return 2;
    }
    else if (sku == KeyManagerWindow.UNLOCK_SKU_299)
    {
      return 3;
    }
    else
    {
      return 5;
    }
  }

  private void SetIcon()
  {
    // load prefab
    if (_iconInstance != null)
    {
      // Destroys the previous icon so that repeated SetFromPrefab or SetLocked calls do not stack
      // copies.
      Destroy(_iconInstance.gameObject);
    }

    // Loads the prefab named "lobbycard-<themeId>-unlock" from Resources; if it is missing, the
    // icon root stays empty.
    GameObject obj = Resources.Load ("lobbycard-" + _themeId + "-unlock") as GameObject;
    if (obj != null)
    {
      _iconInstance = Utils.InstantiateAsChild(obj.transform, _themeIconRoot);

      FCSymbolMask symbolMask = _iconInstance.GetComponentInChildren<FCSymbolMask>();
      if (symbolMask != null)
      {
        symbolMask.SetUniqueId(3);
      }

      Renderer[] renderers = _iconInstance.GetComponentsInChildren<Renderer>();
      foreach (Renderer renderer in renderers)
      {
        // Puts every renderer in the icon on the canvas's sorting layer so it draws together with
        // the window's UI.
        renderer.sortingLayerName = _canvas.sortingLayerName;
      }
    }
  }

  public void UnlockButtonPressed(Button button)
  {
    // Disabling the button first stops a second tap from queuing another coroutine; DoPurchase
    // also exits early while _doingPurchase is set.
    button.interactable = false;
    StartCoroutine(DoPurchase());
  }

  protected override void BeforeClose()
  {
    LobbyTopBar.instance.RestoreKeyManager();
    IAPManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
  }

  private void ShowSpinner(bool status)
  {
    if (_spinner != null)
      _spinner.gameObject.SetActive(status);
  }

  private IEnumerator DoPurchase()
  {
    if (_doingPurchase)
      yield break;

    ShowSpinner(true);
    _doingPurchase = true;

    // Waits one frame so the spinner can appear before the tracking and purchase calls run.
    yield return 1;

    var tracking = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine)
    {
      interaction = "click",
      machine = _themeId,
      val = 1,
      tournament = TournamentDataManager.instance.IsTournamentLiveOnTheme(_themeId) ? "tournament" : string.Empty,
      sku = _currentSku,
      secs = Time.time - _windowOpenTime
    };
    TrackingEngine.UploadEvent(tracking);

    List<TrackingEvent> events = new List<TrackingEvent>();
    // vip_exp_source is the SKU's VIP points times the current multiplier, truncated by the ulong
    // cast; 100 points at 1.5 gives 150.
    TrackingEvent trackingEvent = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.unlock_machine)
    {
      store = "key_manager",
      sku = _currentSku,
      usd = _currentSkuPrice,
      interaction = "purchase",
      tournament = TournamentDataManager.instance.IsTournamentLiveOnTheme(_themeId) ? "tournament" : string.Empty,
      vip_exp_source = (ulong)(_currentSkuVipPoints * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier()),
      secs = Time.time - _windowOpenTime,
      refer = "key_manager",
      mmpName = "IAP"
    };

    events.Add(trackingEvent);
    // The result comes back asynchronously through the PurchaseComplete and PurchaseError
    // callbacks registered in BeforeShow.
    IAPManager.instance.Purchase(new PurchaseRequest(_currentSku, TreasurePrizeType.None), events);
  }

  /// <summary>
  /// Checks the three unlock SKUs in order. The first owed SKU found grants its key count and shows
  /// a message, and the first unconsumed SKU found is consumed. The loop breaks after either case,
  /// so at most one SKU is handled per call.
  /// </summary>
  private void RefreshPurchaseDataCallback()
  {
    string[] possibleSkus = new string[3];
    possibleSkus[0] = KeyManagerWindow.UNLOCK_SKU_199;
    possibleSkus[1] = KeyManagerWindow.UNLOCK_SKU_299;
    possibleSkus[2] = KeyManagerWindow.UNLOCK_SKU_499;

    foreach (var sku in possibleSkus)
    {
      if (IAPManager.instance.HasOwedSku(sku))
      {
        FC.Debug.Log("KeyManagerWindow: found owed sku: " + sku);
        Brain.instance.ShowGenericInfoMessage("There was an error with your last purchase. We've gifted you keys to unlock a machine of your choice.", null, "OK");
        Brain.instance._keyManager.AddKeys(GetKeysForSku(sku), true);
        break;
      }
      else if (IAPManager.instance.HasUnconsumedSku(sku))
      {
        FC.Debug.Log("KeyManagerWindow: found unconsumed sku: " + sku);
        IAPManager.instance.ConsumeSku(sku);
        break;
      }
    }
  }

  private void PurchaseError(string msg)
  {
    // Could already be destroyed if the backbutton was clicked after the purchase
    if (this == null)
      return;

    // Cleared before the visibility check so that Advance stops reporting a purchase even when the
    // window is hidden.
    _doingPurchase = false;

    if (this.gameObject == null || _shown == false || _inStateTransition)
      return;

    if (ConsoleLog.instance != null)
    {
      FC.Debug.Log("PurchaseError");
      FC.Debug.Log(msg);
    }

    ShowSpinner(false);
    StopAllCoroutines();
  }

  private void PurchaseComplete(string sku)
  {
    // If the window is closed or mid-transition, the purchase is reported as a user error and
    // handed to IAPManager's pending-SKU dialog instead of unlocking here.
    if (_shown == false || _inStateTransition)
    {
      string error = "KeyManagerWindow: purchase success but our window is closed.";
      RemoteSaves.instance.UploadUserError("IAP", error, true);

      _doingPurchase = false;
      IAPManager.instance.ShowPendingSkuDialog(sku);
      return;
    }

    ShowSpinner(false);
    StopAllCoroutines();

    FC.Debug.Log("KeyManagerWindow.PurchaseComplete: unlocking machine");
    // The order is: record the SKU, unlock the theme, add VIP points with the multiplier at
    // current server time, enter the theme, then hide.
    IAPManager.instance.AddPurchasedSkuUnverified(sku);
    Brain.instance._keyManager.UnlockTheme(_themeId);
    Brain.instance._vipManagerModel.AddPointsAndApplyMult(_currentSkuVipPoints, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false));

    // In some cases we need to go to the new machine directly
    UiManager.instance.EnterThemeDelayed(_sender as UITileNew);

    _doingPurchase = false;
    Hide();
  }
}
