/*
 * Wraps Google Play in-app billing, through the Prime31 GoogleIAB plugin events, for a Unity game.
 * It queries the store for coin, promo and unlock skus, caches their localized prices, starts
 * purchases, consumes them, and turns every store result into success, fail or query-inventory
 * callbacks that UI code registers with AddCallbacks. The single _iapStoreState field tracks the
 * one store operation in flight. A request that arrives while that field is busy is parked in the
 * _pendingIap fields and replayed by RunPendingIapCommand after RunFailCb, RunSuccessCb or
 * RunQueryInventoryCb finishes. Paid skus stay in the persisted owedSkus set until
 * AddPurchasedSkuUnverified removes them, so restore and pending-purchase dialogs can point the
 * player back to goods not yet claimed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;


/// <summary>
/// Not a MonoBehaviour: coroutines and wait timers run through Brain.instance, and the constructor
/// publishes itself in the static instance field, so DataPersister.instance must already exist when
/// it is built.
/// </summary>
public class IAPManager{
  #region variable declaration
  //------- Constants ---------
  public const string REAL_SKU_PREFIX ="jbc.";

  //------- Constants ---------
  public const string SKU_PREFIX ="";

  public const string OTHER_PLATFORM_SKU_PREFIX ="jbc.";

  public static bool IsFreeIap ()
  {
    return false;
  }

  /// <summary>
  /// Capacity of the persisted receipt history; AddReceipt appends until this many entries exist
  /// and then overwrites slots in ring order.
  /// </summary>
  public const int IAP_RECEIPT_LIST_SIZE=100;

  /// <summary>
  /// Points at the most recently constructed manager; GetPackageDataSize and GetPackageData read
  /// package data through it rather than through this.
  /// </summary>
  public static IAPManager instance;

  //contains the skus for the purchase window
  public IAPPackageData[]_packageData;
  /// <summary>
  /// Product id to localized price string from successful inventory queries; entries are only
  /// added, so a sku keeps the first price it was seen with for the life of this manager.
  /// </summary>
  public Dictionary<string,string>_skuPrices=new Dictionary<string,string>();//initialized in event

  /// <summary>
  /// Set once the billing service reports it is available; required before any inventory query
  /// starts, while _billingSupported additionally needs a successful query.
  /// </summary>
  bool _billingPreSupported;
  /// <summary>
  /// True only after an inventory query succeeds; cleared by a failed query or the not-supported
  /// event, and checked by Purchase and ConsumeSku before any store call.
  /// </summary>
  public bool _billingSupported;

  /// <summary>
  /// Ids the store reported as purchased but not yet consumed; a successful consume removes the id,
  /// and Purchase consumes instead of buying again when the requested sku is here.
  /// </summary>
  public HashSet<string>_unconsumedPurchases=new HashSet<string>();//initialized in event, and not saved in persisted data

  #region success and fail callbacks
  /// <summary>
  /// Multicast lists filled by AddCallbacks; each one is invoked only from its matching Run...Cb
  /// method.
  /// </summary>
  private event System.Action _queryInventoryCb;
  private event System.Action<string>_failCb;
  private event System.Action<string>_successCb;
  #endregion

  /// <summary>
  /// Accumulates verified dollars in AddPurchasedSkuVerified; nothing in this class lowers it after
  /// construction.
  /// </summary>
  public float _USDSpendToday;
  #endregion

  #region constructor

  /// <summary>
  /// Registers for data loads and every billing event, then starts billing initialization; the
  /// result arrives later through BillingSupportedEvent or BillingNotSupportedEvent.
  /// </summary>
  public IAPManager ()
  {
    instance=this;
    _billingPreSupported=false;
    _billingSupported=false;
    _USDSpendToday=0;
    _packageData=PersistedDataChangeInfoPurchase._defaultPackages;//note that this is replaced on load with the current sku list
    #region setting up callbacks
    // OnDataLoaded empties the unconsumed set on every load, since that set mirrors only the last
    // inventory query and is not part of the saved data.
    DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);

    // These are static plugin events, so every constructed manager adds its own subscription and
    // each later instance also receives every event.
    Prime31.GoogleIABManager.billingSupportedEvent +=new System.Action(BillingSupportedEvent);
    Prime31.GoogleIABManager.billingNotSupportedEvent +=new System.Action<string>(BillingNotSupportedEvent);
    Prime31.GoogleIABManager.queryInventorySucceededEvent +=new System.Action<List<Prime31.GooglePurchase>,List<Prime31.GoogleSkuInfo>>(QueryInventoryEventAndroid);
    Prime31.GoogleIABManager.queryInventoryFailedEvent +=new System.Action<string>(QueryInventoryFailedEvent);
    Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent +=new System.Action<string,string>(PurchaseCompleteAwaitingVerificationEvent);
    Prime31.GoogleIABManager.purchaseSucceededEvent +=new System.Action<Prime31.GooglePurchase>(PurchaseSucceededEvent);
    Prime31.GoogleIABManager.purchaseFailedEvent +=new System.Action<string,int>(PurchaseFailedEvent);
    Prime31.GoogleIABManager.consumePurchaseSucceededEvent +=new System.Action<Prime31.GooglePurchase>(ConsumePurchasedEventAndroid);
    Prime31.GoogleIABManager.consumePurchaseFailedEvent +=new System.Action<string>(ConsumePurchasedFailEvent);
    #endregion

    _queryInventoryRetries=0;

    if (_billingSupported)//we are already ready to go! init probably was called twice
    {
      FC.Debug.Log("IAPManager: init but _billingSupported, so not doing anything");
      return;
    }
    else if (_billingPreSupported)//already called BillingSupportedEvent
    {
      FC.Debug.Log("IAPManager: init but _billingPreSupported, so calling BillingSupportedEvent()");
      BillingSupportedEvent();
    }
    else//regular case
    {
      Prime31.GoogleIAB.enableLogging(false);
      Prime31.GoogleIAB.setAutoVerifySignatures(true);
      Prime31.GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
    }
  }

  private void OnDataLoaded(PersistedData persistedData)
  {
    _unconsumedPurchases.Clear();
  }
  #endregion

  #region cross-platform-necessary getter methods
  /// <summary>
  /// Must run after construction: GotTuningData sets the flag without which QueryInventory and
  /// QueryInventoryInternal return early, so no inventory query happens before this callback fires.
  /// </summary>
  public void AfterLoaded()
  {
    TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);//this has to be randomly called after init _packageData, so I have to just do this
  }

  /// <summary>
  /// Returns the highest valid index, not the count; with six base packages it returns 5.
  /// </summary>
  public int GetPackageDataSize()
  {
    return (instance._packageData.Length-1);
  }
  /// <summary>
  /// Searches the active list from GetPackageData, so a running coin store promo's packages are
  /// searched instead of the base list; an empty list logs two errors and a miss logs one, and both
  /// return null.
  /// </summary>
  public IAPPackageData GetPackageDataBySku(string sku)
  {
    //use sku to get price and coin amount
    var pd = GetPackageData();
    if (pd != null && pd.Length > 0)
    {
      for (int i=0,l=pd.Length; i<l; i++)
      {
        if (pd[i].sku == sku)
        {
          return pd[i];
        }
      }
    }
    else
    {
      FC.Debug.LogError("IapManager.GetPackageDataBySku: no data");
    }
    FC.Debug.LogError("IapManager.GetPackageDataBySku: can't find package for sku "+sku);
    return null;
  }
  /// <summary>
  /// Indexes the base list directly, ignoring any promo, and throws for an index outside 0 to
  /// GetPackageDataSize().
  /// </summary>
  public IAPPackageData GetPackageDataByIndex(int index)
  {
    return _packageData[index];
  }

  /// <summary>
  /// A coin store promo returned by PromoManager replaces the base packages entirely rather than
  /// adding to them.
  /// </summary>
  public IAPPackageData[]GetPackageData()
  {
    Promo promo = PromoManager.instance.GetCoinStorePromo();
    if(promo!=null)
    {
      return promo._info._iapPackageData;
    }
    else
    {
      return instance._packageData;
    }
  }
  #endregion

  #region android-specific stuff
  /// <summary>
  /// Replaces the package list from tuning coin purchase data; if billing came up earlier,
  /// BillingSupportedEvent is replayed so the inventory query skipped for lack of tuning data now
  /// runs.
  /// </summary>
  private void GotTuningData(TuningData td)
  {
    _gotTuningData=true;
    PersistedDataChangeInfoPurchase.UpdateCoinPackages(string.Empty,td.coinPurchaseData,out _packageData);
    if (_billingPreSupported)
    {
      BillingSupportedEvent();
    }
  }

  /// <summary>
  /// A sku counts as valid only if an inventory query returned a price for it, so null or empty
  /// skus and every sku before the first successful query are rejected.
  /// </summary>
  public bool IsValidSku(string sku)
  {
    if (string.IsNullOrEmpty(sku))
    {
      return false;
    }
    if (_skuPrices != null)
    {
      if (_skuPrices.ContainsKey(sku) || ((!string.IsNullOrEmpty(string.Empty) && (_skuPrices.ContainsKey(string.Empty+sku)))))
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A known owed or unconsumed sku is shown at once with force, so the dialog cooldown cannot hide
  /// it; without billing a failure dialog appears; otherwise a forced query runs and, because
  /// _restorePurchasesAttempt is set, its success or failure handler reports the restore result.
  /// </summary>
  public void RestorePurchases()
  {
    var pendingSku = HasOwedOrUnconsumedSku();
    if (!string.IsNullOrEmpty(pendingSku))
    {
      ShowPendingSkuDialog(pendingSku, force: true, showNoPurchasesToRestoreForPromo: true);
    }
    else if (!_billingPreSupported || !_billingSupported)
    {
      UiManager.instance.ShowGenericDialog("Restore Purchases Failed", "Restore Purchases failed: billing is not supported. \nRestarting the app or your phone might fix this.", null, "Ok", "No");
    }
    else
    {
      _restorePurchasesAttempt = true;
      RefreshPurchaseData();
    }
  }
  /// <summary>
  /// When the given sku is already unconsumed or owed, no store call is made and the query
  /// callbacks fire at once; otherwise a query starts only if billing came up, after resetting the
  /// retry counter and the last init error.
  /// </summary>
  public void RefreshPurchaseData (string sku = null, bool force = true)
  {
    if (!string.IsNullOrEmpty(sku) && HasUnconsumedSku(sku))
    {
      RunQueryInventoryCb();
    }
    else if (!string.IsNullOrEmpty(sku) && HasOwedSku(sku))
    {
      RunQueryInventoryCb();
    }
    else if (_billingPreSupported)
    {//this refreshes/caches the skus or something for google iap or whatever amazon equivalent I wrote
      // With the error cleared, a later Purchase or ConsumeSku failure shows the generic store
      // message until a new query failure records text.
      _billingInitError = null;
      _queryInventoryRetries = 0;
      QueryInventory(force);
    }
  }


  /// <summary>
  /// Can run more than once, from the plugin and again from GotTuningData; QueryInventoryCor logs
  /// and skips the extra call while a query is already in flight.
  /// </summary>
  private void BillingSupportedEvent()
  {
    _billingPreSupported=true;
    FC.Debug.Log("IAPManager: BillingSupportedEvent, got tuning data = "+_gotTuningData);
    QueryInventory();//this repopulates skus and stuff for google iap and amazon equivalents
  }


  /// <summary>
  /// Does nothing before tuning data arrives; GotTuningData catches up by calling
  /// BillingSupportedEvent later.
  /// </summary>
  private void QueryInventory(bool force = true)
  {
    if (_gotTuningData)
    {
      Brain.instance.StartCoroutine(QueryInventoryCor(force));
    }
  }


  /// <summary>
  /// Minimum seconds between unforced inventory queries.
  /// </summary>
  const float QUERY_INVENTORY_TIMEOUT = 30;
  float _nextQueryInventoryTime;
  /// <summary>
  /// Ends in its first step with no waiting. When another operation is busy the query is queued,
  /// but if the busy operation is itself a query the request is simply dropped.
  /// </summary>
  IEnumerator QueryInventoryCor(bool force)
  {
    if (_iapStoreState != IapStoreState.nothing)
    {
      FC.Debug.Log("IAPManager: QueryInventoryCor: not querying inventory because we're already doing something: "+_iapStoreState.ToString());
      if (_iapStoreState != IapStoreState.doingQueryInventory)
      {
        _pendingIapCommand = IapStoreState.doingQueryInventory;
        _pendingIapForceQueryInventory = force;
      }
    }
    else if (!_billingPreSupported)
    {
      FC.Debug.Log("IAPManager: QueryInventoryCor: not querying inventory because _billingPreSupported = false");
    }
    else if (force || Time.time >= _nextQueryInventoryTime)
    {
      // The next-allowed time is set on forced queries too, so an unforced query right after a
      // forced one is throttled: forced at 100 s sets 130 s, and an unforced call at 120 s only
      // logs.
      _nextQueryInventoryTime = Time.time + QUERY_INVENTORY_TIMEOUT;
      QueryInventoryInternal();
    }
    else
    {
      FC.Debug.Log("IAPManager: QueryInventoryCor: not querying inventory because time. "+Time.time.ToString()+" vs "+_nextQueryInventoryTime.ToString());
    }
    yield break;
  }

  /// <summary>
  /// Builds the sku list from base packages, tuning promo skus and three fixed unlock skus, then
  /// starts one store query. QueryInventoryFailedEvent and ConsumePurchasedFailEvent call it
  /// directly, bypassing QueryInventoryCor, which is why it checks the store state again.
  /// </summary>
  private void QueryInventoryInternal()
  {
    if (!_gotTuningData)
    {
      // tuning data might have come in first
      return;
    }
    // Promo packages from GetPackageData are not read here; promo skus reach the store only
    // through the tuning promoSkus list.
    var coinSkus = new List<string>();
    for (int i=0; i<_packageData.Length; i++)
    {
      if (_packageData[i].sku != null)
      {
        coinSkus.Add(GetOverrideSku(_packageData[i].sku));
      }
    }
    if (TuningDataManager._data.promoSkus != null)
    {
      foreach (var promoSku in TuningDataManager._data.promoSkus)
      {
        coinSkus.Add(GetOverrideSku(promoSku));
      }
    }
    coinSkus.Add(GetOverrideSku("unlock1_99"));
    coinSkus.Add(GetOverrideSku("unlock2_99"));
    coinSkus.Add(GetOverrideSku("unlock4_99"));

    // Unlike QueryInventoryCor this always queues while busy, even behind another query, and the
    // replay is forced.
    if (_iapStoreState != IapStoreState.nothing)
    {
      FC.Debug.Log("IAPManager: QueryInventoryInternal: not querying inventory because we're already doing something: "+_iapStoreState.ToString());
      _pendingIapCommand = IapStoreState.doingQueryInventory;
      _pendingIapForceQueryInventory = true;
    }
    else
    {
      // The waiter is started before the store call; RunQueryInventoryCb, RunFailCb and
      // RunSuccessCb each cancel it.
      Brain.instance.RunIapQueryInventoryWaiter();
      _iapStoreState = IapStoreState.doingQueryInventory;
      FC.Debug.Log("IAPManager: QueryInventoryInternal: querying inventory with "+coinSkus.Count.ToString("N0")+" skus. Skus: "+string.Join(", ",coinSkus.ToArray()));
      Prime31.GoogleIAB.queryInventory(coinSkus.ToArray());
    }
  }

  /// <summary>
  /// Identity mappings between game skus and store product ids; every id sent to the store goes
  /// through GetOverrideSku and every id coming back through GetNormalSku, so the two must stay
  /// inverse if either changes.
  /// </summary>
  public static string GetOverrideSku(string sku)
  {
    return sku;
  }

  public static string GetNormalSku(string sku)
  {
    return sku;
  }

  /// <summary>
  /// Leaves _billingPreSupported untouched, so an earlier support report still lets
  /// RefreshPurchaseData start queries; no callbacks run, so a waiting caller gets no fail callback
  /// from here.
  /// </summary>
  private void BillingNotSupportedEvent(string error)
  {
    _billingSupported=false;
    _iapStoreState=IapStoreState.nothing;
    FC.Debug.Log("IAPManager: BillingNotSupportedEvent");
    FC.Debug.Log(error);
  }
  private void BillingNotSupportedEvent()
  {
    BillingNotSupportedEvent("Can not get items from Amazon Store.");
  }

  /// <summary>
  /// Converts the plugin lists into GenericStoreProduct entries with normalized ids, so
  /// QueryInventoryEvent handles a single shape.
  /// </summary>
  private void QueryInventoryEventAndroid (List<Prime31.GooglePurchase> purchases,List<Prime31.GoogleSkuInfo> skus)
  {
    var skus2 = new List<GenericStoreProduct>();
    foreach (var sku in skus)
    {
      skus2.Add(new GenericStoreProduct
      {
        productId = GetNormalSku(sku.productId),
        price = sku.price
      });
    }
    var purchases2 = new List<GenericStoreProduct>();
    foreach (var purchase in purchases)
    {
      purchases2.Add(new GenericStoreProduct
      {
        productId = GetNormalSku(purchase.productId),
        purchaseState = purchase.purchaseState
      });
    }
    QueryInventoryEvent(skus2, purchases2);
  }
  /// <summary>
  /// Marks billing usable, records prices, rebuilds the unconsumed set, shows pending-purchase
  /// dialogs, then fires the query callbacks, which may replay a queued command.
  /// </summary>
  private void QueryInventoryEvent (List<GenericStoreProduct> skus,List<GenericStoreProduct> purchases)
  {
    FC.Debug.Log(string.Format("IAPManager: QueryInventoryEvent success. got {0} skus.",skus.Count));
    _queryInventoryRetries = 0;
    _billingSupported=true;
    _iapStoreState = IapStoreState.nothing;
    foreach (var singleProduct in skus)
    {
      if (!_skuPrices.ContainsKey(singleProduct.productId))
      {
        _skuPrices.Add(singleProduct.productId,singleProduct.price);
      }
      FC.Debug.Log(string.Format("IAPManager: got product. sku({0}) price({1})",singleProduct.productId,singleProduct.price));
    }

    bool found = false;
    // Rebuilt from scratch on each success, so an id consumed elsewhere disappears after the next
    // query.
    _unconsumedPurchases.Clear();
    string wantedSkuIfFound = null;
    foreach (var singlePurchase in purchases)
    {
      // Only the Purchased state counts; purchases in any other state are ignored and do not mark
      // anything found.
      if (singlePurchase.purchaseState == Prime31.GooglePurchase.GooglePurchaseState.Purchased)//0
      {
        FC.Debug.Log("got unconsumed purchase. saving it. sku("+singlePurchase.productId+") status("+singlePurchase.purchaseState+")");
        _unconsumedPurchases.Add(singlePurchase.productId);
        // A promo id is remembered instead of shown, and a later non-promo purchase clears it, so
        // the promo reaches ShowPendingSkuDialog only if no non-promo purchase follows it:
        // [promoA, coin5] passes coin5 only, while [coin5, promoA] passes coin5 and then promoA.
        if (singlePurchase.productId.Contains("promo"))
        { //if there are multiple promos hanging around, prefer promos
          wantedSkuIfFound = singlePurchase.productId;
        }
        else
        {
          ShowPendingSkuDialog(singlePurchase.productId, _restorePurchasesAttempt);
          wantedSkuIfFound = null;
        }
        found = true;
      }
    }

    if (!string.IsNullOrEmpty(wantedSkuIfFound))
    {
      ShowPendingSkuDialog(wantedSkuIfFound, _restorePurchasesAttempt);
    }

    // Any owed sku marks found, so a restore attempt with only owed goods does not report that
    // nothing was found.
    if (DataPersister.instance._data.owedSkus != null)
    {
      foreach (var owedSku in DataPersister.instance._data.owedSkus)
      {
        ShowPendingSkuDialog(owedSku);
        found = true;
        break;//only clear dialog once
      }
    }

    // Cleared here so only the query started by RestorePurchases can show the restore result
    // dialog.
    if (_restorePurchasesAttempt)
    {
      _restorePurchasesAttempt = false;
      if (!found)
      {
        ShowNoPurchasesToRestoreDialog();
      }
    }
    RunQueryInventoryCb();
  }

  public void ShowNoPurchasesToRestoreDialog()
  {
    UiManager.instance.ShowGenericDialog("Restore Purchases Failed", "We couldn't find any purchases to be restored.", null, "OK", string.Empty);
  }

  /// <summary>
  /// Earliest time an unforced pending-purchase dialog may appear again; the cooldown is 300
  /// seconds.
  /// </summary>
  float _pendingSkuMessageNextTime;
  const float _pendingSkuMessageCooldown=300;
  /// <summary>
  /// The cooldown starts before the sku kind is checked, so a promo sku, which never displays a
  /// dialog, still blocks unforced dialogs; an unforced call at 10 s blocks the next one until 310
  /// s.
  /// </summary>
  public void ShowPendingSkuDialog(string sku, bool force = false, bool showNoPurchasesToRestoreForPromo = false)
  {
    bool show = false;
    if (force || Time.time >= _pendingSkuMessageNextTime)
    {
      show = true;
      _pendingSkuMessageNextTime = Time.time + _pendingSkuMessageCooldown;
    }

    if (show)
    {
      string steps = null;
      if (sku.Contains("promo"))
      {
        steps = "To get your on-sale purchase, open up the sale window again.\n";
        show = false;
      }
      else if (sku.Contains("unlock"))
      {
        steps = "To claim your unlock, enter any locked machine.\n";
      }
      else
      {
        steps = "To get your coins, open up the Coin Store.\n";
      }
      if (show)
      {
        string msg = string.Format("You have a purchase waiting for you: {0}.\n{1}  If you need additional help, contact us from the Options screen.",sku,steps);
        UiManager.instance.ShowGenericDialog("Found Pending Purchase!", msg, null, "OK", string.Empty);
      }
    }
  }

  /// <summary>
  /// Last inventory query error text, shown by Purchase and ConsumeSku when billing is not
  /// supported.
  /// </summary>
  string _billingInitError;
  /// <summary>
  /// Retries the query immediately up to five times, because the counter is checked against 4
  /// before each increment. The sixth consecutive failure sees the counter at 5 and reports the
  /// error through the fail callbacks instead.
  /// </summary>
  public void QueryInventoryFailedEvent(string error)
  {
    FC.Debug.Log("IAPManager: QueryInventoryFailedEvent");
    FC.Debug.Log(error);
    _billingInitError = error;
    _iapStoreState = IapStoreState.nothing;
    _billingSupported=false;

    // A restore in progress gets its failure dialog on the first failure, even though the retries
    // continue.
    if (_restorePurchasesAttempt)
    {
      _restorePurchasesAttempt=false;
      UiManager.instance.ShowGenericDialog("Restore Purchases Failed", "Restore Purchases failed: could not query the store. "+error, null, "OK", string.Empty);
    }
    if (_queryInventoryRetries <= 4)
    {
      _queryInventoryRetries++;
      QueryInventoryInternal();
    }
    else
    {
      RunFailCb(error);
    }
  }
  private void QueryInventoryFailedEvent()
  {
    QueryInventoryFailedEvent("Can't get list of Amazon items.");
  }
  #endregion



  #region getting info about purchases
  /// <summary>
  /// Returns the cached store price string, or three question marks when the sku has no cached
  /// price yet.
  /// </summary>
  public string GetPriceForSku (string sku)
  {
    if (!string.IsNullOrEmpty(sku) && (_skuPrices != null) && (_skuPrices.ContainsKey(sku)))
    {
      return _skuPrices[sku];
    }
    else
    {
      return "???";
    }
  }
  /// <summary>
  /// Scales the sku's dollar amount by the points-per-dollar rate of a reference package: the entry
  /// just before the first one priced below usd. With prices [99.99, 49.99, 19.99] and usd 49.99,
  /// index 2 is the first below, so index 1 is used and the result equals that package's vipPoints.
  /// </summary>
  public float GetVipPointsForSku(Brain brain, string sku)
  {
    float usd = GetUsdPriceForSku(sku);//amount of dollars we spent on the package
    IAPPackageData ipd = null;
    for (int i=0;i<_packageData.Length;i++)
    {
      if (_packageData[i].dollarPrice < usd)
      {//found the package we can afford
        if (i==0)
        {
          ipd = _packageData[0];//the lowest amount of packages
          break;
        }
        else
        {
          ipd = _packageData[i-1];//the next best package
          break;
        }
      }
    }
    if (ipd==null)
    {//default to the lowest one if it's a really really really cheap package
      ipd = _packageData[5];//arbitrarily chose this one. set to use PackageDataLength -1 if you want the lowest one
    }
    float ratio = ipd.vipPoints / ipd.dollarPrice;//vip points per dollar
    return (ratio * usd);
  }
  /// <summary>
  /// Reads dollars from the sku text instead of asking the store: digits are kept, each underscore
  /// becomes a decimal point, and all other characters are dropped, so unlock4_99 gives 4.99. A
  /// result with two points, such as from coin_4_99, fails to parse, is reported and returns 0; a
  /// null or empty sku returns 12.34.
  /// </summary>
  public float GetUsdPriceForSku (string sku)
  {
    if (string.IsNullOrEmpty(sku))
    {
      RemoteSaves.instance.UploadUserError("MAT", string.Format("GetUsdPriceForSku: sku is null or empty)",sku), false);
      return 12.34f;
    }
    else
    { // get the usd amount from the sku so I don't have to use the stupid google call
      var sb = new StringBuilder();
      for (int i=0,l=sku.Length; i<l; i++)
      {
        char c = sku[i];
        if (char.IsDigit(c))
        {
          sb.Append(c);
        }
        else if (c == '_')
        {
          sb.Append(".");
        }
      }
      var price = sb.ToString();
      if (!string.IsNullOrEmpty(price))
      {
        float f;
        if (float.TryParse(price,out f))
        {
          return f;
        }
      }
      RemoteSaves.instance.UploadUserError("IAP", string.Format("GetUsdPriceForSku: missing sku: {0}",sku), false);
    }
    return 0;
  }
  #endregion

  #region purchase code
  /// <summary>
  /// _dontConsumeNext is set after Purchase returns because Purchase clears it on its store path;
  /// with it set, the success handler leaves the product unconsumed in store inventory.
  /// </summary>
  public void PurchaseWithoutConsume (string sku)
  {
    AddCallbacks(null, PurchaseWithoutConsumeFailCallback, null);
    Purchase(new PurchaseRequest(sku,TreasurePrizeType.None,0), null);
    _dontConsumeNext = true;
  }
  /// <summary>
  /// Removes itself, so this logging handler serves one failure only.
  /// </summary>
  private void PurchaseWithoutConsumeFailCallback (string errorMsg)
  {
    RemoveCallbacks(null, PurchaseWithoutConsumeFailCallback, null);
    FC.Debug.Log("IAPManager: PurchaseWithoutConsume error: "+errorMsg);
  }
  /// <summary>
  /// Stamps every tracking event with the coin amount and VIP bonus before buying; the events list
  /// must not be null because its Count is read.
  /// </summary>
  public void Purchase (IAPPackageData package, List<TrackingEvent> eventsToUploadOnReceiptVerification)
  {
    int numCoins = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);

    // Save the final coin amount in case we can't deduce it, for miscCategory=iap, etc
    for (int i = 0, c = eventsToUploadOnReceiptVerification.Count; i < c; i++)
    {
      TrackingEvent e = eventsToUploadOnReceiptVerification[i];
      e.coin_source = (ulong) numCoins;
      e.vip_bonus = (ulong)package.GetVipAddCoinAmount(Brain.instance._vipManagerModel);
    }

    Purchase(new PurchaseRequest(package.sku,TreasurePrizeType.None,numCoins), eventsToUploadOnReceiptVerification);
  }
  /// <summary>
  /// Checked in order: no save guid fails; an owed sku succeeds without the store; an unconsumed
  /// sku is consumed instead of bought. Otherwise a store purchase starts only if no newer save
  /// exists, no store operation is running and billing is supported.
  /// </summary>
  public void Purchase (PurchaseRequest pr, List<TrackingEvent> eventsToUploadOnReceiptVerification)
  {
    var sku = GetNormalSku(pr._sku);
    FC.Debug.Log("IAPManager: Purchase: "+sku);
    if (DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
    {
      FC.Debug.Log("IAPManager: Purchase: guid is not set yet.");
      RunFailCb("We're still setting up your game. Please try your purchase in a couple of minutes.");
    }
    else if (HasOwedSku(sku))
    {
      FC.Debug.Log("IAPManager: Purchase: already own sku. "+sku);
      _eventsToUploadOnReceiptVerification=eventsToUploadOnReceiptVerification;
      RunSuccessCb(sku);
    }
    else if (HasUnconsumedSku(sku))
    {
      FC.Debug.Log("IAPManager: Purchase: already own sku, but need to consume it. "+sku);
      _eventsToUploadOnReceiptVerification=eventsToUploadOnReceiptVerification;
      ConsumeSku(sku);
    }
    else
    {
      _dontConsumeNext=false;
      if (UiManager.instance._getNewestSave)
      {
        RunFailCb("Error: you have a newer save available. Please return to the lobby.");
      }
      else if (_iapStoreState != IapStoreState.nothing)
      {
        if (_iapStoreState == IapStoreState.doingQueryInventory)
        {

        }
        else
        {
          RunFailCb("Error: invalid state for purchase: "+_iapStoreState.ToString());
        }
        _pendingIapCommand=IapStoreState.doingPurchase;
        _pendingIapSku=sku;
        _pendingTrackingEvents=eventsToUploadOnReceiptVerification;
      }
      else if (!_billingSupported)
      {
        if (string.IsNullOrEmpty(_billingInitError))
        {
          RunFailCb("Error: Store initialization failed.");
        }
        else
        {
          RunFailCb("Store error: "+_billingInitError);
        }
        RefreshPurchaseData();
      }
      else
      {
        // The state, sku and events are set before the store call so the result handlers can read
        // them; the save guid goes to the store as the second argument, and a fresh
        // IapSignatureCheck awaits this purchase's receipt.
        _iapStoreState = IapStoreState.doingPurchase;
        _purchaseSku = sku;
        _eventsToUploadOnReceiptVerification=eventsToUploadOnReceiptVerification;
        Brain.instance.RunIapStoreWaiter();
        SocialNetworkFacebook.SetPortraitEnabled();
        _currentIapCheck = new IapSignatureCheck();
        Prime31.GoogleIAB.purchaseProduct(GetOverrideSku(_purchaseSku),DataPersister.instance._data.guid);
      }
    }
  }

  /// <summary>
  /// Same gates as a purchase, but billing is checked before store state. A request made during a
  /// query, or for the sku already queued for consume, is queued without a failure callback.
  /// </summary>
  public void ConsumeSku (string sku)
  {
    sku = GetNormalSku(sku);
    if (UiManager.instance._getNewestSave)
    {
      RunFailCb("Error: you have a newer save available. Please return to the lobby.");
      return;
    }
    FC.Debug.Log("IAPManager: ConsumeSku: "+sku);
    if (!_billingSupported)
    {
      if (string.IsNullOrEmpty(_billingInitError))
      {
        RunFailCb("Error: Store initialization failed.");
      }
      else
      {
        RunFailCb("Store error: "+_billingInitError);
      }
      RefreshPurchaseData();
    }
    else if (_iapStoreState != IapStoreState.nothing)
    {
      if (_iapStoreState == IapStoreState.doingQueryInventory)
      {

      }
      else if (_iapStoreState == IapStoreState.doingConsume && _pendingIapSku == sku)
      {

      }
      else
      {
        RunFailCb("Error: invalid state for consume: "+_iapStoreState.ToString());
      }
      _pendingIapCommand=IapStoreState.doingConsume;
      _pendingIapSku=sku;
    }
    else
    {
      _iapStoreState = IapStoreState.doingConsume;
      _purchaseSku = sku;
      Brain.instance.RunIapStoreWaiter();
      Prime31.GoogleIAB.consumeProduct(GetOverrideSku(_purchaseSku));
    }
  }


  /// <summary>
  /// A missing purchase or id marks the save shady and fails with code 0, which takes the generic
  /// failure branch of PurchaseFailedEvent.
  /// </summary>
  private void PurchaseSucceededEvent (Prime31.GooglePurchase purchase)
  {
    SocialNetworkFacebook.SetPortraitDisabled();
    if (purchase == null || string.IsNullOrEmpty(purchase.productId))
    {
      RemoteSaves.instance.UploadUserError("IAP", "error: GooglePurchase or productId is null", false);
      DataPersister.instance._data.shady = true;
      PurchaseFailedEvent("Store error. Please try again.",0);
    }
    else
    {
      PurchaseSucceededAndReceiptVerifiedEvent(new GenericStoreProduct {productId=GetNormalSku(purchase.productId)});
    }
  }
  IapSignatureCheck _currentIapCheck;
  /// <summary>
  /// Feeds the raw purchase json and signature to the current IapSignatureCheck, creating one if
  /// none exists; the check is dropped once Verify returns true, and otherwise it stays for the
  /// consume step.
  /// </summary>
  private void PurchaseCompleteAwaitingVerificationEvent (string purchaseData, string signature)
  {
    FC.Debug.Log(string.Format("Purchase complete. awaiting verification. json({0}) sig({1})",purchaseData,signature));
    if (_currentIapCheck == null)
    {
      _currentIapCheck = new IapSignatureCheck();
    }
    if (_currentIapCheck.Verify(purchaseData,signature))
    {
      _currentIapCheck = null;
    }
  }

  /// <summary>
  /// A receipt already in the history also marks the save shady as a side effect, besides returning
  /// false.
  /// </summary>
  public bool IsUniqueReceipt(string receipt)
  {
    if (DataPersister.instance._data.iapReceipts.Contains(receipt))
    {
      DataPersister.instance._data.shady = true;
      return false;
    }
    return true;
  }
  /// <summary>
  /// Ring buffer: append until 100 entries, then overwrite slot iapRIdx mod 100 and advance
  /// iapRIdx; with 100 stored and iapRIdx at 102, slot 2 is replaced and iapRIdx becomes 103.
  /// </summary>
  public void AddReceipt(string receipt)
  {
    var receipts = DataPersister.instance._data.iapReceipts;
    if (receipts.Count < IAP_RECEIPT_LIST_SIZE)
    {
      receipts.Add(receipt);
    }
    else
    {
      receipts[DataPersister.instance._data.iapRIdx % IAP_RECEIPT_LIST_SIZE] = receipt;
      DataPersister.instance._data.iapRIdx++;
    }
  }

  /// <summary>
  /// Clears the last purchase error, then either ends the operation for a purchase meant to stay in
  /// inventory, with no success callback, or moves straight to consuming; the success callbacks run
  /// only once the consume succeeds.
  /// </summary>
  private void PurchaseSucceededAndReceiptVerifiedEvent (GenericStoreProduct purchase)
  {
    FC.Debug.Log("IAPManager: Purchase success. Now consuming product: "+purchase.productId);
    _purchaseError=null;
    if (_dontConsumeNext)
    {//this one doesn't get consumed it stays in inventory
      _dontConsumeNext=false;
      _iapStoreState = IapStoreState.nothing;
    }
    else
    {
      _iapStoreState = IapStoreState.doingConsume;
      Brain.instance.RunIapStoreWaiter();
      Prime31.GoogleIAB.consumeProduct(GetOverrideSku(purchase.productId));
    }
  }
  /// <summary>
  /// Code -1 matches neither special case, so only the error text can route this call to the
  /// re-queue or consume branches.
  /// </summary>
  public void PurchaseFailedEvent(string error)
  {
    PurchaseFailedEvent(error, -1);
  }
  /// <summary>
  /// A -1002 bad response re-queues the same operation, sku and events without ending the current
  /// state or running callbacks. Code 7, already owned, queues a consume of the sku. Anything else
  /// ends the operation and runs the fail callbacks. In both queue branches the command waits until
  /// some Run...Cb call replays it.
  /// </summary>
  public void PurchaseFailedEvent(string error, int responseCode)
  {
    FC.Debug.Log("IAPManager: PurchaseFailedEvent: "+responseCode.ToString()+", "+error);
    if (responseCode == -1002 || error.Contains("-1002:Bad response received"))
    {
      _pendingIapCommand=_iapStoreState;
      _pendingIapSku=_purchaseSku;
      _pendingTrackingEvents=_eventsToUploadOnReceiptVerification;
    }
    else if (responseCode == 7 || error.Contains("7:Item Already Owned"))
    {
      _pendingIapCommand=IapStoreState.doingConsume;
      _pendingIapSku=_purchaseSku;
    }
    else
    {
      SendEvents(false, _eventsToUploadOnReceiptVerification);
      SocialNetworkFacebook.SetPortraitDisabled();
      _purchaseError=error;
      _iapStoreState = IapStoreState.nothing;
      RunFailCb(error);
    }
  }

  /// <summary>
  /// RunFailCb and RunSuccessCb both cancel the fail waiter started here, so a store result that
  /// arrives first prevents this cancel message from being delivered through it.
  /// </summary>
  public void OnResumePause()
  {
    Brain.instance.RunIapFailWaiter("Purchase cancelled.");
  }

  /// <summary>
  /// Ends the current operation as failed whatever its kind, records the error and runs the fail
  /// callbacks, which may replay a queued command.
  /// </summary>
  public void AfterFailWait(string error)
  {
    FC.Debug.Log("IAPManager: PurchaseFailedEvent - AfterFailWait: "+error);
    SocialNetworkFacebook.SetPortraitDisabled();
    _purchaseError=error;
    _iapStoreState = IapStoreState.nothing;
    RunFailCb(error);
  }

  /// <summary>
  /// Drops the id from the unconsumed set and rejects a repeated order id. A shady save then grants
  /// only when IapSignatureCheck.Verify calls back ReceiptVerified; any other save grants at once
  /// and is verified afterward with no callbacks. In both branches the events are handed to the
  /// check and then cleared.
  /// </summary>
  private void ConsumePurchasedEventAndroid (Prime31.GooglePurchase purchase)
  {
    if (purchase == null || string.IsNullOrEmpty(purchase.productId))
    {
      RemoteSaves.instance.UploadUserError("IAP", "error: GooglePurchase or productId is null", false);
      DataPersister.instance._data.shady = true;
      PurchaseFailedEvent("Store error. Please try again.",0);
    }
    else
    {
      purchase.productId = GetNormalSku(purchase.productId);
      if (_unconsumedPurchases != null)
      {
        _unconsumedPurchases.Remove(purchase.productId);
      }

      if (StringExtensions.IsNotEmpty(purchase.orderId) && !IsUniqueReceipt(purchase.orderId))
      {
        PurchaseFailedEvent("Not a unique receipt: purchase.orderId", 0);
        DataPersister.instance._data.shady = true;
      }
      else if (DataPersister.instance._data.shady)
      {
        FC.Debug.Log("IAP: shady. verifying receipt first");
        if (_currentIapCheck != null && _currentIapCheck.Verify(purchase, ReceiptVerified, PurchaseFailedEvent, _eventsToUploadOnReceiptVerification))
        {
          _currentIapCheck=null;
        }
        _eventsToUploadOnReceiptVerification=null;
      }
      else
      {
        FC.Debug.Log("IAP: not shady. verifying receipt after");
        ReceiptVerified(purchase);
        if (_currentIapCheck != null && _currentIapCheck.Verify(purchase, null, null, _eventsToUploadOnReceiptVerification))
        {
          _currentIapCheck=null;
        }
        _eventsToUploadOnReceiptVerification=null;
      }
    }
  }

  /// <summary>
  /// Adapter from the plugin purchase to ConsumePurchasedEvent; it also serves as the verification
  /// success callback for shady saves.
  /// </summary>
  private void ReceiptVerified(Prime31.GooglePurchase purchase)
  {
    ConsumePurchasedEvent(new GenericStoreProduct {productId=purchase.productId});
  }
  /// <summary>
  /// Ends the consume operation and runs the success callbacks with the product id, which records
  /// it as owed.
  /// </summary>
  private void ConsumePurchasedEvent (GenericStoreProduct purchase)
  {
    FC.Debug.Log("IAPManager: Consume product success.");
    _iapStoreState = IapStoreState.nothing;
    RunSuccessCb(purchase.productId);
  }
  /// <summary>
  /// For the plugin's consume-before-query error, the state is cleared first, so the fresh query
  /// starts at once, and a consume of the same sku is queued behind it. RunQueryInventoryCb later
  /// drops that consume if the sku is no longer unconsumed. Any other error reports the stored
  /// purchase error in preference to the consume error.
  /// </summary>
  private void ConsumePurchasedFailEvent (string error)
  {
    _iapStoreState = IapStoreState.nothing;
    FC.Debug.Log("IAPManager: ConsumePurchasedFailEvent: "+error);
    if (error.Contains("you cannot consume a project that has not been purchased or if you have not first queried your inventory to retreive the purchases."))
    {
      QueryInventoryInternal();
      _pendingIapSku=_purchaseSku;
      _pendingIapCommand=IapStoreState.doingConsume;
    }
    else
    {
      if (string.IsNullOrEmpty(_purchaseError))
      {
        RunFailCb(error);
      }
      else
      {
        RunFailCb(_purchaseError);
      }
    }
  }

  /// <summary>
  /// Runs at most one queued command, and only when no store operation is active; the queue fields
  /// are cleared before dispatch so the command can queue another. A queued purchase is replayed
  /// with a zero coin count and the saved events.
  /// </summary>
  private void RunPendingIapCommand()
  {
    if (_pendingIapCommand != IapStoreState.nothing)
    {
      if (_iapStoreState != IapStoreState.nothing)
      {
        FC.Debug.LogError("IAPManager: RunPendingIapCommand: ("+_pendingIapCommand+") iap store state is still doing something: "+_iapStoreState);
      }
      else
      {
        FC.Debug.Log("IAPManager: RunPendingIapCommand: running it. command("+_pendingIapCommand+")");
        var pic = _pendingIapCommand;
        var sku = _pendingIapSku;
        var forc = _pendingIapForceQueryInventory;
        var teor = _pendingTrackingEvents;
        _pendingIapCommand=IapStoreState.nothing;
        _pendingIapSku=null;
        _pendingIapForceQueryInventory=false;
        _pendingTrackingEvents=null;
        switch (pic)
        {
          // Goes through RefreshPurchaseData, so if the sku is already unconsumed or owed the
          // callbacks fire without a store call.
          case IapStoreState.doingQueryInventory:
            RefreshPurchaseData(sku, forc);
            break;
          case IapStoreState.doingPurchase:
            Purchase(new PurchaseRequest(sku,TreasurePrizeType.None,0), teor);
            break;
          case IapStoreState.doingConsume:
            ConsumeSku(sku);
            break;
        }
        FC.Debug.Log("IAPManager: RunPendingIapCommand: finished. command("+pic+") newPendingCommand("+_pendingIapCommand+")");
      }
    }
  }
  #endregion
  #region callbacks
  /// <summary>
  /// Lets outside code end a purchase flow with a message; like any failure, it cancels the waiters
  /// and may replay a queued command.
  /// </summary>
  public void ForcePurchaseError(string msg)
  {
    RunFailCb(msg);
  }
  /// <summary>
  /// Cancels all three Brain waiters and passes an empty string for null messages and for
  /// user-cancel messages (containing user cancelled in any case, or -1005). Any queued command is
  /// replayed even when no fail listener is registered.
  /// </summary>
  private void RunFailCb (string msg)
  {
    Brain.instance.CancelIapQueryInventoryWaiter();
    Brain.instance.CancelIapStoreWaiter();
    Brain.instance.CancelIapFailWaiter();

    if (_failCb != null)
    {
      if (msg == null)
      { // this will happen when a transaction is canceled by the user.
        msg = string.Empty;
      }
      else if (msg.ToLower().Contains("user cancelled") || msg.Contains("-1005") || msg.ToLower().Contains("user cancelled"))
      {//for the billions android payments
        msg = string.Empty;
      }
      _failCb(msg);
    }
    RunPendingIapCommand();
  }
  /// <summary>
  /// The unverified event runs from RunSuccessCb after the sku listeners; the verified event runs
  /// from AddPurchasedSkuVerified.
  /// </summary>
  public event System.Action _afterSuccessCbUnverified;
  public event System.Action _afterSuccessCbVerified;
  /// <summary>
  /// Records the sku as owed before the listeners run, so it stays owed until something calls
  /// AddPurchasedSkuUnverified; the promo check time is reset and the save force-uploaded before
  /// any queued command runs.
  /// </summary>
  private void RunSuccessCb (string sku)
  {
    Brain.instance.CancelIapQueryInventoryWaiter();
    Brain.instance.CancelIapStoreWaiter();
    Brain.instance.CancelIapFailWaiter();

    if (!string.IsNullOrEmpty(sku))
    {
      AddOwedSku(sku);
    }

    if (_successCb != null)
    {
      _successCb(sku);
    }
    else
    {
      FC.Debug.LogError("IAPManager: Success callback is null!");
    }
    if (_afterSuccessCbUnverified != null)
    {
      _afterSuccessCbUnverified();
    }

    PromoManager.ResetCheckTime();
    DataPersister.instance.SaveData(forceUploadSave: true);
    RunPendingIapCommand();
  }
  /// <summary>
  /// After the listeners run, a queued consume whose sku is no longer unconsumed is dropped, since
  /// there is nothing left to consume; any other queued command runs.
  /// </summary>
  private void RunQueryInventoryCb ()
  {
    Brain.instance.CancelIapQueryInventoryWaiter();
    if (_queryInventoryCb != null)
    {
      _queryInventoryCb();
    }
    if (_pendingIapCommand == IapStoreState.doingConsume && !HasUnconsumedSku(_pendingIapSku))
    {
      _pendingIapCommand=IapStoreState.nothing;
      _pendingIapSku=null;
    }
    RunPendingIapCommand();
  }

  /// <summary>
  /// Removes the same delegates first, so registering a handler twice leaves one subscription; null
  /// arguments are skipped.
  /// </summary>
  public void AddCallbacks (System.Action<string> purchaseSuccessCb, System.Action<string> purchaseFailCb, System.Action queryInventoryCb)
  {
    RemoveCallbacks(purchaseSuccessCb,purchaseFailCb,queryInventoryCb);
    //pass in null if you don't want callback
    if (purchaseSuccessCb != null)
    {
      _successCb += purchaseSuccessCb;
    }
    if (purchaseFailCb!=null)
    {
      _failCb += purchaseFailCb;
    }
    if (queryInventoryCb != null)
    {
      _queryInventoryCb += queryInventoryCb;
    }
  }
  /// <summary>
  /// Null arguments are ignored, and removing a delegate that was never added has no effect.
  /// </summary>
  public void RemoveCallbacks (System.Action<string> purchaseSuccessCb, System.Action<string> purchaseFailCb, System.Action queryInventoryCb)
  {
    if (purchaseSuccessCb != null)
    {
      _successCb -= purchaseSuccessCb;
    }
    if (purchaseFailCb!=null)
    {
      _failCb -= purchaseFailCb;
    }
    if (queryInventoryCb != null)
    {
      _queryInventoryCb -= queryInventoryCb;
    }
  }
  #endregion

  #region owned skus
  /// <summary>
  /// The one store operation in flight, with nothing meaning idle; it also names the kind of
  /// command held in _pendingIapCommand.
  /// </summary>
  private enum IapStoreState
  {
    nothing,
    doingPurchase,
    doingConsume,
    doingQueryInventory
  }
  /// <summary>
  /// Prefers any non-promo sku, checking unconsumed purchases before owed skus, and otherwise falls
  /// back to the last promo seen; unconsumed {promoA} with owed {coin5} returns coin5, and empty
  /// sets return null.
  /// </summary>
  public string HasOwedOrUnconsumedSku ()
  {
    string promo = null;
    if (_unconsumedPurchases != null)
    {
      foreach (var sku in _unconsumedPurchases)
      {
        if (sku.Contains("promo"))
        {
          promo=sku;
        }
        else
        {
          return sku;
        }
      }
    }
    if (DataPersister.instance != null && DataPersister.instance._data != null && DataPersister.instance._data.owedSkus != null)
    {
      foreach (var sku in DataPersister.instance._data.owedSkus)
      {
        if (sku.Contains("promo"))
        {
          promo=sku;
        }
        else
        {
          return sku;
        }
      }
    }
    return !string.IsNullOrEmpty(promo) ? promo : null;
  }

  public bool HasUnconsumedSku (string sku)
  {
    if (_unconsumedPurchases != null && _unconsumedPurchases.Contains(sku))
    {
      return true;
    }
    return false;
  }
  /// <summary>
  /// Unlike HasOwedOrUnconsumedSku, this needs DataPersister.instance and its data to exist.
  /// </summary>
  public bool HasOwedSku (string sku)
  {
    if (DataPersister.instance._data.owedSkus == null)
    {
      return false;
    }
    else if (DataPersister.instance._data.owedSkus.Contains(sku))
    {
      return true;
    }
    return false;
  }
  /// <summary>
  /// Creates the persisted set on first use; adding an id already present has no effect, so a sku
  /// is owed at most once however many times it was paid.
  /// </summary>
  public void AddOwedSku (string sku)
  {
    if (DataPersister.instance._data.owedSkus == null)
    {
      DataPersister.instance._data.owedSkus = new HashSet<string>();
    }
    DataPersister.instance._data.owedSkus.Add(sku);
  }
  /// <summary>
  /// Creating the set when null keeps later reads of owedSkus from seeing null.
  /// </summary>
  private void RemoveOwedSku (string sku)
  {
    if (DataPersister.instance._data.owedSkus == null)
    {
      DataPersister.instance._data.owedSkus = new HashSet<string>();
    }
    DataPersister.instance._data.owedSkus.Remove(sku);
  }
  /// <summary>
  /// Clears the owed entry, bumps the purchase count, stamps the server time and last sku, and
  /// increments the per-sku count that GetSkuPurchaseCountForSkuPrefix sums.
  /// </summary>
  public void AddPurchasedSkuUnverified(string sku)
  {
    RemoveOwedSku(sku);
    DataPersister.instance._data.numPurchases++;

    DataPersister.instance._data.lastPurchaseDate = ServerTimeManager.instance.GetServerTimeUtcNow();
    DataPersister.instance._data.lastSku = sku;

    var dict = DataPersister.instance._data.purchasedSkus;
    if(dict==null)
    {
      dict = new Dictionary<string, int>();
      DataPersister.instance._data.purchasedSkus=dict;
    }
    if (!dict.ContainsKey(sku))
    {
      dict.Add(sku, 1);
    }
    else
    {
      dict[sku]++;
    }
  }
  /// <summary>
  /// Receive the total count of all purchases whose sku starts with coin or with promo,
  /// respectively, after a verified purchase of such a sku.
  /// </summary>
  public static System.Action<int> _onCoinSkuBought;
  public static System.Action<int> _onPromoSkuBought;
  /// <summary>
  /// Adds verified dollars to the lifetime and session totals, resets the dynamic tuning spin
  /// counter, then notifies the coin and promo listeners; an empty sku is logged and nothing is
  /// recorded.
  /// </summary>
  public void AddPurchasedSkuVerified(string sku, double USD, string orderIdOrToken)
  {
    FC.Debug.Log(string.Format("IAPManager.AddPurchasedSkuVerified: sku({0}), usd({1})",sku,USD));

    if(string.IsNullOrEmpty(sku))
    {
      string tst = "Null sku in AddPurchasedSkuVerified! WHAT WHAT BIG PROBLEM! "+USD+" "+orderIdOrToken;
      FC.Debug.LogError(tst);
      return;
    }

    DataPersister.instance._data.lifetimeUsdSpendVerified += USD;
    DataPersister.instance._data.numPurchasesVerified++;
    _USDSpendToday+=((float)USD);
    if(DynamicTuningManager.instance!=null)
    {
      DynamicTuningManager.instance._spinsSincePurchase=0;
    }

    FireOnSkuBoughtCallback("coin", sku, _onCoinSkuBought, DataPersister.instance._data.purchasedSkus);
    FireOnSkuBoughtCallback("promo", sku, _onPromoSkuBought, DataPersister.instance._data.purchasedSkus);
    if (_afterSuccessCbVerified != null)
    {
      _afterSuccessCbVerified();
    }
  }

  /// <summary>
  /// Fires only when a listener exists and the bought sku starts with the wanted word.
  /// </summary>
  void FireOnSkuBoughtCallback(string skuPrefixWeWant, string skuBought, System.Action<int> cb, Dictionary<string, int> dict)
  {
    if(cb!=null && skuBought.StartsWith(skuPrefixWeWant))
    {
      cb(GetSkuPurchaseCountForSkuPrefix(skuPrefixWeWant, dict));
    }
  }

  /// <summary>
  /// Sums the counts of every key that starts with the prefix; {coin5:2, coin10:1, promoA:3} with
  /// prefix coin gives 3.
  /// </summary>
  int GetSkuPurchaseCountForSkuPrefix(string skuPrefix, Dictionary<string, int> dict)
  {
    int count = 0;
    foreach(var kvp in dict)
    {
      var key = kvp.Key;
      var value = kvp.Value;
      if(key.StartsWith(skuPrefix))
      {
        count+=value;
      }
    }
    return count;
  }
  #endregion

  #region tracking vars
  /// <summary>
  /// Consecutive failed queries; reset by RefreshPurchaseData and by a successful query, and capped
  /// in QueryInventoryFailedEvent.
  /// </summary>
  int _queryInventoryRetries;

  /// <summary>
  /// Set only by RestorePurchases; makes the next query result show a restore outcome.
  /// </summary>
  bool _restorePurchasesAttempt;
  /// <summary>
  /// Set by PurchaseWithoutConsume and cleared by Purchase or once the success handler honours it.
  /// </summary>
  bool _dontConsumeNext;
  /// <summary>
  /// Gate for all inventory queries; set by GotTuningData and never cleared here.
  /// </summary>
  bool _gotTuningData;
  #endregion

  #region pendingIapCommand

  /// <summary>
  /// Each store call sets it, and the result handlers return it to nothing.
  /// </summary>
  IapStoreState _iapStoreState;

  /// <summary>
  /// A single queued-command slot: each new queue request overwrites the previous one, so only the
  /// latest survives.
  /// </summary>
  IapStoreState _pendingIapCommand;
  string _pendingIapSku;
  bool _pendingIapForceQueryInventory;
  List<TrackingEvent> _pendingTrackingEvents;

  /// <summary>
  /// The last purchase failure text, preferred by ConsumePurchasedFailEvent over the consume error.
  /// </summary>
  string _purchaseError;
  /// <summary>
  /// The sku of the current store operation, used when a failure re-queues it.
  /// </summary>
  string _purchaseSku;
  #endregion
  /// <summary>
  /// Tracking events for the purchase in flight; they are handed to IapSignatureCheck at consume
  /// time and then cleared.
  /// </summary>
  List<TrackingEvent> _eventsToUploadOnReceiptVerification;

  /// <summary>
  /// Uploads only when success is true, normalizing each non-null event's sku first; with success
  /// false nothing is uploaded.
  /// </summary>
  public void SendEvents(bool success, List<TrackingEvent> trackingEvents)
  {
    if (trackingEvents != null)
    {
      if (success)
      {
        for (int i = 0; i < trackingEvents.Count; i++)
        {
          TrackingEvent singleEvent = trackingEvents[i];
          if (singleEvent != null)
          {
            singleEvent.success = success;
            if (StringExtensions.IsNotEmpty(singleEvent.sku))
            {
              singleEvent.sku = GetNormalSku(singleEvent.sku);
            }
            TrackingEngine.UploadEvent(singleEvent, true);
          }
        }
      }
    }
  }

  /// <summary>
  /// Builds a verification request from the signature check's receipt fields, grants the goods and
  /// records verified spend, then completes the consume as successful.
  /// </summary>
  private void PDCVPurchase(IapSignatureCheck purchase, List<TrackingEvent> events)
  {
    var rvr = new IAPReceiptVerificationRequest()
    {
      receipt=purchase.token,
      txId=purchase.orderId,
      sku=GetNormalSku(purchase.sku),
      json=purchase.json,
      signature=purchase.signature
    };
    PDCVPurchase(rvr, events);
    ConsumePurchasedEvent(new GenericStoreProduct{productId=rvr.sku});
  }
  public void PDCVFakePurchase(IAPPackageData package, List<TrackingEvent> events)
  {
    PDCVFakePurchase(package.sku,events);
  }
  /// <summary>
  /// Grants goods for a sku without a store receipt: the purchase is recorded locally, then the
  /// shared grant path runs; events must not be null because its Count is logged.
  /// </summary>
  public void PDCVFakePurchase(string sku, List<TrackingEvent> events)
  {
    FC.Debug.LogFormat("PersistedDataChangeInfoPurchase: FakePurchase sku({0}), count of events {1}",sku,events.Count);
    var rvr = new IAPReceiptVerificationRequest()
    {
      sku=sku
    };
    AddPurchasedSkuUnverified(sku);
    PDCVPurchase(rvr, events);
  }
  /// <summary>
  /// Grants goods for the sku against the base package list at server time, records verified spend
  /// for each event whose mmpName is IAP (sku from sub5, dollars from val, order from txt_val),
  /// then force-uploads the save.
  /// </summary>
  private void PDCVPurchase(IAPReceiptVerificationRequest rvr, List<TrackingEvent> events)
  {
    var userNow = ServerTimeManager.instance.GetServerTimeUtcNow();
    var packages = _packageData;
    PersistedDataChangeInfoPurchase.GiveGoodsForSku(rvr.sku,string.Empty,Brain.instance, userNow, packages);
    events.Map(e=>{
      if(e.mmpName=="IAP")
      {
        AddPurchasedSkuVerified(e.sub5,e.val,e.txt_val);
      }
    });
    DataPersister.instance.SaveData(forceUploadSave: true);
  }

  /// <summary>
  /// For a purchase change, deserializes its user data as tracking events, flags each with the
  /// response's sandbox flag, defaulting to false, and uploads only the successful ones.
  /// </summary>
  private void OnPDCVSuccess(PersistedDataChangeInfoBase change, PersistedDataVerifyResponse response)
  {
    var pdvr_addInfo = response._additionalInfo;
    bool isSandbox=pdvr_addInfo!=null && pdvr_addInfo.GetBoolOrDefault("PDCV_PURCHASE_SANDBOX", false);

    if (change.GetType() == typeof(PersistedDataChangeInfoPurchase))
    {
      var pdcInfoPurchase = JsonFx.Json.JsonReader.Deserialize<TrackingEvent[]>(change._userData);
      if (pdcInfoPurchase != null)
      {
        pdcInfoPurchase.Map(e=>{
          e.dev=isSandbox;
          if(e.success)
          {
            TrackingEngine.UploadEvent(e, true);
          }
        });
      }
    }
  }

  /// <summary>
  /// Common shape for store results: inventory skus fill price, purchases fill purchaseState, and
  /// productId is always normalized.
  /// </summary>
  private class GenericStoreProduct
  {
    public string productId;
    public string price;
    [System.NonSerialized]
    public Prime31.GooglePurchase.GooglePurchaseState purchaseState;
  }
}
