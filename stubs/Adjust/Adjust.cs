// Stand-in for the Adjust SDK (com.adjust.sdk): accepts the start configuration and tracked events and sends nothing;
// no attribution ever arrives, and the device ids are empty.
using System;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment { Sandbox, Production }

	public class AdjustAttribution
	{
		public string trackerName, network;
	}

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment) { }
		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust") { }
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { }
		public void setRevenue(double amount, string currency) { }
	}

	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig) { }
		public static void trackEvent(AdjustEvent adjustEvent) { }
	}
}

public static class AdjustExtension
{
	public static string AdvertisingId { get { return ""; } }
	public static string AndroidId { get { return ""; } }
}
