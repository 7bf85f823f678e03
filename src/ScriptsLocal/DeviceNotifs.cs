using UnityEngine;
using System.Collections;
using ZENLANIX.Utility;
using Facebook.MiniJSON;

public static class DeviceNotifs 
{
	const string FIRST_NAME_REPLACE = "FirstName";
	
	#if UNITY_EDITOR || UNITY_WP_8_1 || UNITY_WSA
	public static void Init(){}
	public static void RegisterForPushNotifications(){}
	#else
	public static void Init()
	{
		Pushwoosh.Instance.OnInitialized += OnInitialized;
		
		Pushwoosh.Instance.OnRegisteredForPushNotifications += RegisteredForPushSuccess;
		Pushwoosh.Instance.OnFailedToRegisteredForPushNotifications += RegisteredForPushFail;
	}
	
	public static void RegisterForPushNotifications()
	{
		UiManager.instance.StartCoroutine(RegisteredForPushTimeout());
		Pushwoosh.Instance.RegisterForPushNotifications();
	}
	#endif

	static void OnInitialized()
	{
		FC.Debug.Log("DeviceNotifs: OnInitialized!");
		DeviceNotifs.OnResumeFromPause();
	}
	
	public static string _pushToken;
	
	private static bool _sentSuccessTrackingEvent;
	private static bool _sentFailTrackingEvent;
	private static bool _registeredForPushResponse = false;
	static void RegisteredForPushSuccess(string token)
	{
		_pushToken = token;

		_registeredForPushResponse = true;
		if (_sentSuccessTrackingEvent)
			return;
		
		_sentSuccessTrackingEvent = true;
		FC.Debug.LogFormat("DeviceNotifs: RegisteredForPushSuccess! token({0}) HWID({1})", token, Pushwoosh.Instance.HWID);
		TrackingEvent eventTmp = new TrackingEvent (TrackingEventCategory.channel) {
			sub1 = TrackingEventSub1.notification_register,
			sub6 = TrackingEventSub6.success.ToString(),
			txt_val = string.Format ("{0},{1}", token, Pushwoosh.Instance.HWID)
		};
		TrackingEngine.UploadEvent(eventTmp, true);
		RemoteSaves.instance.UploadUserTrackingData();
	}
	
	public static void RegisteredForPushFail(string error)
	{
		FC.Debug.Log("RegisterForPushFail: " + error);
		
		_registeredForPushResponse = true;
		if (_sentFailTrackingEvent)
			return;
		
		_sentFailTrackingEvent = true;
		TrackingEvent eventTmp = new TrackingEvent (TrackingEventCategory.channel) {
			sub1 = TrackingEventSub1.notification_register,
			sub6 = TrackingEventSub6.fail.ToString()
		};
		TrackingEngine.UploadEvent(eventTmp, true);
	}
	
	public static void ClearNotificationsAndBadge()
	{
		Pushwoosh.Instance.ClearNotificationCenter();
		Pushwoosh.Instance.ClearLocalNotifications();
		Pushwoosh.Instance.SetBadgeNumber(0);
	}
	
	private static int GetBadgeCount()
	{
		int badgeCount = 0;
		return badgeCount;
	}
	
	public static void ScheduleLocalNotification(string msg, int secondsUntilNotif)
	{
		Pushwoosh.Instance.ScheduleLocalNotification(msg, secondsUntilNotif);
	}
	
	static IEnumerator RegisteredForPushTimeout()
	{
		yield return new WaitForSeconds(60.0f);
		
		if (!_registeredForPushResponse)
			RegisteredForPushFail("timeout");
	}
	
	private static IEnumerator OnGotLaunchOptionsCor(string payload)
	{
		// give analytics time to catch up
		yield return new WaitForSeconds(5.0f);
		
		while (!Brain.FullyLoaded)
		{
			yield return new WaitForSeconds(5.0f);
		}
		
		OnGotLaunchOptions(payload);
	}
	
	public static void OnGotLaunchOptions(string payload)
	{
		if (string.IsNullOrEmpty(payload))
			return;

		FC.Debug.Log("OnGotLaunchOptions: " + payload);
		
		if (DataPersister.instance == null)
		{
			// data hasn't loaded yet; hack: try again in 5 seconds
			
			if (Brain.instance == null)
			{
				FC.Debug.LogError("OnGotLaunchOptions: Brain.instance was null!");
				return;
			}
			
			Brain.instance.StartCoroutine(OnGotLaunchOptionsCor(payload));
			return;
		}
		
		string title = null;
		var dict = Json.Deserialize(payload) as System.Collections.Generic.Dictionary<string, object>;
		if (dict != null)
		{
			object envObject;
			if (dict.TryGetValue ("title", out envObject))
			{
				if (envObject != null && envObject is string)
				{
					title = envObject as string;
					FC.Debug.Log("OnGotLaunchOptions: parsed msg from payload: " + title);
				}
			}
		}
		
		if (!string.IsNullOrEmpty(DataPersister.instance._FirstName))
		{
			payload = payload.Replace(DataPersister.instance._FirstName, FIRST_NAME_REPLACE);
			if (title.IsNotEmpty())
			{
				title = title.Replace(DataPersister.instance._FirstName, FIRST_NAME_REPLACE);
			}
		}

		TrackingEvent eventTmp = new TrackingEvent (TrackingEventCategory.channel) {
			sub1 = TrackingEventSub1.notification,
			txt_val = payload,
			sub5 = title,
			sub6 = TrackingEventSub6.click.ToString(),
			cnt = 1
		};
		TrackingEngine.UploadEvent(eventTmp, true);
	}
	
	internal static void OnResumeFromPause()
	{
		ClearNotificationsAndBadge();
		OnGotLaunchOptions(Pushwoosh.Instance.getLaunchNotification());
	}
	
	internal static void OnStartPause()
	{
		ClearNotificationsAndBadge();
	}
}
