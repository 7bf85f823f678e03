// Stand-in support shared by the HOTween and DOTween stand-ins: the tween clock (a hidden MonoBehaviour driving every
// live tween from the engine's game time), the timeline of one tween (delay, loops, yoyo, callbacks), ease curves and
// value interpolation.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StubTweening
{
	public sealed class TweenDriver : MonoBehaviour
	{
		static TweenDriver _instance;
		readonly List<CoreTween> _tweens = new List<CoreTween>();

		internal static void Add(CoreTween t)
		{
			if (_instance == null)
			{
				var go = new GameObject("[Tweens]");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<TweenDriver>();
			}
			_instance._tweens.Add(t);
		}

		internal static List<CoreTween> All { get { return _instance == null ? new List<CoreTween>() : _instance._tweens; } }

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var t in _tweens.ToArray())
			{
				if (!t.Tick(dt)) _tweens.Remove(t);
			}
		}
	}

	// One timeline: [delay][loop 0][loop 1]...; Render(localTime) draws the state at a time inside one loop.
	public abstract class CoreTween
	{
		internal float duration, delay, timeScale = 1f, elapsed, delayLeft;
		internal int loops = 1;
		internal bool yoyo, autoKill = true, playing = true, started, complete, killed;
		internal Func<float, float> ease;
		internal Action onStart, onUpdate, onStepComplete, onComplete, onKill;
		internal CoreTween owner;
		internal float seqStart;
		internal object target;

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		protected abstract void Startup();
		protected abstract void Render(float localTime);

		internal void Register(bool autoPlay)
		{
			playing = autoPlay;
			delayLeft = delay;
			TweenDriver.Add(this);
		}

		internal bool Tick(float dt)
		{
			if (killed || owner != null) return false;
			if (target is UnityEngine.Object uo && uo == null) { Kill(); return false; }
			if (!playing || complete) return true;
			dt *= timeScale;
			if (delayLeft > 0f)
			{
				delayLeft -= dt;
				if (delayLeft > 0f) return true;
				dt = -delayLeft;
				delayLeft = 0f;
			}
			GoTo(elapsed + dt, true);
			return !killed;
		}

		internal void GoTo(float time, bool fire)
		{
			if (killed) return;
			if (!started)
			{
				started = true;
				Startup();
				if (fire && onStart != null) onStart();
			}
			if (time < 0f) time = 0f;
			float full = FullDuration;
			bool done = time >= full;
			if (done) time = full;
			int prevLoop = duration > 0f && !float.IsInfinity(elapsed) ? (int)(elapsed / duration) : 0;
			if (complete && time < elapsed) complete = false;
			elapsed = time;
			int loop = done ? Math.Max(loops - 1, 0) : duration > 0f ? (int)(time / duration) : 0;
			float local = done ? duration : time - loop * duration;
			if (loop > prevLoop)
				Render(yoyo && prevLoop % 2 == 1 ? 0f : duration);
			Render(yoyo && loop % 2 == 1 ? duration - local : local);
			if (fire && onUpdate != null) onUpdate();
			int nowLoop = done ? loops : loop;
			if (fire && onStepComplete != null)
				for (int i = prevLoop; i < nowLoop; i++) onStepComplete();
			if (done && !complete)
			{
				complete = true;
				if (fire && onComplete != null) onComplete();
				if (autoKill && owner == null) Kill();
			}
		}

		internal void Rewind()
		{
			if (started) GoTo(0f, false);
			complete = false;
			elapsed = 0f;
			delayLeft = delay;
		}

		internal void Kill()
		{
			if (killed) return;
			killed = true;
			if (onKill != null) onKill();
		}

		internal void CompleteNow()
		{
			if (killed || loops < 0) return;
			GoTo(FullDuration, true);
		}
	}

	// A group of tweens on one timeline (HOTween Sequence / DOTween Sequence).
	public abstract class CoreSequence : CoreTween
	{
		internal readonly List<CoreTween> items = new List<CoreTween>();
		float _last;

		internal void Insert(float at, CoreTween t)
		{
			t.owner = this;
			t.autoKill = false;
			t.seqStart = at + t.delay;
			items.Add(t);
			duration = Math.Max(duration, t.seqStart + t.FullDuration);
		}

		protected override void Startup() { }

		protected override void Render(float local)
		{
			bool forward = local >= _last;
			_last = local;
			for (int n = 0; n < items.Count; n++)
			{
				var t = items[forward ? n : items.Count - 1 - n];
				float lt = local - t.seqStart;
				if (lt < 0f && !t.started) continue;
				lt = Math.Min(Math.Max(lt, 0f), t.FullDuration);
				if (t.started && lt == t.elapsed) continue;
				t.GoTo(lt, forward);
			}
		}

		internal void KillAll()
		{
			foreach (var t in items) t.Kill();
			Kill();
		}
	}

	public static class Easing
	{
		const float PI = (float)Math.PI;

		/// <summary>
		/// The period argument is never read. Elastic eases keep a fixed period of 0.3 and an
		/// amplitude of 1 whatever overshoot is given, whereas DOTween uses both values for its
		/// Elastic eases. Overshoot is read only by the Back eases.
		/// </summary>
		public static Func<float, float> Get(string name, float overshoot = 1.70158f, float period = 0f)
		{
			if (name.StartsWith("Ease")) name = name.Substring(4);
			float s = overshoot;
			switch (name)
			{
				case "InSine": return t => 1f - (float)Math.Cos(t * PI / 2f);
				case "OutSine": return t => (float)Math.Sin(t * PI / 2f);
				case "InOutSine": return t => -0.5f * ((float)Math.Cos(PI * t) - 1f);
				case "InQuad": return t => t * t;
				case "OutQuad": return t => -t * (t - 2f);
				case "InOutQuad": return t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case "InCubic": return t => t * t * t;
				case "OutCubic": return t => { t -= 1f; return t * t * t + 1f; };
				case "InOutCubic": return t => t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
				case "InQuart": return t => t * t * t * t;
				case "OutQuart": return t => { t -= 1f; return 1f - t * t * t * t; };
				case "InOutQuart": return t => t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
				case "InQuint": return t => t * t * t * t * t;
				case "OutQuint": return t => { t -= 1f; return t * t * t * t * t + 1f; };
				case "InOutQuint": return t => t < 0.5f ? 16f * t * t * t * t * t : 1f + 16f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
				case "InExpo": return t => t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
				case "OutExpo": return t => t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				case "InOutExpo": return t => t <= 0f ? 0f : t >= 1f ? 1f : t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
				case "InCirc": return t => 1f - (float)Math.Sqrt(1f - t * t);
				case "OutCirc": return t => (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
				case "InOutCirc": return t => t < 0.5f ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t)) : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
				case "InBack": return t => t * t * ((s + 1f) * t - s);
				case "OutBack": return t => { t -= 1f; return t * t * ((s + 1f) * t + s) + 1f; };
				case "InOutBack": return t => { float s2 = s * 1.525f; t *= 2f; if (t < 1f) return 0.5f * t * t * ((s2 + 1f) * t - s2); t -= 2f; return 0.5f * (t * t * ((s2 + 1f) * t + s2) + 2f); };
				case "InElastic": return t => t <= 0f || t >= 1f ? t : -(float)Math.Pow(2, 10 * (t - 1f)) * (float)Math.Sin((t - 1.075f) * 2f * PI / 0.3f);
				case "OutElastic": return t => t <= 0f || t >= 1f ? t : (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - 0.075f) * 2f * PI / 0.3f) + 1f;
				case "InOutElastic": return t => t <= 0f || t >= 1f ? t : t < 0.5f
					? -0.5f * (float)Math.Pow(2, 20 * t - 10) * (float)Math.Sin((20 * t - 11.125f) * PI / 4.5f)
					: (float)Math.Pow(2, -20 * t + 10) * (float)Math.Sin((20 * t - 11.125f) * PI / 4.5f) * 0.5f + 1f;
				case "InBounce": return t => 1f - Bounce(1f - t);
				case "OutBounce": return Bounce;
				case "InOutBounce": return t => t < 0.5f ? (1f - Bounce(1f - 2f * t)) * 0.5f : Bounce(2f * t - 1f) * 0.5f + 0.5f;
				// Any name not listed above gets a linear ease, including DOTween's Flash,
				// InFlash, OutFlash and InOutFlash.
				default: return t => t;
			}
		}

		static float Bounce(float t)
		{
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}

	public static class Values
	{
		public static object Lerp(object a, object b, float t)
		{
			switch (a)
			{
				case float f: return f + ((float)b - f) * t;
				case double d: return d + ((double)b - d) * t;
				case int i: return (int)Math.Round(i + ((int)b - i) * (double)t);
				case Vector2 v2: return Vector2.LerpUnclamped(v2, (Vector2)b, t);
				case Vector3 v3: return Vector3.LerpUnclamped(v3, (Vector3)b, t);
				case Color c: return Color.LerpUnclamped(c, (Color)b, t);
				case Quaternion q: return Quaternion.SlerpUnclamped(q, (Quaternion)b, t);
				default: return t >= 1f ? b : a;
			}
		}

		public static object Add(object a, object b)
		{
			switch (a)
			{
				case float f: return f + (float)b;
				case double d: return d + (double)b;
				case int i: return i + (int)b;
				case Vector2 v2: return v2 + (Vector2)b;
				case Vector3 v3: return v3 + (Vector3)b;
				case Color c: return c + (Color)b;
				case Quaternion q: return q * (Quaternion)b;
				default: return b;
			}
		}

		// Brings a given end value to the type of the tweened member (an int literal for a float field, ...).
		public static object To(object v, Type type)
		{
			if (v == null || type.IsInstanceOfType(v)) return v;
			if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(v, type);
			var op = type.GetMethod("op_Implicit", new[] { v.GetType() });
			return op != null ? op.Invoke(null, new[] { v }) : v;
		}
	}

	// A named field or property of a target, found by reflection (public or not, inherited included).
	public sealed class Member
	{
		readonly FieldInfo _field;
		readonly PropertyInfo _prop;
		public readonly Type Type;

		Member(FieldInfo f, PropertyInfo p) { _field = f; _prop = p; Type = f != null ? f.FieldType : p.PropertyType; }

		public static Member Find(object target, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var type = target == null ? null : target.GetType(); type != null; type = type.BaseType)
			{
				var p = type.GetProperty(name, flags);
				if (p != null && p.CanRead && p.CanWrite) return new Member(null, p);
				var f = type.GetField(name, flags);
				if (f != null) return new Member(f, null);
			}
			return null;
		}

		public object Get(object target) { return _field != null ? _field.GetValue(target) : _prop.GetValue(target); }
		public void Set(object target, object value) { if (_field != null) _field.SetValue(target, value); else _prop.SetValue(target, value); }
	}
}
