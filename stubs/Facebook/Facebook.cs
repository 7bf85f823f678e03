// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.MiniJSON): FB initializes at once and is never
// logged in; a log-in answers cancelled with an error, Graph API calls answer with an error, the app link is empty.
// MiniJSON reads real JSON (objects as Dictionary<string, object>, arrays as List<object>, long, double).
using System.Collections.Generic;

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
		public static AccessToken CurrentAccessToken { get; private set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null) callback(new Result { Error = "Facebook log-in is not available", RawResult = "{\"cancelled\":true}" });
		}

		public static void LogOut() { }
		public static void ActivateApp() { }

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null) callback(new Result { Error = "Not logged in to Facebook", RawResult = "" });
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			if (callback != null) callback(new Result { RawResult = "" });
		}
	}
}
