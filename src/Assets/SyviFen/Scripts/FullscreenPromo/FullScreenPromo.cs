/*
 * Full-screen window for a single promo purchase offer. IAP callbacks are added in BeforeShow and
 * removed in BeforeClose. SetUiToPurchasingState sets _doingPurchase and disables the buttons;
 * while that flag or a state transition is active, Advance returns true. On success,
 * PurchaseComplete grants coins, keys, XP, promo actions and VIP points, shows a win popup, and
 * hides the window with the coin store held back until it closes. PurchaseError clears the flag,
 * re-enables the buttons and resets the promo's purchase state.
 */
using UnityEngine;
using System;
using FC.EventTracking;

[RequireComponent(typeof(uGUICanvasAutoScaler))]
[RequireComponent(typeof(UnityEngine.UI.GraphicRaycaster))]
[RequireComponent(typeof(Canvas))]
public class FullScreenPromo : FullScreenWindow
{
    public Promo _promo;

    public Canvas _canvas;
    /// <summary>
    /// Set by SetUiToPurchasingState and cleared by both the success and error paths; IsPurchasing
    /// and Advance read it.
    /// </summary>
    private bool _doingPurchase = false;

    public override void Awake()
    {
        // The canvas is fetched before base.Awake runs, and Start later gives it the UI camera.
        _canvas = GetComponent<Canvas>();
        base.Awake();
    }

    public override void Start()
    {
        Initialize();

        FC.Debug.Log("Promo: showing promo " + _promo._info._id + ", " + _promo._info._segmentName);

        base.Start();
        DoneLoading();

        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }

