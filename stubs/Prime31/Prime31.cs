// Stand-in for Prime31's Google In-App Billing and Etcetera plugins. Billing answers unpaid: init reports billing
// supported, queryInventory answers the SKUs asked, each at the price its name gives (coin4_99: $4.99), and no
// purchases, purchaseProduct fails as cancelled by the user. Only a test's own call to GoogleIAB.TestArmPurchase(sku)
// lets the next purchase of that SKU complete (awaiting verification, then succeeded). Events are raised on the next
// frame, as the Android side would. EtceteraAndroid shows nothing (no dialog, web view or mail composer), so its
// events are never raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState { Purchased, Canceled, Refunded }

		public string orderId;
		public string productId;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
		public string originalJson;
		public string signature;
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string price = "";
	}

	public class GoogleIABManager : MonoBehaviour
	{
#pragma warning disable 67
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;
#pragma warning restore 67

		static GoogleIABManager _instance;
		readonly Queue<Action> _pending = new Queue<Action>();

		static void Later(Action a)
		{
			if (_instance == null)
			{
				var go = new GameObject("GoogleIABManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<GoogleIABManager>();
			}
			_instance._pending.Enqueue(a);
		}

		void Update()
		{
			for (int n = _pending.Count; n > 0; n--) _pending.Dequeue()();
		}

		internal static void BillingSupported() { Later(() => { if (billingSupportedEvent != null) billingSupportedEvent(); }); }
		internal static void Inventory(List<GooglePurchase> p, List<GoogleSkuInfo> s) { Later(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }); }
		internal static void PurchaseFailed(string error, int code) { Later(() => { if (purchaseFailedEvent != null) purchaseFailedEvent(error, code); }); }
		internal static void ConsumeFailed(string error) { Later(() => { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }); }
		internal static void ConsumeSucceeded(GooglePurchase p) { Later(() => { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }); }

		internal static void Purchased(GooglePurchase p)
		{
			Later(() =>
			{
				if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(p.originalJson, p.signature);
				if (purchaseSucceededEvent != null) purchaseSucceededEvent(p);
			});
		}
	}

	public static class GoogleIAB
	{
		static readonly HashSet<string> _armed = new HashSet<string>();
		static readonly List<GooglePurchase> _owned = new List<GooglePurchase>();
		static int _orders;

		// For tests only: lets the next purchase of this SKU complete. Nothing in the game calls it.
		public static void TestArmPurchase(string sku) { _armed.Add(sku); }

		public static void enableLogging(bool shouldEnable) { }
		public static void setAutoVerifySignatures(bool shouldVerify) { }
		public static void init(string publicKey) { GoogleIABManager.BillingSupported(); }

		public static void queryInventory(string[] skus)
		{
			var infos = new List<GoogleSkuInfo>();
			foreach (var s in skus) infos.Add(new GoogleSkuInfo { productId = s, price = Price(s) });
			GoogleIABManager.Inventory(new List<GooglePurchase>(_owned), infos);
		}

		// the store's price of a SKU as it formats it: the dollars and cents at the end of the name (coin4_99: "$4.99")
		static string Price(string sku)
		{
			var m = System.Text.RegularExpressions.Regex.Match(sku, @"(\d+)_(\d\d)$");
			return m.Success ? "$" + m.Groups[1].Value + "." + m.Groups[2].Value : null;
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!_armed.Remove(sku))
			{
				GoogleIABManager.PurchaseFailed("1:User canceled", 1);
				return;
			}
			_orders++;
			var p = new GooglePurchase
			{
				orderId = "TEST." + _orders,
				productId = sku,
				purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
				purchaseToken = "test-token-" + _orders,
				signature = "test-signature",
			};
			p.originalJson = "{\"orderId\":\"" + p.orderId + "\",\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + p.purchaseToken + "\",\"developerPayload\":\"" + developerPayload + "\"}";
			_owned.Add(p);
			GoogleIABManager.Purchased(p);
		}

		public static void consumeProduct(string sku)
		{
			var p = _owned.Find(x => x.productId == sku);
			if (p == null)
			{
				GoogleIABManager.ConsumeFailed("8:Item not owned");
				return;
			}
			_owned.Remove(p);
			GoogleIABManager.ConsumeSucceeded(p);
		}
	}
}

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton) { }
	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML) { }
	public static void showWebView(string url) { }
	public static void askForReviewNow(string title, string message, bool isCancelable) { }
}

public static class EtceteraAndroidManager
{
#pragma warning disable 67
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;
	public static event Action askForReviewWillOpenMarketEvent;
#pragma warning restore 67
}
