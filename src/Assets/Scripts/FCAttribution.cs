// Receives the install attribution from Adjust and records it as a tracking event.
public static class FCAttribution
{
	public static void AdjustAttributionCallback(com.adjust.sdk.AdjustAttribution attribution)
	{
		if (attribution == null)
		{
			return;
		}
		FC.Debug.Log("FCAttribution: network(" + attribution.network + ") tracker(" + attribution.trackerName + ")");
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.attribution)
		{
			sub1 = TrackingEventSub1.attributionchanged,
			txt_val = attribution.network + "|" + attribution.trackerName,
			cnt = 1
		}, false);
	}
}
