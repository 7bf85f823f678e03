// Part of the plain stand-in of the Unity engine: Debug, Random, PlayerPrefs, Application, SystemInfo, Screen, Input and other platform services.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for Unity's platform services: logs go to the process console, random numbers come
	/// from System.Random, preferences are kept in a JSON file, and device, screen and pointer
	/// answers are fixed or read from EngineHost.
	/// </summary>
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
			// Output goes to the process console and then to Application.logMessageReceived. Every
			// context argument below is ignored, whereas Unity uses it to point at the object in
			// the Editor.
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

		/// <summary>
		/// Each set rewrites the whole file at once, unlike Unity, which keeps changes in memory
		/// until Save or a normal quit.
		/// </summary>
		static void Set(string key, string type, string value) { Prefs[key] = new[] { type, value }; Save(); }
		static string Get(string key, string type)
		{
			string[] v;
			return Prefs.TryGetValue(key, out v) && v[0] == type ? v[1] : null;
		}

		public static void SetString(string key, string value) { Set(key, "s", value); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, "s") ?? defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void Save()
		{
			var prefs = Prefs;
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, System.Text.Json.JsonSerializer.Serialize(prefs));
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var h = logMessageReceived;
			if (h != null) h(condition, stackTrace, type);
		}

		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>
		/// These are fixed values: the platform is always Android and isPlaying is always true
		/// whatever the host runs on, while Unity reports the real platform and false in edit mode.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get { return "1.0"; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		/// <summary>
		/// Only logs the address, whereas Unity hands it to the system's URL handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void ExternalEval(string script) { }
		public static void Quit() { EngineHost.Quit(); }
		public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return EngineHost.DeviceId; } }
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width { get { return EngineHost.ScreenWidth; } }
		public static int height { get { return EngineHost.ScreenHeight; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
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
		public static Touch GetTouch(int index)
		{
			if (index != 0 || touchCount == 0) throw new ArgumentException("Index out of bounds.");
			// The phase is never Moved and deltaPosition stays zero, unlike Unity, which reports
			// Moved and the movement while a finger slides.
			return new Touch { position = EngineHost.PointerPosition, phase = UpNow && !EngineHost.PointerPressed ? TouchPhase.Ended : DownNow ? TouchPhase.Began : TouchPhase.Stationary };
		}
		public static Vector3 mousePosition { get { return EngineHost.PointerPosition; } }
		/// <summary>
		/// Only Mouse0 reacts; other key codes and every key name always give false, unlike Unity,
		/// which reads the keyboard.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Mouse0 && DownNow; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Mouse0 && UpNow; }
		public static bool GetKeyUp(string name) { return false; }
	}

	public struct NetworkPlayer { public string ipAddress { get { return "127.0.0.1"; } } }
	public static class Network { public static NetworkPlayer player { get { return new NetworkPlayer(); } } }

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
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
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }

	public static class Caching
	{
		/// <summary>
		/// Returns true without clearing anything.
		/// </summary>
		public static bool CleanCache() { return true; }
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
