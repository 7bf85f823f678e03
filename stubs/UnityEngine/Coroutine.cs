// Stand-in of Unity's coroutines and yield instructions, run by the frame loop on game time:
// null or any other value = next frame, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, nested IEnumerator
// and Coroutine, CustomYieldInstruction.keepWaiting, AsyncOperation.isDone (or any object with a bool isDone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Action _onActivate;

		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		// Marks the operation done (runs the scene activation first, if any).
		internal void Finish()
		{
			if (isDone) return;
			var a = _onActivate; _onActivate = null;
			if (a != null) a();
			progress = 1f;
			isDone = true;
			Coroutine.ResumeWaitingOn(this);
		}
	}
	public class ResourceRequest : AsyncOperation
	{
		internal Object _asset;
		public Object asset { get { return _asset; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		static readonly List<Coroutine> s_all = new List<Coroutine>();
		enum Kind { NextFrame, Seconds, EndOfFrame, Fixed, Child, Custom, Async, IsDone }

		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal string MethodName;
		internal bool Done;
		Coroutine _parent, _implicitChild;
		object _wait;
		Kind _kind;
		float _until;
		int _frame;

		Coroutine() { }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner._destroyed || owner._gameObject == null || owner._gameObject._isAsset || !owner._gameObject.activeInHierarchy)
			{
				EngineLoop.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
			s_all.Add(c);
			c.Run();
			return c;
		}

		internal static void Reset() { s_all.Clear(); }

		// As in Unity, a routine that yields an AsyncOperation goes on as soon as the operation completes.
		internal static void ResumeWaitingOn(AsyncOperation op)
		{
			foreach (var c in s_all.ToArray())
				if (!c.Done && c._kind == Kind.Async && c._wait == op && c.Owner != null && c.Owner._gameObject.activeInHierarchy) c.Run();
		}

		internal static void StopWhere(Predicate<Coroutine> match)
		{
			foreach (var c in s_all.ToArray()) if (!c.Done && match(c)) c.Stop();
		}

		internal void Stop()
		{
			if (Done) return;
			Done = true;
			s_all.Remove(this);
			if (_implicitChild != null) _implicitChild.Stop();
		}

		void Finish()
		{
			Done = true;
			s_all.Remove(this);
			var p = _parent; _parent = null;
			if (p != null && !p.Done && p._wait == this) p.Run();
		}

		void Run()
		{
			while (!Done)
			{
				_frame = Time.frameCount;
				object cur;
				try
				{
					if (!Routine.MoveNext()) { Finish(); return; }
					cur = Routine.Current;
				}
				catch (Exception e) { EngineLoop.LogException(e); Finish(); return; }
				if (Done || !SetWait(cur)) return;
			}
		}

		// Returns true when the wait is already over (a nested routine that finished at once).
		bool SetWait(object y)
		{
			_wait = y;
			_implicitChild = null;
			if (y == null) _kind = Kind.NextFrame;
			else if (y is WaitForSeconds) { _kind = Kind.Seconds; _until = Time.time + ((WaitForSeconds)y).m_Seconds; }
			else if (y is WaitForEndOfFrame) _kind = Kind.EndOfFrame;
			else if (y is WaitForFixedUpdate) _kind = Kind.Fixed;
			else if (y is Coroutine)
			{
				var c = (Coroutine)y;
				if (c.Done) return true;
				_kind = Kind.Child; c._parent = this;
			}
			else if (y is CustomYieldInstruction) _kind = Kind.Custom;
			else if (y is AsyncOperation) _kind = Kind.Async;
			else if (y is IEnumerator)
			{
				var c = Start(Owner, (IEnumerator)y, null);
				if (c == null || c.Done) return true;
				_wait = c; _implicitChild = c; _kind = Kind.Child; c._parent = this;
			}
			else if (IsDoneProperty(y.GetType()) != null) _kind = Kind.IsDone;
			else _kind = Kind.NextFrame;
			return false;
		}

		static PropertyInfo IsDoneProperty(Type t)
		{
			var p = t.GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
			return p != null && p.PropertyType == typeof(bool) ? p : null;
		}

		bool Ready(int phase)
		{
			switch (_kind)
			{
				case Kind.NextFrame: return phase == 0 && _frame < Time.frameCount;
				case Kind.Seconds: return phase == 0 && _frame < Time.frameCount && Time.time >= _until;
				case Kind.EndOfFrame: return phase == 3;
				case Kind.Fixed: return phase == 4 && _frame < Time.frameCount;
				case Kind.Child: return phase == 0 && ((Coroutine)_wait).Done;
				case Kind.Custom: return phase == 0 && !((CustomYieldInstruction)_wait).keepWaiting;
				case Kind.Async: return phase == 0 && ((AsyncOperation)_wait).isDone;
				default: return phase == 0 && (bool)IsDoneProperty(_wait.GetType()).GetValue(_wait);
			}
		}

		// phase 0: after Update; 3: end of frame; 4: after FixedUpdate.
		internal static void Process(int phase)
		{
			foreach (var c in s_all.ToArray())
			{
				if (c.Done) continue;
				if (c.Owner == null || !c.Owner._gameObject.activeInHierarchy) { c.Stop(); continue; }
				bool ready;
				try { ready = c.Ready(phase); }
				catch (Exception e) { EngineLoop.LogException(e); c.Stop(); continue; }
				if (ready) c.Run();
			}
		}
	}
}
