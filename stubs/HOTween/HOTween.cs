// Stand-in for HOTween (Holoville): HOTween.To/From tween a named field or property of any object over the engine's
// game time (TweenParms: Prop, Ease, Delay, Loops, callbacks), Sequence chains tweens, PlugVector3Path moves along
// points, PlugQuaternion rotates by euler angles. TweenEvent and TweenDelegate sit in Holoville.HOTween itself (not
// .Core) because the callers use them with only that namespace imported.
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween.Plugins;
using StubTweening;
using UnityEngine;

namespace Holoville.HOTween.Core { internal static class Marker { } }

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic,
		EaseInOutCubic, EaseInQuart, EaseOutQuart, EaseInOutQuart, EaseInQuint, EaseOutQuint, EaseInOutQuint, EaseInExpo,
		EaseOutExpo, EaseInOutExpo, EaseInCirc, EaseOutCirc, EaseInOutCirc, EaseInElastic, EaseOutElastic, EaseInOutElastic,
		EaseInBack, EaseOutBack, EaseInOutBack, EaseInBounce, EaseOutBounce, EaseInOutBounce
	}

	public enum LoopType { Restart, Yoyo, Incremental }
	public enum UpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate }
	public enum PathType { Linear, Curved }

	public interface IHOTweenComponent
	{
		bool isComplete { get; }
		void Play();
		void Pause();
		void Kill();
	}

	public class TweenEvent
	{
		public readonly IHOTweenComponent tween;
		public readonly object[] parms;
		internal TweenEvent(IHOTweenComponent tween, object[] parms) { this.tween = tween; this.parms = parms; }
	}

	public static class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}

	public static class HOTween
	{
		public static EaseType defEaseType = EaseType.EaseOutQuad;
		/// <summary>
		/// Nothing shown reads defUpdateType, and tweens run on game time, so
		/// TimeScaleIndependentUpdate has no effect here, unlike in HOTween.
		/// </summary>
		public static UpdateType defUpdateType = UpdateType.Update;

		/// <summary>
		/// Init does nothing here. In HOTween it creates the object that runs the tweens.
		/// </summary>
		public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager) { }
		internal static bool overwrite;

		// From now on a starting tween takes its properties away from older tweens of the same target.
		public static void EnableOverwriteManager(bool p_logWarnings = true) { overwrite = true; }

		public static Tweener To(object target, float duration, TweenParms parms) { return new Tweener(target, duration, parms, false); }
		public static Tweener To(object target, float duration, string propName, object endVal) { return To(target, duration, new TweenParms().Prop(propName, endVal)); }
		public static Tweener From(object target, float duration, TweenParms parms) { return new Tweener(target, duration, parms, true); }
		public static Tweener From(object target, float duration, string propName, object fromVal) { return From(target, duration, new TweenParms().Prop(propName, fromVal)); }
	}

	// Callbacks and loops common to TweenParms and SequenceParms.
	public abstract class ABSTweenComponentParms<T> where T : ABSTweenComponentParms<T>
	{
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Func<IHOTweenComponent, Action> onStart, onUpdate, onStepComplete, onComplete;

		static Func<IHOTweenComponent, Action> Wrap(TweenDelegate.TweenCallback cb) { return c => () => cb(); }
		static Func<IHOTweenComponent, Action> Wrap(TweenDelegate.TweenCallbackWParms cb, object[] p) { return c => () => cb(new TweenEvent(c, p)); }

		public T Loops(int p_loops) { loops = p_loops; return (T)this; }
		public T Loops(int p_loops, LoopType p_loopType) { loops = p_loops; loopType = p_loopType; return (T)this; }
		public T OnStart(TweenDelegate.TweenCallback f) { onStart = Wrap(f); return (T)this; }
		public T OnStart(TweenDelegate.TweenCallbackWParms f, params object[] p) { onStart = Wrap(f, p); return (T)this; }
		public T OnUpdate(TweenDelegate.TweenCallback f) { onUpdate = Wrap(f); return (T)this; }
		public T OnStepComplete(TweenDelegate.TweenCallback f) { onStepComplete = Wrap(f); return (T)this; }
		public T OnComplete(TweenDelegate.TweenCallback f) { onComplete = Wrap(f); return (T)this; }
		public T OnComplete(TweenDelegate.TweenCallbackWParms f, params object[] p) { onComplete = Wrap(f, p); return (T)this; }

		internal void ApplyTo(CoreTween t, IHOTweenComponent c)
		{
			t.loops = loops == 0 ? 1 : loops;
			// Incremental loops behave as Restart here. In HOTween each Incremental loop adds the
			// change again from the previous end.
			t.yoyo = loopType == LoopType.Yoyo;
			if (onStart != null) t.onStart = onStart(c);
			if (onUpdate != null) t.onUpdate = onUpdate(c);
			if (onStepComplete != null) t.onStepComplete = onStepComplete(c);
			if (onComplete != null) t.onComplete = onComplete(c);
		}
	}

	public class TweenParms : ABSTweenComponentParms<TweenParms>
	{
		internal readonly List<PropTween> props = new List<PropTween>();
		internal EaseType? ease;
		internal AnimationCurve curve;
		internal float overshoot = 1.70158f;
		internal float delay;

		public TweenParms Prop(string p_propName, object p_endValOrPlugin) { return Prop(p_propName, p_endValOrPlugin, false); }
		public TweenParms Prop(string p_propName, object p_endValOrPlugin, bool isRelative)
		{
			props.Add(new PropTween { name = p_propName, value = p_endValOrPlugin, relative = isRelative });
			return this;
		}
		public TweenParms Ease(EaseType p_easeType) { ease = p_easeType; return this; }
		public TweenParms Ease(EaseType p_easeType, float p_overshoot) { ease = p_easeType; overshoot = p_overshoot; return this; }
		public TweenParms Ease(AnimationCurve p_animationCurve) { curve = p_animationCurve; return this; }
		public TweenParms Delay(float p_delay) { delay = p_delay; return this; }
	}

	public class SequenceParms : ABSTweenComponentParms<SequenceParms> { }

	internal class PropTween
	{
		internal string name;
		internal object value, start, end;
		internal bool relative;
		internal Member member;
	}

	public class Tweener : CoreTween, IHOTweenComponent
	{
		readonly List<PropTween> _props;
		readonly bool _from;

		internal Tweener(object target, float duration, TweenParms parms, bool from)
		{
			this.target = target;
			this.duration = duration;
			_props = parms.props.ConvertAll(p => new PropTween { name = p.name, value = p.value, relative = p.relative });
			_from = from;
			delay = parms.delay;
			var curve = parms.curve;
			ease = curve != null ? (Func<float, float>)curve.Evaluate : Easing.Get((parms.ease ?? HOTween.defEaseType).ToString(), parms.overshoot);
			parms.ApplyTo(this, this);
			foreach (var p in _props)
			{
				p.member = Member.Find(target, p.name);
				if (p.member == null) UnityEngine.Debug.LogWarning("HOTween: no property or field \"" + p.name + "\" on " + target);
			}
			if (_from) Startup();
			Register(true);
		}

		protected override void Startup()
		{
			if (HOTween.overwrite) Overwrite();
			foreach (var p in _props)
			{
				if (p.member == null || p.start != null) continue;
				object current = p.member.Get(target);
				object given = p.value is ABSTweenPlugin plug ? plug.Prepare(current) : Values.To(p.value, p.member.Type);
				if (p.relative && !(p.value is ABSTweenPlugin)) given = Values.Add(current, given);
				p.start = _from ? given : current;
				p.end = _from ? current : given;
				if (_from) p.member.Set(target, p.value is ABSTweenPlugin pl ? pl.Value(p.start, p.end, 0f, ease) : p.start);
			}
		}

		void Overwrite()
		{
			foreach (var c in TweenDriver.All)
			{
				var o = c as Tweener;
				if (o == null || o == this || o.killed || !o.started || !ReferenceEquals(o.target, target)) continue;
				o._props.RemoveAll(op => _props.Exists(p => p.name == op.name));
				if (o._props.Count == 0) o.Kill();
			}
		}

		protected override void Render(float localTime)
		{
			float raw = duration > 0f ? localTime / duration : 1f;
			foreach (var p in _props)
			{
				if (p.member == null || p.start == null) continue;
				object v = p.value is ABSTweenPlugin plug ? plug.Value(p.start, p.end, raw, ease) : Values.Lerp(p.start, p.end, ease(raw));
				p.member.Set(target, v);
			}
		}

		public bool isComplete { get { return complete; } }
		public bool destroyed { get { return killed; } }
		public float fullDuration { get { return FullDuration; } }
		public float position { get { return elapsed; } }
		public float timeScale { get { return base.timeScale; } set { base.timeScale = value; } }
		public void Play() { if (!killed) playing = true; }
		public void Play(bool p_skipDelay) { if (p_skipDelay) delayLeft = 0f; Play(); }
		public void Pause() { playing = false; }
		public void Kill() { base.Kill(); }
		public void Complete() { CompleteNow(); }
		public void Restart() { Rewind(); Play(); }
		public IEnumerator WaitForCompletion() { while (!complete && !killed) yield return null; }
	}

	public class Sequence : CoreSequence, IHOTweenComponent
	{
		public Sequence() : this(new SequenceParms()) { }
		public Sequence(SequenceParms p_parms)
		{
			ease = t => t;
			p_parms.ApplyTo(this, this);
			Register(false);
		}

		public float Append(IHOTweenComponent p_twMember) { Insert(duration, (CoreTween)p_twMember); return duration; }

		public bool isComplete { get { return complete; } }
		public void Play() { if (!killed) playing = true; }
		public void Pause() { playing = false; }
		public void Kill() { KillAll(); }
		public void Restart() { Rewind(); Play(); }
		public IEnumerator WaitForCompletion() { while (!complete && !killed) yield return null; }
	}
}

