// Part of the plain stand-in of the Unity engine: Debug, Random, PlayerPrefs, Application, SystemInfo, Screen, Input and other platform services.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public interface ILogger
	{
		bool logEnabled { get; set; }
		LogType filterLogType { get; set; }
		bool IsLogTypeAllowed(LogType logType);
	}

	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
		public LogType filterLogType { get; set; } = LogType.Log;
		public bool IsLogTypeAllowed(LogType logType) { return logEnabled && (logType == LogType.Exception || logType <= filterLogType); }
	}

	public static class Debug
	{
		static readonly object _lock = new object();
		public static ILogger unityLogger { get; } = new Logger();

		static void Write(LogType type, object message, string stackTrace = "")
		{
			if (!unityLogger.IsLogTypeAllowed(type)) return;
			string text = message == null ? "Null" : message.ToString();
			lock (_lock)
				Console.WriteLine((type == LogType.Log ? text : type + ": " + text) + (type == LogType.Exception ? "\n" + stackTrace : ""));
			Application.RaiseLog(text, stackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }
	}

	public static class Random
	{
		static int _seed = Environment.TickCount;
		static System.Random _rng = new System.Random(_seed);

		public static void InitState(int seed) { _seed = seed; _rng = new System.Random(seed); }
		public static int seed { get { return _seed; } set { InitState(value); } }
		public static float value { get { return (float)_rng.NextDouble(); } }

		// int: max exclusive (min when equal); float: both ends inclusive.
		public static int Range(int min, int max)
		{
			long span = (long)max - min;
			double r = _rng.NextDouble() * span;
			return (int)(min + (long)(span >= 0 ? Math.Floor(r) : Math.Ceiling(r)));
		}
		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = _rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(_rng.NextDouble());
				return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = _rng.NextDouble() * 2 - 1, a = _rng.NextDouble() * 2 * Math.PI, s = Math.Sqrt(1 - z * z);
				return new Vector3((float)(s * Math.Cos(a)), (float)(s * Math.Sin(a)), (float)z);
			}
		}
		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(_rng.NextDouble(), 1.0 / 3); } }
	}

	public sealed class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

	// Kept in <persistentDataPath>/PlayerPrefs.json: { key: [type, value] }.
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> _prefs;
		static string _file;

		static Dictionary<string, string[]> Prefs
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (_prefs == null || file != _file)
				{
					_file = file;
					_prefs = File.Exists(file)
						? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file))
						: new Dictionary<string, string[]>();
				}
				return _prefs;
			}
		}

		static void Set(string key, string type, string value) { Prefs[key] = new[] { type, value }; Save(); }
		static string Get(string key, string type)
		{
			string[] v;
			return Prefs.TryGetValue(key, out v) && v[0] == type ? v[1] : null;
		}

		public static void SetInt(string key, int value) { Set(key, "i", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s", value); }
		public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static float GetFloat(string key, float defaultValue = 0f) { var v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "s") ?? defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save()
		{
			var prefs = Prefs;
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, System.Text.Json.JsonSerializer.Serialize(prefs));
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event Action quitting;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var h = logMessageReceived;
			if (h != null) h(condition, stackTrace, type);
		}

		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "Cache"); } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string version { get { return "1.0"; } }
		public static string identifier { get { return "com.standin.slots"; } }
		public static string bundleIdentifier { get { return identifier; } }
		public static string companyName { get { return "StandIn"; } }
		public static string productName { get { return "Slots"; } }
		public static string unityVersion { get { return "2019.4.0f1"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static bool isQuitting { get; private set; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void ExternalEval(string script) { }
		public static void Quit() { isQuitting = true; EngineHost.Quit(); var h = quitting; if (h != null) h(); }
		public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return EngineHost.DeviceId; } }
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string deviceName { get { return "StandIn"; } }
		public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
		public static int systemMemorySize { get { return 4096; } }
		public static string graphicsDeviceName { get { return "StandIn GPU"; } }
		public static int graphicsMemorySize { get { return 1024; } }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width { get { return EngineHost.ScreenWidth; } }
		public static int height { get { return EngineHost.ScreenHeight; } }
		public static float dpi { get { return 320f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	// No keyboard; the mouse and one touch follow the host's pointer (EngineHost.Tap / Hold).
	public static class Input
	{
		static bool DownNow { get { return EngineHost.PointerDownFrame == Time.frameCount; } }
		static bool UpNow { get { return EngineHost.PointerUpFrame == Time.frameCount; } }
		public static int touchCount { get { return EngineHost.PointerPressed || UpNow ? 1 : 0; } }
		public static Touch[] touches { get { return touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) }; } }
		public static Touch GetTouch(int index)
		{
			if (index != 0 || touchCount == 0) throw new ArgumentException("Index out of bounds.");
			return new Touch { position = EngineHost.PointerPosition, tapCount = 1, phase = UpNow && !EngineHost.PointerPressed ? TouchPhase.Ended : DownNow ? TouchPhase.Began : TouchPhase.Stationary };
		}
		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get { return EngineHost.PointerPosition; } }
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static bool anyKey { get { return EngineHost.PointerPressed; } }
		public static bool anyKeyDown { get { return DownNow; } }
		public static bool GetMouseButton(int button) { return button == 0 && EngineHost.PointerPressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && DownNow; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && UpNow; }
		public static bool GetKey(KeyCode key) { return key == KeyCode.Mouse0 && EngineHost.PointerPressed; }
		public static bool GetKey(string name) { return false; }
		public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Mouse0 && DownNow; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Mouse0 && UpNow; }
		public static bool GetKeyUp(string name) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
	}

	public struct NetworkPlayer { public string ipAddress { get { return "127.0.0.1"; } } }
	public static class Network { public static NetworkPlayer player { get { return new NetworkPlayer(); } } }

	public static class Handheld { public static void Vibrate() { } }

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public delegate void AndroidJavaRunnable();

	// No Java VM here: calls do nothing and return the default value.
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }

	public static class Caching
	{
		public static bool CleanCache() { return true; }
		public static bool ClearCache() { return true; }
		public static bool compressionEnabled { get; set; }
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.Ok; }
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { } }

	public static class Assert
	{
		static void Fail(string message, string userMessage) { throw new AssertionException(message, userMessage); }
		public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
		public static void IsNull(object value, string message = null) { if (!IsNullish(value)) Fail("Value was not Null", message); }
		public static void IsNotNull(object value, string message = null) { if (IsNullish(value)) Fail("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual, string message = null) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message); }
		public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message); }
		static bool IsNullish(object value) { var o = value as Object; return value == null || (o is Object && o == null); }
	}
}
