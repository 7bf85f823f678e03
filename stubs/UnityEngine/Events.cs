// Part of the plain stand-in of the Unity engine: UnityEngine.Events (UnityEvent, UnityAction).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	// A call set in a view: "calls": [{"target": {"ref": "Path", "component": "Type"}, "method": "Name", "arg": "value"}];
	// an object argument: "argObject" (or "argRef"): {"ref": "Path", "component": "Type"} or {"res": "path"}.
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public string arg;
		public Object argObject;
		Object argRef { set { argObject = value; } }

		internal void Invoke(object[] args)
		{
			if (target == null || string.IsNullOrEmpty(method)) return;
			// Unity binds a persistent call to the exact method and argument mode stored with it.
			// Here the first method of that name, in reflection order, that fits is called, so a
			// parameterless overload found first wins even when arg is set.
			foreach (var m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != method) continue;
				var ps = m.GetParameters();
				if (ps.Length == 0) { m.Invoke(target, null); return; }
				if (ps.Length == 1 && argObject != null && ps[0].ParameterType.IsInstanceOfType(argObject)) { m.Invoke(target, new object[] { argObject }); return; }
				if (ps.Length == 1 && arg != null)
				{
					var t = ps[0].ParameterType;
					m.Invoke(target, new[] { t.IsEnum ? Enum.Parse(t, arg) : Convert.ChangeType(arg, t, System.Globalization.CultureInfo.InvariantCulture) });
					return;
				}
				if (ps.Length == args.Length) { m.Invoke(target, args); return; }
			}
			Debug.LogError("UnityEvent: no method " + method + " on " + target);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		public List<PersistentCall> calls = new List<PersistentCall>();
		[NonSerialized] readonly List<Delegate> _listeners = new List<Delegate>();

		/// <summary>
		/// Runtime listeners can only be added. Unlike Unity's UnityEvent there is no
		/// RemoveListener or RemoveAllListeners, so a listener stays for the event's lifetime.
		/// </summary>
		protected void Add(Delegate d) { if (d != null) _listeners.Add(d); }

		protected void Raise(params object[] args)
		{
			try
			{
				if (calls != null) foreach (var c in calls.ToArray()) c.Invoke(args);
				foreach (var d in _listeners.ToArray()) d.DynamicInvoke(args);
			}
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { Raise(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { Raise(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void Invoke(T0 arg0, T1 arg1) { Raise(arg0, arg1); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Raise(arg0, arg1, arg2); }
	}
}