namespace Holoville.HOTween.Plugins
{
	public abstract class ABSTweenPlugin
	{
		internal abstract object Prepare(object current);
		internal abstract object Value(object start, object end, float t, Func<float, float> ease);
	}

	public class PlugVector3Path : ABSTweenPlugin
	{
		readonly Vector3[] _path;
		readonly bool _curved;
		Vector3[] _pts;
		float[] _lengths;

		public PlugVector3Path(Vector3[] p_path, PathType p_type) { _path = p_path; _curved = p_type == PathType.Curved; }

		internal override object Prepare(object current)
		{
			var pts = new List<Vector3>(_path);
			if (pts.Count == 0 || pts[0] != (Vector3)current) pts.Insert(0, (Vector3)current);
			_pts = pts.ToArray();
			_lengths = new float[_pts.Length];
			for (int i = 1; i < _pts.Length; i++) _lengths[i] = _lengths[i - 1] + Vector3.Distance(_pts[i - 1], _pts[i]);
			return _pts[_pts.Length - 1];
		}

		internal override object Value(object start, object end, float t, Func<float, float> ease)
		{
			int n = _pts.Length;
			if (n == 1) return _pts[0];
			float d = ease(t) * _lengths[n - 1];
			int i = 1;
			while (i < n - 1 && _lengths[i] < d) i++;
			float seg = _lengths[i] - _lengths[i - 1];
			float u = seg > 0f ? (d - _lengths[i - 1]) / seg : 1f;
			if (!_curved) return Vector3.LerpUnclamped(_pts[i - 1], _pts[i], u);
			Vector3 p0 = _pts[Math.Max(i - 2, 0)], p1 = _pts[i - 1], p2 = _pts[i], p3 = _pts[Math.Min(i + 1, n - 1)];
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
		}
	}

