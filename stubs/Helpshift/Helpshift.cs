// Stand-in for the Helpshift SDK (namespace Helpshift) and its HSMiniJSON: HelpshiftSdk accepts install and the
// show-FAQ / conversation / review calls and shows nothing; there are no notifications (count 0). HSMiniJSON reads
// real JSON like Facebook's MiniJSON.
using System.Collections.Generic;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk _instance;

		public static HelpshiftSdk getInstance() { return _instance ?? (_instance = new HelpshiftSdk()); }

		public void install(string apiKey, string domainName, string appId, Dictionary<string, object> configMap) { }
		public void showFAQs(Dictionary<string, object> configMap) { }
		public void showConversation(Dictionary<string, object> configMap) { }
		public void showFAQSection(string sectionPublishId) { }
		public void showSingleFAQ(string questionPublishId) { }
		public void showAlertToRateAppWithURL(string url) { }
		public int getNotificationCount(bool isAsync) { return 0; }
	}
}

namespace HSMiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) { return Facebook.MiniJSON.Json.Deserialize(json); }
	}
}
