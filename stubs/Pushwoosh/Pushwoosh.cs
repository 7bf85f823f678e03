// Stand-in for the Pushwoosh push-notification SDK: accepts its calls and does nothing; registration never answers,
// there is no launch notification and no hardware id. Scheduled local notifications are kept (and logged) until cleared.
using System.Collections.Generic;

public class Pushwoosh
{
	public delegate void InitializedHandler();
	public delegate void RegistrationSuccessHandler(string token);
	public delegate void RegistrationErrorHandler(string error);

	static Pushwoosh _instance;
	public static Pushwoosh Instance { get { return _instance ?? (_instance = new Pushwoosh()); } }

#pragma warning disable 67
	public event InitializedHandler OnInitialized;
	public event RegistrationSuccessHandler OnRegisteredForPushNotifications;
	public event RegistrationErrorHandler OnFailedToRegisteredForPushNotifications;
#pragma warning restore 67

	public string HWID { get { return ""; } }

	// The local notifications scheduled and not cleared: text, seconds from scheduling.
	public readonly List<KeyValuePair<string, int>> _localNotifications = new List<KeyValuePair<string, int>>();

	public void RegisterForPushNotifications() { }
	public void ClearNotificationCenter() { }
	public void ClearLocalNotifications()
	{
		UnityEngine.Debug.Log("Pushwoosh: local notifications cleared: " + _localNotifications.Count);
		_localNotifications.Clear();
	}

	public void SetBadgeNumber(int number) { }

	public void ScheduleLocalNotification(string text, int seconds)
	{
		UnityEngine.Debug.Log("Pushwoosh: local notification in " + seconds + " s: " + text);
		_localNotifications.Add(new KeyValuePair<string, int>(text, seconds));
	}

	public string getLaunchNotification() { return null; }
}