	public class PlugQuaternion : ABSTweenPlugin
	{
		readonly Vector3 _euler;
		readonly bool _relative;
		readonly EaseType? _ease;
		bool _beyond360;
		Vector3 _from, _to;

		public PlugQuaternion(Vector3 p_endVal) { _euler = p_endVal; }
		public PlugQuaternion(Vector3 p_endVal, EaseType p_easeType, bool p_isRelative) { _euler = p_endVal; _ease = p_easeType; _relative = p_isRelative; }

		public PlugQuaternion Beyond360(bool p_beyond360) { _beyond360 = p_beyond360; return this; }

		internal override object Prepare(object current)
		{
			_from = ((Quaternion)current).eulerAngles;
			_to = _relative ? _from + _euler : _euler;
			if (!_beyond360)
			{
				for (int i = 0; i < 3; i++)
				{
					float diff = ((_to[i] - _from[i]) % 360f + 540f) % 360f - 180f;
					_to[i] = _from[i] + diff;
				}
			}
			return Quaternion.Euler(_to);
		}

		internal override object Value(object start, object end, float t, Func<float, float> ease)
		{
			float e = _ease.HasValue ? Easing.Get(_ease.Value.ToString())(t) : ease(t);
			return Quaternion.Euler(Vector3.LerpUnclamped(_from, _to, e));
		}
	}
}
