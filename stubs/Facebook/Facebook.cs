// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.MiniJSON): FB initializes at once; a log-in logs in a
// local player (FB.LOCAL_USER_ID, FB.LOCAL_FIRST_NAME) until a log-out. Logged in, Graph API calls answer for that player:
// /me (id, first name), /me/permissions (those the log-in asked for, granted), any other call an empty list (no friends);
// logged out, an error. The app link is empty.
// MiniJSON reads real JSON (objects as Dictionary<string, object>, arrays as List<object>, long, double).
using System.Collections.Generic;
using System.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { return JsonFx.Json.JsonPlain.From(JsonFx.Json.JsonPlain.Parse(json), true); }
			catch (Newtonsoft.Json.JsonException) { return null; }
		}
	}
}

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppLinkResult : IResult { }

	internal sealed class Result : ILoginResult, IGraphResult, IAppLinkResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		public const string LOCAL_USER_ID = "300000000000001";
		public const string LOCAL_FIRST_NAME = "Sam";

		static string[] _granted = new string[0];

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			_granted = permissions == null ? new string[0] : permissions.ToArray();
			AccessToken.CurrentAccessToken = new AccessToken { TokenString = "local-token", UserId = LOCAL_USER_ID };
			if (callback != null) callback(new Result { RawResult = "{\"user_id\":\"" + LOCAL_USER_ID + "\",\"access_token\":\"local-token\"}" });
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }
		public static void ActivateApp() { }

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback == null) return;
			string granted = string.Join(",", _granted.Select(p => "{\"permission\":\"" + p + "\",\"status\":\"granted\"}"));
			if (!IsLoggedIn) callback(new Result { Error = "Not logged in to Facebook", RawResult = "" });
			else if (query == "/me") callback(new Result { RawResult = "{\"id\":\"" + LOCAL_USER_ID + "\",\"first_name\":\"" + LOCAL_FIRST_NAME + "\"}" });
			else if (query == "/me/permissions") callback(new Result { RawResult = "{\"data\":[" + granted + "]}" });
			else callback(new Result { RawResult = "{\"data\":[]}" });
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			if (callback != null) callback(new Result { RawResult = "" });
		}
	}
}
