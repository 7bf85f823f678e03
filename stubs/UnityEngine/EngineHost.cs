// The host's side of the engine stand-in: what Unity's player does. Init sets up (and resets) the world,
// Step / Run advance frames on game time, LoadRoots creates the first scene's live root objects from a view file,
// Find looks up a live GameObject by path, Tap / Hold press the pointer on an object:
// IPointerDownHandler / IPointerUpHandler / IPointerClickHandler (found up the hierarchy as Unity's EventSystem does;
// UnityEngine.UI.Button implements IPointerClickHandler), and OnMouseDown / OnMouseUp / OnMouseUpAsButton messages.
// Application / SystemInfo / Screen / Input read PersistentDataPath, DeviceId, ScreenWidth/Height and the Pointer* state.
using System;
using System.IO;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string PersistentDataPath { get; private set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
		public static string DeviceId { get; private set; } = "standin-device-0001";
		public static int ScreenWidth { get; private set; } = 1280;
		public static int ScreenHeight { get; private set; } = 720;
		public static float DefaultFrameTime = 1f / 30f;
		// Scene names by build index (SceneManager.LoadScene(int) / Application.LoadLevel(int)).
		public static readonly System.Collections.Generic.List<string> SceneNames = new System.Collections.Generic.List<string>();

		// Pointer state for Input: pressed now, where, and the frames of the last press / release.
		public static bool PointerPressed { get; private set; }
		public static Vector2 PointerPosition { get; private set; }
		public static int PointerDownFrame { get; private set; } = -1;
		public static int PointerUpFrame { get; private set; } = -1;

		// productResources: a product's own Resources folder, looked in before the shared one (null: none).
		public static void Init(string persistentDataPath, string deviceId = "standin-device-0001", int screenWidth = 1280, int screenHeight = 720, string productResources = null)
		{
			EngineLoop.Reset();
			Resources.Reset();
			Resources.Product = productResources;
			SceneManager.Reset(null);
			PersistentDataPath = persistentDataPath;
			if (!string.IsNullOrEmpty(persistentDataPath)) Directory.CreateDirectory(persistentDataPath);
			DeviceId = deviceId;
			ScreenWidth = screenWidth;
			ScreenHeight = screenHeight;
			PointerPressed = false;
			PointerDownFrame = PointerUpFrame = -1;
		}

		public static void Step() { Step(DefaultFrameTime); }
		public static void Step(float dt) { EngineLoop.Step(dt); }
		public static void Run(float seconds) { Run(seconds, DefaultFrameTime); }
		public static void Run(float seconds, float dt)
		{
			int n = Math.Max(1, (int)Math.Ceiling(seconds / dt - 1e-4));
			for (int i = 0; i < n; i++) EngineLoop.Step(dt);
		}

		public static GameObject[] LoadRoots(string jsonFile) { return ViewLoader.LoadRoots(jsonFile); }

		// A live GameObject (active or not) by "Root/Child/..." path.
		public static GameObject Find(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			path = path.Trim('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (var r in EngineLoop.Roots.ToArray())
			{
				if (r.name != first) continue;
				var t = slash < 0 ? r.transform : r.transform.Find(path.Substring(slash + 1));
				if (t != null) return t.gameObject;
			}
			return null;
		}

		public static void Pause(bool paused) { EngineLoop.Broadcast("OnApplicationPause", paused); }
		public static void Quit() { EngineLoop.Broadcast("OnApplicationQuit", null); }

		public static bool Tap(string path) { return Press(path, 0f); }
		public static bool Hold(string path, float seconds) { return Press(path, seconds); }

		static bool Press(string path, float seconds)
		{
			var go = Find(path);
			if (go == null || !go.activeInHierarchy)
			{
				EngineLoop.LogError("EngineHost: no active object at '" + path + "' to press");
				return false;
			}
			var pos = ScreenPoint(go);
			var data = new PointerEventData(null) { position = pos, pressPosition = pos, eligibleForClick = true, clickTime = Time.unscaledTime };
			PointerPressed = true; PointerPosition = pos; PointerDownFrame = Time.frameCount + 1;
			var down = Execute<IPointerDownHandler>(go, h => h.OnPointerDown(data));
			var press = down ?? Handler<IPointerClickHandler>(go);
			data.pointerPress = press;
			bool any = press != null;
			any |= EngineLoop.SendMessageTo(go, "OnMouseDown", null);
			if (seconds > 0f) Run(seconds);
			PointerPressed = false; PointerUpFrame = Time.frameCount + 1;
			if (press != null) Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
			EngineLoop.SendMessageTo(go, "OnMouseUp", null);
			if (go.activeInHierarchy) EngineLoop.SendMessageTo(go, "OnMouseUpAsButton", null);
			var clickHandler = go.activeInHierarchy ? Handler<IPointerClickHandler>(go) : null;
			if (press != null && press == clickHandler && data.eligibleForClick) Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
			else if (Handler<IPointerClickHandler>(go) == null) any |= ClickButtonByReflection(go);
			data.pointerPress = null;
			return any;
		}

		// Where the object is on the screen: an overlay canvas is in screen units already; else through the canvas's
		// camera, or the front-most camera that sees the object's layer (Camera.main failing that).
		static Vector2 ScreenPoint(GameObject go)
		{
			var p = go.transform.position;
			var canvas = go.GetComponentInParent<Canvas>();
			Camera cam = null;
			if (canvas != null) { canvas = canvas.rootCanvas; if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) return p; cam = canvas.worldCamera; }
			if (cam == null)
				foreach (var c in Camera.allCameras) if ((c.cullingMask & (1 << go.layer)) != 0) cam = c;
			if (cam == null) cam = Camera.main;
			return cam != null ? (Vector2)cam.WorldToScreenPoint(p) : (Vector2)p;
		}

		static bool Usable(Component c) { var b = c as Behaviour; return !c._destroyed && (b == null || b.isActiveAndEnabled); }

		// The first GameObject from go upward with an enabled handler of T (Unity's ExecuteEvents.GetEventHandler).
		static GameObject Handler<T>(GameObject go) where T : class
		{
			for (var t = go.transform; t != null; t = t.parent)
				foreach (var c in t.gameObject._components) if (c is T && Usable(c)) return t.gameObject;
			return null;
		}

		static GameObject Execute<T>(GameObject go, Action<T> call) where T : class
		{
			var target = Handler<T>(go);
			if (target == null) return null;
			foreach (var c in target._components.ToArray())
				if (c is T && Usable(c)) EngineLoop.Safe(() => call(c as T));
			return target;
		}

		// A Button that does not implement IPointerClickHandler: its onClick is invoked (when interactable).
		static bool ClickButtonByReflection(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent)
				foreach (var c in t.gameObject._components)
				{
					if (!Usable(c)) continue;
					bool isButton = false;
					for (var bt = c.GetType(); bt != null; bt = bt.BaseType) if (bt.FullName == "UnityEngine.UI.Button") isButton = true;
					if (!isButton) continue;
					var inter = c.GetType().GetProperty("interactable", BindingFlags.Public | BindingFlags.Instance);
					if (inter != null && !(bool)inter.GetValue(c)) return false;
					var ev = c.GetType().GetProperty("onClick", BindingFlags.Public | BindingFlags.Instance);
					var evObj = ev != null ? ev.GetValue(c) : null;
					var inv = evObj != null ? evObj.GetType().GetMethod("Invoke", Type.EmptyTypes) : null;
					if (inv == null) return false;
					EngineLoop.Safe(() => inv.Invoke(evObj, null));
					return true;
				}
			return false;
		}
	}
}
