/*
 * Builds the coin store window and runs a purchase from click to credit. Awake loads a promo's
 * package list or the manager's default list, sorts it by price, makes one IAPPackage per slot and
 * fills the VIP header. BeforeShow registers PurchaseComplete, PurchaseError and
 * RefreshPurchaseDataCallback with IAPManager, and BeforeClose removes them. A click goes through
 * SelectPackageAndPurchase to DoPurchase, which locks the UI through _doingPurchase until a result
 * callback clears it. The static instance and ClearError let tiles and other code reach the
 * window.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

public class IAPScreen : FullScreenWindow
{
    public IAPPackage [] _packages;

    public Transform _mostPopular;

    public IAPPackage _packagePrefab;

    public IAPPackage _packagePrefabHighlighted;

    /// <summary>
    /// DoPurchase buys this package, so SelectPackage must set it first; the tracking events read
    /// it without a null check.
    /// </summary>
    public IAPPackageData _selectedPackage;

	/// <summary>
	/// Blocks a second purchase while one is pending. It is set by SetUiToPurchasingState and
	/// cleared on success, on error, and each time the window is shown.
	/// </summary>
	private bool _doingPurchase;

    public RectTransform _packageView;

    public TextBoxProxy _errorText;
    public TextBoxProxy _appStoreText;


	public Image _vipBorder;

	public Image _vipCrown;

	public TextBoxProxy _vipLevelName;

	public RectTransform _vipProgresBar;

	public TextMeshProUGUI _vipPointsToNextLevel;

	public GameObject _spinner;

	public float _tabletBackgroundScale = 1;

	private Vector3 _spinnerPosition;

    public FCSoundClip _openSound;

    public static bool _fromOutOfCoins = false;

    /// <summary>
    /// Copied into every coin-store tracking event as the refer field.
    /// </summary>
    public static string _refer = null;

    private Promo _promo = null;

    public static IAPScreen instance = null;

    public override void Awake()
    {
        instance = this;
        base.Awake();

        if (_appStoreText != null)
        {
            _appStoreText.text = "Secure Transactions through the Google Play Store";
        }

        int packageCount = IAPManager.instance.GetPackageDataSize();
        this._packages = new IAPPackage[packageCount];

        _promo = PromoManager.instance.GetCoinStorePromo();
        // Type 7 packages are listed only for players with at least one earlier purchase, and only
        // when tuning enables highDollarSku.
        bool highRoller = DataPersister.instance._data.numPurchases > 0 && TuningDataManager._data.highDollarSku;

        List<IAPPackageData> productsFromServer = new List<IAPPackageData>();
        if ( _promo != null )
        {
            FC.Debug.Log("IAPScreen: using custom coin store: " + _promo._info._coinStoreName);

            productsFromServer = _promo._info._iapPackageData.ToList();

            for ( int i = 0; i < productsFromServer.Count; ++i )
            {
                // Promo SKUs without the tuning prefix get it prepended once. The USD price is
                // then looked up for the prefixed SKU.
                if ( !string.IsNullOrEmpty(TuningDataManager._data.newIapPrefix) && !productsFromServer[i].sku.Contains(TuningDataManager._data.newIapPrefix) )
                    productsFromServer[i].sku = TuningDataManager._data.newIapPrefix + productsFromServer[i].sku;

                // should be good to put this here rather than the server as it is a local call
                productsFromServer[i].dollarPrice = IAPManager.instance.GetUsdPriceForSku(productsFromServer[i].sku);

                // Promo packages skip VIP multipliers, and their prefixed SKU doubles as the base
                // SKU reported in tracking.
                productsFromServer[i].noMultiplier = true;
                productsFromServer[i].baseSku = productsFromServer[i].sku;
            }
        }
        else
        {
            // The display loop below uses only the first packageCount entries of the sorted list.
            for ( int i = 0; i < packageCount + 1; ++i )
            {
                IAPPackageData package = IAPManager.instance.GetPackageDataByIndex(i);
                if ( !highRoller && package.packageType == 7 )
                    continue;

                productsFromServer.Add(package);
            }
        }

        bool hasHotTag = false, isBestBuy = false;

        // Most expensive first. Equal prices have no guaranteed order because List.Sort is not
        // stable.
        productsFromServer.Sort(SortPackages);

        // let's fill out our display with the products we got from the server:
        // NOTE: Products show in reverse order. take the bigger index and put it in the display
        for ( int i = 0; i < packageCount; ++i )
        {
            IAPPackage package = Instantiate(this._packagePrefab);
            IAPPackageData data = productsFromServer[i];

            // For a player counted as a high roller, a type 6 entry is shown as the first, most
            // expensive entry of the sorted list instead.
            if ( highRoller && data.packageType == 6 )
            {
                // this is the high roller, replace it with the book
				data = productsFromServer[0];
				highRoller = true;
            }

            // what index in the display will this package be
            int PackageNumber = packageCount - 1 - i;
            this._packages[PackageNumber] = package;
            package._t.SetParent(this._packageView.transform, false);
            package.SetPackageData(data, PackageNumber);

            if ( data.hotTag )
            {
                package.ToggleHotTag(true);
                hasHotTag = true;
            }

            if ( data.bestValueTag )
            {
                package.ToggleBestBuyTag(true);
                isBestBuy = true;
            }


        }

        // If no package carries a tag, best buy falls on the last, most expensive slot and hot on
        // the middle one, e.g. slot 3 of 6.
        int packageIndex = this._packages.Length;


        if ( !isBestBuy )
        {
            this._packages[packageIndex - 1].ToggleBestBuyTag(true);
        }

        if ( !hasHotTag )
        {
            this._packages[packageIndex / 2].ToggleHotTag(true);
        }

		VipManagerView vipView = VipManagerView.instance;
		VipManagerModel vipModel = Brain.instance._vipManagerModel;
		int level = vipModel.GetCurrentLevel();

        this._vipCrown.sprite = vipView.GetBigSpriteForVipLevel(level);

        this._vipLevelName.text = vipModel.GetNameForVipLevel(level);

		if(_vipBorder != null)
		{
            // In Lights mode only the border colour follows the level. Otherwise the level name is
            // upper-cased and coloured through a rich-text tag, and the border gets the level's
            // sprite.
            if(GameSettings.instance._isLights)
            {
                _vipBorder.color = vipView.GetColorForLevel(level);
            }
            else
            {
                var hexColor = vipView.GetTextColorHexForLevel(level);
                _vipLevelName.text = string.Format("<#{0}DC>{1}</color>", hexColor, _vipLevelName.text.ToUpper());
                _vipBorder.sprite = vipView.GetBorderSprite(level);
            }
		}

		bool isMaxLevel = level == vipModel.GetMaxLevel();

		if(_vipProgresBar != null)
		{
			// The bar's authored width counts as 100%. At max level it stays at that width.
			float fullWidth = _vipProgresBar.sizeDelta.x;
			if(isMaxLevel)
			{
				_vipProgresBar.sizeDelta = new Vector2(fullWidth, _vipProgresBar.sizeDelta.y);
			}
			else
			{
				// Example: 300 of 1200 points gives 0.25, which the view turns into a bar width.
				float percentProgress = (float)vipModel.GetCurrentPointsForLevel()/((float)vipModel.GetPointsForNextLevel());
				float barWidth = vipView.GetVIPProgressBarWidth(fullWidth, percentProgress);
				_vipProgresBar.sizeDelta = new Vector2(barWidth, _vipProgresBar.sizeDelta.y);
			}
		}

		if(_vipPointsToNextLevel != null)
		{
			if(isMaxLevel)
			{
				_vipPointsToNextLevel.text = "MAX LEVEL";
			}
			else
			{
				_vipPointsToNextLevel.text = (vipModel.GetPointsForNextLevel() - vipModel.GetCurrentPointsForLevel()).ToString("N0") + " to next VIP level";
			}
		}

        // After closing, the chest window may be offered if the player is out of coins.
        AddOnCloseCallback(ShowCollectChestWindow);
        _tabletSizeAdjustment = this._tabletBackgroundScale;
    }

    private int SortPackages(IAPPackageData a, IAPPackageData b)
    {
        // The comparator orders packages by descending dollarPrice and returns 0 for equal prices.
        if ( a.dollarPrice > b.dollarPrice )
            return -1;
        else if ( a.dollarPrice < b.dollarPrice )
            return 1;

        return 0;
    }

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	protected override void BeforeClose()
	{
		// Pairs with the registration in BeforeShow, so purchase results stop reaching this window
		// once it closes.
		IAPManager.instance.RemoveCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	public void SelectPackage(IAPPackage package)
	{
		if(package._spinnerPosition != null)
		{
			// Saved so ShowSpinner can place the spinner over the clicked tile. A tile without an
			// anchor keeps the previous position.
			this._spinnerPosition = package._spinnerPosition.position;
		}
		this._selectedPackage = package._data;
	}

    public void SelectPackage(IAPPackageData package)
    {
        // This overload leaves the spinner position unchanged.
        this._selectedPackage = package;
    }

    public void SelectPackageAndPurchase(IAPPackage package)
    {
        SelectPackage(package);
        DoPurchase();
    }

    public void SelectPackageAndPurchase(IAPPackageData package)
    {
        SelectPackage(package);
        DoPurchase();
    }

	private void BuyButtonOnClick()
	{
        DoPurchase();
	}

	public virtual void VIPButtonOnClick()
	{
		_transitionOut = FullScreenWindow.TransitionType.flip;
		Hide();
		UiManager.instance.ShowVIPMainWindow(null, FullScreenWindow.TransitionType.flip);
	}

	private void WatchVideosOnClick()
	{
        ClearError();
	}

	private void CompleteOffersOnClick()
	{
        ClearError();
	}

    public override void PlayShowSound()
    {
        if ( this._openSound._audioClip != null )
            AudioPlayer.instance.PlaySoundEffect(this._openSound);
    }

	protected override void BeforeShow()
	{
        IAPManager.instance.AddCallbacks(PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
    }

    protected override void AfterShow()
    {
        base.AfterShow();
		// Resets the purchase lock each time the window opens, so a stale lock from an earlier
		// showing cannot block buying.
		this._doingPurchase = false;

		Tracking.CompleteObjective(TrackingObjective.SawScreenCoins);

        // refresh purchase db since last time they browsed the shop
        // if opened 60s since last refresh
        if ( Time.realtimeSinceStartup >= 60f )
        {
            IAPManager.instance.RefreshPurchaseData(null, true);
        }

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store)
            {
                promo = this._promo == null ? string.Empty : this._promo._id,
                store = this._promo == null ? "default" : this._promo._info._coinStoreName,
                segment = this._promo == null ? string.Empty : this._promo._info._segmentName,
                interaction = "view",
                val = 1,
                refer = _refer,
            },
            true);
    }

    /// <summary>
    /// after we attempt to refresh the purchase data for google play
    /// is it possible our user has unprocessed purchases
    /// </summary>
    void RefreshPurchaseDataCallback()
    {
        // Stops at the first package whose SKU is owed or unconsumed. An owed SKU is credited at
        // once; an unconsumed one is consumed while the UI shows the purchasing state.
        foreach(var package in _packages)
        {
            var sku = package._data.sku;
            if(IAPManager.instance.HasOwedSku(sku))
            {
                FC.Debug.Log("IAPScreen: found owed sku: " + sku);
                PurchaseComplete(sku);
                break;
            }
            else if(IAPManager.instance.HasUnconsumedSku(sku))
            {
                FC.Debug.Log("IAPScreen: found unconsumed sku: " + sku);
                SetUiToPurchasingState();
                IAPManager.instance.ConsumeSku(sku);
                break;
            }
        }
    }

    /// <summary>
    /// Attempt to find the package definition we represent the given sku.
    /// NOTE: can be null!
    /// </summary>
    public IAPPackageData GetPackageForSku(string sku)
    {
        // Returns the first displayed package with a matching SKU, or null. PurchaseComplete
        // treats null as an error.
        foreach ( var package in _packages )
        {
            if ( package._data.sku == sku )
            {
                return package._data;
            }
        }

        return null;
    }

	void Update()
	{

	}

    void SetUiToPurchasingState()
    {
        this._doingPurchase = true;
        this.ShowSpinner(true);
        this.SetButtonStatus(false);
		ClearError();        
    }

	private void DoPurchase()
	{
        // Re-entry guard: extra clicks while a purchase is pending do nothing.
        if(this._doingPurchase)
        {
            return;
        }

        SetUiToPurchasingState();

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.coin_store)
            {
                interaction = "click",
                promo = this._promo == null ? string.Empty : this._promo._id,
                store = this._promo == null ? "default" : this._promo._info._coinStoreName,
                segment = this._promo == null ? string.Empty : this._promo._info._segmentName,
                val = 1,
                sku = this._selectedPackage.baseSku,
                discount = this._selectedPackage.percentDiscount,
                refer = _refer,
                secs = Time.time - _windowOpenTime,
            },
            true);

        List<TrackingEvent> events = new List<TrackingEvent>
        {
            new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.coin_store)
            {
                store = this._promo == null ? "default" : this._promo._info._coinStoreName,
                promo = this._promo == null ? string.Empty : this._promo._id,
                segment = this._promo == null ? string.Empty : this._promo._info._segmentName,
                interaction = "purchase",
                sku = this._selectedPackage.baseSku,
                usd = this._selectedPackage.dollarPrice,
                discount = this._selectedPackage.percentDiscount,
                vip_exp_source = (ulong)this._selectedPackage.GetFinalVIPPointsAmount(),
                secs = Time.time - this._windowOpenTime,
                refer = _refer,
                mmpName = "IAP",
            }
        };

        IAPManager.instance.Purchase(this._selectedPackage, events);
	}

    /// <summary>
    /// Purchase cancelled or failed
    /// </summary>
    void PurchaseError(string msg)
    {
        // Unity's overloaded equality treats a destroyed component as null, so a late callback
        // after destruction stops here.
        if(this == null)
        {
            return;
        }

        // The lock is cleared before the visibility check, so an error that arrives while the
        // window is hidden still lets a later showing purchase.
        this._doingPurchase = false;

        if(this.gameObject == null || !_shown || _inStateTransition)
        {
            return;
        }

        if(ConsoleLog.instance != null)
        {
            FC.Debug.Log("PurchaseError");
            FC.Debug.Log(msg);
        }

        this.StopAllCoroutines();
		ShowSpinner(false);
		if(_errorText != null)
		{
            this._errorText.text = msg;
        }
		SetButtonStatus(true);
    }

    /// <summary>
    /// Purchased success
    /// </summary>
    void PurchaseComplete(string sku)
    {
        // If the window is closed or in transition, the purchase goes to the manager's pending-SKU
        // dialog instead of being credited here.
        if(!_shown || _inStateTransition)
        {
            string s = "IAPScreen: purchase success but our window is closed.";
            RemoteSaves.instance.UploadUserError("IAP", s, true);
            this._doingPurchase = false;
            IAPManager.instance.ShowPendingSkuDialog(sku, true, false);
            return;
        }


        this.StopAllCoroutines();
        ShowSpinner(false);

        IAPPackageData package = GetPackageForSku(sku);
        if(package == null)
        {
            string msg = "purchase complete but we cant find a package for this sku. " + sku;
            FC.Debug.Log(msg);
            // Goes through PurchaseError so the buttons unlock and the message shows.
            PurchaseError(msg);
            return;
        }

        // Now that we have a competent package,
        // add to our unverified all encompassing list which will continue to try to verify with remotesaves until confirmed.
        FC.Debug.Log("IAPScreen.PurchaseComplete: Adding unverified sku and giving credits: " + sku);
        // The SKU is recorded as unverified before the credits are granted.
        IAPManager.instance.AddPurchasedSkuUnverified(sku);

        GiveCreditsForPurchase(package);

        this._doingPurchase = false;

        Hide();

        UiManager.instance.ShowIAPPostPurchase(package);
    }

    void GiveCreditsForPurchase(IAPPackageData package)
    {
		if(GameSettings.instance._isClassic)
		{
			SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19f);
		}
		else
		{
            FCSoundClip spinTreasureSound = AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount);
            if (spinTreasureSound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(spinTreasureSound);
            }
        }

        // Truncated to int, so 18000.9 coins become 18000.
        int finalAmount = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);
        Brain.instance._credits.AddCredits(finalAmount, true, CreditBalanceModel.Giver.IAP, GameSettings.instance._isClassic ? finalAmount / 17 : 0);

        if (RegularWinMessages.instance != null)
        {
            RegularWinMessages.instance.ShowWinAmount(finalAmount);
        }

        // VIP points go in with AddPointsNoMult, because GetFinalVIPPointsAmount has already
        // applied any VIP point multiplier.
        Brain.instance._vipManagerModel.AddPointsNoMult(package.GetFinalVIPPointsAmount(), TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);
    }


    protected override bool Advance()
	{
        // Reports true during a state transition or while a purchase is pending.
        if( this._inStateTransition )
        {
            return true;
        }

        return this._doingPurchase;
    }

    void ShowSpinner(bool status)
    {
        if(this._spinner != null)
		{
			// The spinner moves even when it is being hidden. Its position is the zero vector
			// until a tile with an anchor has been selected.
			_spinner.transform.position = this._spinnerPosition;
		}
		if(_spinner != null)
        {
            this._spinner.gameObject.SetActive(status);
        }
    }

	private void ShowCollectChestWindow()
	{
		// Only when a slot machine is loaded and out of coins, and either the bonus chest timer
		// has run out or the daily gift is ready.
		if(SlotMachine.instance._loaded && SlotMachine.instance.CheckForOutOfCoins(false, false))
		{
			if(!Bonus.instance._BonusChestTimerStillHasTimeLeft ||
                DailyGiftController.instance._IsGiftReady)
            {
				UiManager.instance.ShowCollectChestWindow();
			}
		}
	}

    internal static void ClearError()
    {
        // Static so callers without a reference can clear the message. It does nothing when
        // instance or _errorText is null.
        if ( instance != null && instance._errorText != null )
            instance._errorText.text = string.Empty;
    }
}
