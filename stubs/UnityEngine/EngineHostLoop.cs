// The stand-in's frame loop and world: live roots, message calls by reflection, activation cascade,
// Start / FixedUpdate / Update / LateUpdate, Invoke, end-of-frame Destroy. Stepped by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class EngineLoop
	{
		class Invocation { public MonoBehaviour Target; public string Method; public float Time; public float Rate; public int Frame = -1; }

		static readonly List<GameObject> s_roots = new List<GameObject>();
		static readonly List<MonoBehaviour> s_enabled = new List<MonoBehaviour>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_destroy = new List<KeyValuePair<Object, float>>();
		static List<Action> s_nextFrame = new List<Action>();
		internal static readonly List<ScriptableObject> Scriptables = new List<ScriptableObject>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static int AssetMode;

		internal static void Reset()
		{
			foreach (var g in s_roots.ToArray()) MarkDestroyed(g);
			s_roots.Clear(); s_enabled.Clear(); s_invokes.Clear(); s_destroy.Clear(); s_nextFrame.Clear(); Scriptables.Clear();
			Coroutine.Reset();
			PhysicsWorld.Reset();
			AssetMode = 0;
			Time.Reset();
		}

		// ---- world ----
		internal static void Register(GameObject g) { s_roots.Add(g); }
		internal static void RootChanged(GameObject g, bool isRoot)
		{
			if (g._isAsset || g._destroyed) return;
			if (isRoot) { if (!s_roots.Contains(g)) s_roots.Add(g); }
			else s_roots.Remove(g);
		}
		internal static int RootIndex(GameObject g) { return Math.Max(0, s_roots.IndexOf(g)); }
		internal static void SetRootIndex(GameObject g, int index)
		{
			if (!s_roots.Remove(g)) return;
			s_roots.Insert(Mathf.Clamp(index, 0, s_roots.Count), g);
		}
		internal static List<GameObject> Roots { get { return s_roots; } }

		static void Walk(GameObject g, List<GameObject> into)
		{
			into.Add(g);
			foreach (var c in g._transform._children) Walk(c._gameObject, into);
		}
		// Every live GameObject in hierarchy order.
		internal static List<GameObject> All
		{
			get { var l = new List<GameObject>(); foreach (var r in s_roots) Walk(r, l); return l; }
		}
		internal static List<GameObject> Subtree(GameObject g) { var l = new List<GameObject>(); Walk(g, l); return l; }

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			var r = new List<Object>();
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				foreach (var s in Scriptables) if (!s._destroyed && type.IsInstanceOfType(s)) r.Add(s);
				return r;
			}
			foreach (var g in All)
			{
				if (!includeInactive && !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) { r.Add(g); continue; }
				foreach (var c in g._components) if (!c._destroyed && type.IsInstanceOfType(c)) r.Add(c);
			}
			return r;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			var trimmed = name.Trim('/');
			int slash = trimmed.IndexOf('/');
			string first = slash < 0 ? trimmed : trimmed.Substring(0, slash);
			string rest = slash < 0 ? null : trimmed.Substring(slash + 1);
			foreach (var g in All)
			{
				if (g.name != first || (rooted && g._transform._parent != null)) continue;
				var t = rest == null ? g._transform : g._transform.Find(rest);
				if (t != null && t._gameObject.activeInHierarchy) return t._gameObject;
			}
			return null;
		}

		// Makes a GameObject tree built in asset mode live: registered, then Awake / OnEnable when active.
		// Several roots are all registered before the first Awake, as in a scene load.
		internal static void MakeLive(params GameObject[] roots)
		{
			foreach (var root in roots)
			{
				foreach (var g in Subtree(root)) g._isAsset = false;
				if (root._transform._parent == null) s_roots.Add(root);
			}
			foreach (var root in roots) if (!root._destroyed && root.activeInHierarchy) ActivateTree(root);
		}

		// ---- lifecycle ----
		internal static void ActivationChanged(GameObject g, bool active)
		{
			if (active) ActivateTree(g);
			else DeactivateTree(g);
		}

		static void ActivateTree(GameObject g)
		{
			foreach (var c in g._components.ToArray())
			{
				if (!g.activeInHierarchy || g._destroyed) return;
				if (!c._destroyed) Awaken(c);
			}
			foreach (var ch in g._transform._children.ToArray())
				if (ch._gameObject._activeSelf && g.activeInHierarchy) ActivateTree(ch._gameObject);
		}

		static void DeactivateTree(GameObject g)
		{
			var sub = Subtree(g);
			foreach (var go in sub)
				foreach (var c in go._components.ToArray())
				{
					var mb = c as MonoBehaviour;
					if (mb != null && mb._enableCalled) Disable(mb);
				}
			var set = new HashSet<GameObject>(sub);
			Coroutine.StopWhere(co => co.Owner._gameObject == null || set.Contains(co.Owner._gameObject));
		}

		// Awake (once) and OnEnable for a component on an active, live GameObject.
		internal static void Awaken(Component c)
		{
			PhysicsWorld.Track(c);
			var mb = c as MonoBehaviour;
			if (mb == null) return;
			if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
			if (mb._enabled && !mb._enableCalled && !mb._destroyed && mb._gameObject.activeInHierarchy)
			{
				mb._enableCalled = true;
				s_enabled.Add(mb);
				Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			mb._enableCalled = false;
			s_enabled.Remove(mb);
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour b)
		{
			var mb = b as MonoBehaviour;
			if (mb == null || mb._gameObject == null || mb._gameObject._isAsset || mb._destroyed || !mb._gameObject.activeInHierarchy) return;
			if (mb._enabled) Awaken(mb);
			else if (mb._enableCalled) Disable(mb);
		}

		internal static void AddRequired(GameObject g, Type t)
		{
			foreach (var a in t.GetCustomAttributes(true))
			{
				var at = a.GetType();
				if (at.Name != "RequireComponent") continue;
				var types = new List<Type>();
				foreach (var f in at.GetFields()) if (f.FieldType == typeof(Type)) types.Add((Type)f.GetValue(a));
				foreach (var p in at.GetProperties()) if (p.PropertyType == typeof(Type) && p.CanRead) types.Add((Type)p.GetValue(a));
				foreach (var rt in types)
					if (rt != null && rt != t && g.GetComponent(rt) == null && !rt.IsAbstract) g.AddComponent(rt);
			}
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object o, float t)
		{
			s_destroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null || o._destroyed) return;
			var g = o as GameObject;
			if (g != null) { DestroyGameObject(g); return; }
			if (o is Transform) { LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			var c = o as Component;
			if (c != null)
			{
				var mb = c as MonoBehaviour;
				if (mb != null)
				{
					if (mb._enableCalled) Disable(mb);
					if (mb._awoken) Call(mb, "OnDestroy");
				}
				if (c._gameObject != null) c._gameObject._components.Remove(c);
				MarkComponentDestroyed(c);
				return;
			}
			var so = o as ScriptableObject;
			if (so != null) { Call(so, "OnDisable"); Call(so, "OnDestroy"); Scriptables.Remove(so); }
			o._destroyed = true;
			Resources.Forget(o);
		}

		static void DestroyGameObject(GameObject g)
		{
			var sub = Subtree(g);
			if (!g._isAsset)
			{
				foreach (var go in sub)
					foreach (var c in go._components.ToArray())
					{
						var mb = c as MonoBehaviour;
						if (mb != null && mb._enableCalled) Disable(mb);
					}
				foreach (var go in sub)
					foreach (var c in go._components.ToArray())
					{
						var mb = c as MonoBehaviour;
						if (mb != null && mb._awoken && !mb._destroyed) Call(mb, "OnDestroy");
					}
			}
			if (g._destroyed) return;
			var p = g._transform._parent;
			if (p != null) p._children.Remove(g._transform);
			else s_roots.Remove(g);
			foreach (var go in sub) MarkDestroyed(go);
			Resources.Forget(g);
		}

		static void MarkDestroyed(GameObject g)
		{
			foreach (var go in Subtree(g))
			{
				go._destroyed = true;
				foreach (var c in go._components) MarkComponentDestroyed(c);
			}
		}

		static void MarkComponentDestroyed(Component c)
		{
			c._destroyed = true;
			var mb = c as MonoBehaviour;
			if (mb == null) return;
			s_enabled.Remove(mb);
			Coroutine.StopWhere(co => co.Owner == (object)mb);
			s_invokes.RemoveAll(i => i.Target == (object)mb);
		}

		// ---- messages ----
		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			Dictionary<string, MethodInfo> cache;
			if (!s_methods.TryGetValue(type, out cache)) s_methods[type] = cache = new Dictionary<string, MethodInfo>();
			string key = withArg ? name + "\u00011" : name;
			MethodInfo found;
			if (cache.TryGetValue(key, out found)) return found;
			MethodInfo zero = null, one = null;
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 && zero == null) zero = m;
					else if (n == 1 && one == null) one = m;
				}
				if ((withArg ? one : zero) != null) break;
			}
			found = withArg ? (one ?? zero) : (zero ?? one);
			cache[key] = found;
			return found;
		}

		internal static object Invoke(object target, MethodInfo m, object arg)
		{
			try
			{
				var ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1)
				{
					var pt = ps[0].ParameterType;
					args = new[] { arg != null && pt.IsInstanceOfType(arg) ? arg : ConvertArg(arg, pt) };
				}
				var r = m.Invoke(target, args);
				var e = r as IEnumerator;
				var mb = target as MonoBehaviour;
				if (e != null && mb != null) mb.StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
			catch (Exception e) { LogException(e); }
			return null;
		}

		static object ConvertArg(object arg, Type pt)
		{
			if (arg != null && arg is IConvertible && typeof(IConvertible).IsAssignableFrom(pt) && !pt.IsEnum)
				try { return Convert.ChangeType(arg, pt); } catch { }
			return pt.IsValueType ? Activator.CreateInstance(pt) : null;
		}

		internal static bool Call(object target, string name)
		{
			var m = FindMethod(target.GetType(), name, false);
			if (m == null) return false;
			Invoke(target, m, null);
			return true;
		}

		internal static bool SendMessageTo(GameObject g, string name, object value)
		{
			bool any = false;
			foreach (var c in g._components.ToArray())
			{
				if (c._destroyed) continue;
				var m = FindMethod(c.GetType(), name, value != null);
				if (m == null) continue;
				any = true;
				Invoke(c, m, value);
			}
			return any;
		}

		// Sends an application message (OnApplicationPause / Focus / Quit) to every live, enabled script.
		internal static void Broadcast(string name, object arg)
		{
			foreach (var mb in s_enabled.ToArray())
			{
				if (mb._destroyed || !mb._enableCalled) continue;
				var m = FindMethod(mb.GetType(), name, arg != null);
				if (m != null) Invoke(mb, m, arg);
			}
		}

		// ---- invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
		{
			s_invokes.Add(new Invocation { Target = mb, Method = method, Time = Time.time + time, Rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			s_invokes.RemoveAll(i => i.Target == (object)mb && (method == null || i.Method == method));
		}
		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			return s_invokes.Exists(i => i.Target == (object)mb && (method == null || i.Method == method));
		}
		static void RunInvokes()
		{
			foreach (var i in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(i)) continue;
				if (i.Target._destroyed) { s_invokes.Remove(i); continue; }
				if (Time.time < i.Time || i.Frame == Time.frameCount) continue;
				if (i.Rate < 0f) s_invokes.Remove(i);
				else { i.Time += Math.Max(i.Rate, 0.0001f); i.Frame = Time.frameCount; }
				var m = FindMethod(i.Target.GetType(), i.Method, false);
				if (m == null) LogError("Trying to Invoke method: " + i.Target.GetType().Name + "." + i.Method + " couldn't be called.");
				else Invoke(i.Target, m, null);
			}
		}

		// ---- frame ----
		internal static void NextFrame(Action a) { s_nextFrame.Add(a); }

		static void ForEnabled(string message, bool start)
		{
			foreach (var mb in s_enabled.ToArray())
			{
				if (!mb._enableCalled || mb._destroyed) continue;
				if (!mb._started)
				{
					mb._started = true;
					Call(mb, "Start");
					if (!mb._enableCalled || mb._destroyed) continue;
				}
				if (message != null) Call(mb, message);
			}
		}

		internal static void Step(float dt)
		{
			WWW.WaitForRequestsInFlight();
			Time.Advance(dt);
			var next = s_nextFrame;
			s_nextFrame = new List<Action>();
			foreach (var a in next) Safe(a);
			ForEnabled(null, true);
			// FixedUpdate runs exactly once per Step, and physics advances by the frame's
			// deltaTime. Unity instead runs FixedUpdate zero or more times per frame on a fixed
			// timestep.
			ForEnabled("FixedUpdate", true);
			PhysicsWorld.Step(Time.deltaTime);
			Coroutine.Process(4);
			ForEnabled("Update", true);
			Coroutine.Process(0);
			RunInvokes();
			ForEnabled("LateUpdate", true);
			foreach (var d in s_destroy.ToArray())
			{
				if (d.Value > Time.time) continue;
				s_destroy.Remove(d);
				DestroyNow(d.Key);
			}
			Coroutine.Process(3);
		}

		// ---- log (through UnityEngine.Debug when it is there) ----
		static MethodInfo s_log, s_logError, s_logException;
		static bool s_logLooked;
		static void LookUpDebug()
		{
			if (s_logLooked) return;
			s_logLooked = true;
			var t = typeof(EngineLoop).Assembly.GetType("UnityEngine.Debug");
			if (t == null) return;
			s_log = t.GetMethod("Log", new[] { typeof(object) });
			s_logError = t.GetMethod("LogError", new[] { typeof(object) });
			s_logException = t.GetMethod("LogException", new[] { typeof(Exception) });
		}
		static void Out(Func<MethodInfo> pick, object arg, string prefix)
		{
			LookUpDebug();
			var m = pick();
			try { if (m != null) { m.Invoke(null, new[] { arg }); return; } } catch { }
			Console.Error.WriteLine(prefix + arg);
		}
		internal static void Log(object message) { Out(() => s_log, message, ""); }
		internal static void LogError(object message) { Out(() => s_logError, message, "Error: "); }
		internal static void LogException(Exception e) { Out(() => s_logException, e, "Exception: "); }
		internal static void Safe(Action a)
		{
			try { a(); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
			catch (Exception e) { LogException(e); }
		}
	}
}
