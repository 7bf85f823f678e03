// Stand-in for the AppLovin SDK: accepts its calls and never has an ad to show.
public static class AppLovin
{
	public static void InitializeSdk() { }
	public static void SetUnityAdListener(string gameObjectToNotify) { }
	public static void PreloadInterstitial() { }
	public static bool HasPreloadedInterstitial() { return false; }
	public static void ShowInterstitial() { }
}