    public void Initialize()
    {
        transform.localScale = Vector3.one;
        // Integer division centres the window, so 1920×1080 gives (960, 540).
        transform.localPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0.0f);
    }

    protected override void BeforeShow()
    {
        // Paired with the removal in BeforeClose, so IAP events reach this window only while it is
        // set to show.
        IAPManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    protected override void BeforeClose()
    {
        IAPManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    private void PurchaseComplete(string sku)
    {
        // If the window is closed or changing state, nothing is granted here: the case is reported
        // remotely, the flag is cleared, and the sku goes to the pending-sku dialog.
        if (!_shown || _inStateTransition)
        {
            string message = "IAPScreen: purchase success but our window is closed.";
            RemoteSaves.instance.UploadUserError("IAP", message, true);
            _doingPurchase = false;
            IAPManager.instance.ShowPendingSkuDialog(sku, true, false);
            return;
        }

        StopAllCoroutines();

        // The grant comes from the promo's created package, not from a lookup by the sku that
        // arrived; the sku is used for logging and for recording the purchase.
        IAPPackageData package = _promo._createdPurchasePackage;
        if (package == null)
        {
            string message = "FullScreenPromo: purchase complete but we cant find a package for this sku. "+sku;
            FC.Debug.Log(message);
            PurchaseError(message);
            return;
        }

        FC.Debug.Log("FullScreenPromo.PurchaseComplete: Adding unverified sku and giving credits: " + sku);
        // The sku is recorded as purchased but unverified before the credits are added.
        IAPManager.instance.AddPurchasedSkuUnverified(sku);
        GiveCreditsForPurchase(package);

        _doingPurchase = false;

        // Holds back the coin store while the window closes; the close callback clears the flag
        // again.
        PromoManager._cancelShowingCoinStore = true;
        AddOnCloseCallback(
            () =>
            {
                PromoManager._cancelShowingCoinStore = false;
            }
        );

        Hide();
    }

    private void PurchaseError(string msg)
    {
        // Unity's == reports a destroyed component as null, so a callback that arrives after
        // destruction exits here.
        if (this == null)
        {
            return;
        }

        // The flag is cleared before the visibility check, so a purchase state is released even
        // when the window is hidden.
        _doingPurchase = false;

        if (gameObject == null || !_shown || _inStateTransition)
        {
            return;
        }

        if (ConsoleLog.instance != null)
        {
            FC.Debug.Log("PurchaseError");
            FC.Debug.Log(msg);
        }

        SetButtonStatus(true);
        _promo.ResetPurchaseState();
    }

    private void RefreshPurchaseDataCallback()
    {
        if (_promo._iapPackageDatas == null)
        {
            return;
        }

        // Stops at the first package that needs handling. An owed sku is granted through
        // PurchaseComplete; an unconsumed sku is only consumed.
        foreach (IAPPackageData package in _promo._iapPackageDatas)
        {
            string sku = package.sku;

            if (IAPManager.instance.HasOwedSku(sku))
            {
                FC.Debug.Log("IAPScreen: found owed sku: " + sku);
                PurchaseComplete(sku);
                break;
            }
            else if (IAPManager.instance.HasUnconsumedSku(sku))
            {
                FC.Debug.Log("IAPScreen: found unconsumed sku: " + sku);
                IAPManager.instance.ConsumeSku(sku);
                break;
            }
        }
    }

    /// <summary>
    /// Linear search; returns null when there is no list or no package matches.
    /// </summary>
    public IAPPackageData GetPackageForSku(string sku)
    {
        if (_promo._iapPackageDatas == null || _promo._iapPackageDatas.Length <= 0)
        {
            return null;
        }

        foreach (IAPPackageData data in _promo._iapPackageDatas)
        {
            if (data.sku == sku)
                return data;
        }

        return null;
    }

    protected override bool Advance()
    {
        if (_inStateTransition || _doingPurchase)
        {
            return true;
        }

        return false;
    }

    private void GiveCreditsForPurchase(IAPPackageData package)
    {
        if (GameSettings.instance._isClassic)
        {
            // Classic mode loops the coin sound for 19 times the classic coin sound length instead
            // of playing the prize clip.
            SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19);
        }
        else
        {
            AudioPlayer.instance.PlaySoundEffect(
                AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount),
                0.0f,
                1.0f,
                null,
                null
            );
        }

        // The cast to int drops any fraction of the VIP-adjusted coin amount.
        int total = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);

        // In classic mode the fourth argument is total / 17 by integer division, so 1700 coins
        // gives 100; otherwise it is 0.
        Brain.instance._credits.AddCredits(
            total,
            true,
            CreditBalanceModel.Giver.IAP,
            GameSettings.instance._isClassic ? total / 17 : 0
        );

        PromoInfo.ComboInfo combo = _promo._info.GetPurchasingCombo();
        if (combo._keyAmount > 0)
        {
            Brain.instance._keyManager.AddKeys(combo._keyAmount, true);
        }
        if (combo._expAmount > 0)
        {
            Brain.instance._xp.AddExperienceRaw(combo._expAmount, true);
        }

        if (!string.IsNullOrEmpty(combo._actions))
        {
            // Actions are separated by '|', and each part is built and triggered in order, so
            // "a|b" runs two actions.
            string[] actions = combo._actions.Split('|');
            foreach (string actionString in actions)
            {
                PromoAction action = new PromoAction(actionString);
                action.TriggerAction();
            }
        }

        if (RegularWinMessages.instance != null)
        {
            // Uses the first ShowWinAmount overload, which spawns the popup at the credit balance.
            RegularWinMessages.instance.ShowWinAmount(total);
        }


        Brain.instance._vipManagerModel.AddPointsNoMult(package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);
    }

    public bool IsPurchasing()
    {
        // If the window is already destroyed, this returns true so that no new purchase starts.
        if (this == null || gameObject == null || transform == null)
        {
            FC.Debug.LogError("FullScreenPromo.IsPurchasing: we are null? returning true to stop the purchase.");
            return true;
        }

        return _doingPurchase;
    }

    public void SetUiToPurchasingState()
    {
        _doingPurchase = true;
        SetButtonStatus(false);
    }
}
