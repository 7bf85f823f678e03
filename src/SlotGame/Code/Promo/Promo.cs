/*
 * One promo in the scene, with its lobby art, full-screen window prefab or IAP screen, PromoInfo
 * data and timer. Awake clamps the show interval and hides the art, and Start creates the timer
 * with an end time from PromoManager. InitializePromo registers the promo with PromoManager once
 * and, unless a slot machine is open, CreatePromo swaps in lobby art and may auto-open the
 * full-screen window. CreateFullScreenPromo builds the window, logs a view and reports its close
 * back to PromoManager. Purchases from that window go through StartSKUBundleIAP and
 * PurchaseIAPPackage, gated by _canPurchase.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class Promo : MonoBehaviour
{
	[SerializeField]
	public GameObject _fullScreenPromoWindowPrefab;

	public GameObject _lobbyPromo;

	[HideInInspector]
	public GameObject _lobbyPromoCard;
	[HideInInspector]
	public GameObject _fullScreenPromoWindow;

	public PromoActionType[]	_promoActions;

	public IAPPackageData[] _iapPackageDatas;
	public IAPScreen _iapScreen;


	/// <summary>
	/// Range only limits the inspector slider; Awake raises lower values to 5.
	/// </summary>
	[Range(5, 1000)]
	[Tooltip("Right now this is only used for auto full screen promos")]
	public int	_minutesBetweenShows;			//How much time must be in between full screen showings of the promo.
	public string	_validTheme = string.Empty;		//Preferred theme they will start in when selecting to play this promo.
	[Tooltip("Will be overwritten if loaded in externally")]
	[HideInInspector]
	public string	_id = string.Empty;
	/// <summary>
	/// Starts at MinValue so the first ReadyToShow check sees a huge gap and passes the interval
	/// test.
	/// </summary>
	public DateTime	_lastShowTime = DateTime.MinValue;	//The last time we tried showing a promo.

	public PromoInfo 	_info;
	public PromoTimer 	_timer; //Our dynamic timer for this promo.   Starts when the promo info is loaded in.

	//iapPackageData
	public IAPPackageData	_createdPurchasePackage;

	//Track if we have initialized this promo yet
	protected bool _initialized = false;
	// Prevent Rapid Purchasing Flag
	private bool _canPurchase = false;

	private string _refer;

	//readyToShow
	public bool ReadyToShow 
	{
		get
		{
            // Needs a window prefab, an active promo and more than _minutesBetweenShows since the
            // last show; with an interval of 5 and a show 3 minutes ago it is false.
            return _fullScreenPromoWindowPrefab != null && _info.IsCurrentlyActivePromo() &&
                        (DateTime.UtcNow - _lastShowTime).TotalMinutes > _minutesBetweenShows;
		}
	}

	public bool IsThemeUnlockPromo()
	{
		if(_promoActions != null && _promoActions.Length > 0)
		{
			for (int i = 0; i < _promoActions.Length; i++ ) 
			{
				if(_promoActions[i] == PromoActionType.ThemeUnlock )
				{
					return true;
				}
			}

		}
		return false;
	}

    public void Awake()
    {
        //Ensure that the min minutes between shows is at least 5
        if (_minutesBetweenShows < 5)
        {
            _minutesBetweenShows = 5;
        }
        
        if (_lobbyPromo != null)
        {
            _lobbyPromo.SetActive(false);
        }

        if (_fullScreenPromoWindowPrefab != null)
        {
			_fullScreenPromoWindowPrefab.SetActive(false);
        }        
    }
	public void Start()
	{
		// The timer is keyed by _id and gets its end time from PromoManager for this promo's info.
		_timer = new PromoTimer(_id, true);
		_timer._endTIme = PromoManager.instance.GetAndSetEndTimeForPromoId(_info);
	}

	public void PotentiallyDeletePromo()
	{
		if(!_info.IsCurrentlyActivePromo())
		{
			DestroyPromo();
		}
	}

	public void DestroyPromo()
	{
		FC.Debug.Log("Destroying promo!!! " + _id);

        // PromoManager is told before Destroy, while this component is still intact.
        PromoManager.instance.ProcessDeletedPromo(this);

		Destroy(this.gameObject);
	}

    public void InitializePromo(bool resetShowPromo = false)
    {
        FC.Debug.Log(string.Format("Initializing promo {0} - Id({1}) Segment({2})", this.gameObject.name, _id, _info._segmentName));

		// _initialized keeps ProcessNewPromo to one call per promo even if InitializePromo runs
		// again.
		if(!_initialized)
		{
        	PromoManager.instance.ProcessNewPromo(this);
			_initialized = true;
		}

		// While UiManager is in the SlotMachine state the promo is registered, but its lobby art
		// and auto popup are not created.
		if (UiManager.instance._state == UiState.SlotMachine)
		{
			return;
		}

		CreatePromo();		
    }

	public void CreatePromo()
	{
		transform.localPosition = Vector3.zero;
		// Points the Canvas at the screen camera of the UI tk2d camera found by name, so that
		// object must exist.
		GetComponent<Canvas>().worldCamera = GameObject.Find("tk2dCamera - UI").GetComponent<tk2dCamera>().ScreenCamera;

		for (int i = 0; i< _promoActions.Length; i++)
		{
			if (_promoActions[i] == PromoActionType.LobbyPromo && UILobby.instance._promoTile != null)
			{
				UILobby.instance._promoTile.ReplacePromoTileArt(_lobbyPromo);
			}

            // Auto-opening is skipped while a full-screen window is up; TryShowFullScreenWindow
            // also checks that the UI state is Normal.
            if (_promoActions[i] == PromoActionType.AutoOpenFullScreenPromo && UiManager.instance._state != UiState.FullScreenWindow)
            {
                TryShowFullScreenWindow();
            }
        }
    }

	public bool TryShowFullScreenWindow()
	{
        if (PromoManager.ShouldShowPromo() && _fullScreenPromoWindowPrefab != null && ReadyToShow && UiManager.instance._state == UiState.Normal)
        {
            // Stamping the time before showing makes ReadyToShow refuse another automatic show for
            // _minutesBetweenShows minutes.
            _lastShowTime = DateTime.UtcNow;
            UiManager.instance.ShowPromoPopup(this, null, "auto", null);
            return true;
        }
        return false;
	}

    public FullScreenWindow CreateFullScreenPromo(string reference)
    {
		// A promo with an IAP screen uses it instead of the generic window prefab.
		var isIAP = _iapScreen != null;
		_refer = reference;

		GameObject window = null;

		if(!isIAP)
		{
            window = Instantiate(_fullScreenPromoWindowPrefab) as GameObject;
		}
		else
		{
			IAPScreen iapSale = Instantiate(_iapScreen) as IAPScreen;
			window = iapSale.gameObject;
		}

		// Each new window re-enables purchasing; PurchaseIAPPackage clears it and
		// ResetPurchaseState sets it again.
		_canPurchase = true;

        window.SetActive(true);
        _fullScreenPromoWindow = window.gameObject;
        FullScreenWindow fullScreenWindow = window.GetComponent<FullScreenWindow>();

        fullScreenWindow.AddOnCloseCallback(OnPromoWindowClosed);

        // support for multiple skus
        var skus = new System.Text.StringBuilder();
        // Joins the sku of every combo with commas, so three combos a, b and c give "a,b,c".
        for (int i = 0, iMax = _info.NumCombos; i < iMax; ++i)
        {
            skus.Append(_info.GetCombo(i)._sku);
            if ((i + 1) != iMax)
            {
                skus.Append(",");
            }
        }
       

        // The view event is sent only for windows built from the prefab, not for IAP screens.
        if (!isIAP)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, (isIAP ? TrackingEventType.iapOffer : TrackingEventType.saleOffer))
            {
                sku = skus.ToString(), store = _info._coinStoreName,
                promo = _id, segment = _info._segmentName, interaction = "view", refer = _refer, val = 1,
            }, true);
        }

        return fullScreenWindow;
    }

    private void OnPromoWindowClosed()
    {
        PromoManager.instance.OnPromoWindowClosed(this);
    }

    //OpenFullScreenPromoWindow
    public void OpenFullScreenPromoWindow()
    {
    }

    //CloseFullScreenPromoWindow
    public void CloseFullScreenPromoWindow()
    {
        // Clearing the reference after Hide makes a second call do nothing.
        if (_fullScreenPromoWindowPrefab != null && _fullScreenPromoWindow != null)
        {
			_fullScreenPromoWindow.GetComponent<FullScreenPromo>().Hide();
            _fullScreenPromoWindow = null;
        }
    }

    //Called from full screen promo window
    public void StartSKUBundleIAP(int index = 0)
    {
		if (_canPurchase && _info != null)
        {
			PromoInfo.ComboInfo ci = _info.GetCombo(index);
			// A combo needs a sku and a positive coin amount; the index is stored so
			// PurchaseIAPPackage reads the same combo through GetPurchasingCombo.
			if (ci != null && ci._sku != null && ci._coinAmount > 0)
            {
				_info._purchasingCombo = index;
                _createdPurchasePackage = new IAPPackageData((float)ci._coinAmount, ci._sku, (float)ci._vipPoints);
                PurchaseIAPPackage(_createdPurchasePackage);
            }
        }
    }

	public void ResetPurchaseState()
	{
		_canPurchase = true;
	}

    void PurchaseIAPPackage(IAPPackageData packageToPurchase)
    {        
		var fullScreenPromo = _fullScreenPromoWindow.GetComponent<FullScreenPromo>();
        if (fullScreenPromo == null)
        {
            FC.Debug.LogError("Promo.PurchaseIAPPackage: FullScreenPromo window is null! not purchasing.");
            return;
        }

		// IsPurchasing on the window and _canPurchase both block a second purchase while one is
		// under way.
		if(fullScreenPromo.IsPurchasing())
		{
			FC.Debug.Log("ALREADY PURCHASING!");
			return;
		}

		_canPurchase = false;
		fullScreenPromo.SetUiToPurchasingState();

        // A package with no VIP points gets them from IAPManager by sku.
        if (packageToPurchase.vipPoints == 0)
        {
            packageToPurchase.vipPoints = IAPManager.instance.GetVipPointsForSku(Brain.instance, packageToPurchase.sku);
        }

        FC.Debug.Log("Promo: PurchaseIAPPackage: " + packageToPurchase.sku);

		var usedCombo = _info.GetPurchasingCombo();
		double coins = usedCombo._coinAmount;

        // Coin transaction analytics
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo)
        {
            promo = _id, segment = _info._segmentName, refer = _refer,
            sku = packageToPurchase.baseSku, discount = packageToPurchase.percentDiscount,
            secs = (float)_lastShowTime.Subtract(DateTime.UtcNow).TotalSeconds,
            interaction = "click", val = 1,
        }, true);

        // The purchase event carries the combo's coin, key and exp amounts cast to unsigned
        // integers and goes to IAPManager with the package. Its secs is _lastShowTime minus now,
        // so a window shown 30 seconds earlier gives -30.
        List<TrackingEvent> trackingEvents = new List<TrackingEvent>{ new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.promo)
        {
            promo = _id, segment = _info._segmentName, refer = _refer, interaction = "purchase",
            sku = packageToPurchase.baseSku, usd = packageToPurchase.dollarPrice, discount = packageToPurchase.percentDiscount,
            coin_source = (UInt64)coins, key_source = (UInt64)usedCombo._keyAmount,
            exp_source = (UInt64)usedCombo._expAmount, vip_exp_source = (UInt64)packageToPurchase.vipPoints,
            secs = (float)_lastShowTime.Subtract(DateTime.UtcNow).TotalSeconds, val = 1, mmpName = "IAP",
        }};
        
        IAPManager.instance.Purchase(packageToPurchase, trackingEvents);
    }

    //From full screen promo window
    public virtual void PlayMachine()
    {
        FC.Debug.Log("Promo play button pressed! Playing machine " + _validTheme);

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.promo)
        {
            promo = _id, segment = _info._segmentName,
            interaction = "click", refer = _refer, val = 1
        }, true);

        // The window is closed before the lobby switches to _validTheme.
        CloseFullScreenPromoWindow();
        UILobby.instance.SelectTheme(_validTheme, true, 1f, true);
    }

    public override string ToString()
    {
        return string.Format("{0} {1}", _refer, _info);
    }
}
