// Stand-in for the Pushwoosh push-notification SDK: accepts its calls and does nothing; registration never answers,
// there is no launch notification and no hardware id.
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

	public void RegisterForPushNotifications() { }
	public void ClearNotificationCenter() { }
	public void ClearLocalNotifications() { }
	public void SetBadgeNumber(int number) { }
	public void ScheduleLocalNotification(string text, int seconds) { }
	public string getLaunchNotification() { return null; }
}
