// Stand-in for DOTween (Demigiant, DG.Tweening): DOTween.To/ToAlpha tween a value through getter/setter delegates,
// the Transform shortcuts (DOScale, DOMove, ...) tween a transform, DOVirtual runs virtual tweens and delayed calls;
// the Set*/On*/From chain sets ease, loops, delay and callbacks. Tweens run on the engine's game time.
using System;
using StubTweening;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options { internal static class Marker { } }

namespace DG.Tweening
{
	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart,
		OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
	}

	public enum LoopType { Restart, Yoyo, Incremental }

	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);

	public abstract class Tween : CoreTween
	{
		internal float overshoot = 1.70158f;

		internal Tween() { ease = Easing.Get("OutQuad"); }

		public void Play() { if (!killed) playing = true; }
		public void Pause() { playing = false; }
		public void Kill(bool complete = false) { if (complete) CompleteNow(); base.Kill(); }
		public void Complete() { CompleteNow(); }
		public void Restart(bool includeDelay = true) { Rewind(); if (!includeDelay) delayLeft = 0f; Play(); }
		public bool IsComplete() { return complete; }
		public bool IsPlaying() { return playing && !complete && !killed; }
	}

	// A tween of a T value through a getter and a setter.
	public class Tweener : Tween
	{
		readonly Func<object> _get;
		readonly Action<object> _set;
		internal object start, end;
		internal bool from;

		internal Tweener(Func<object> get, Action<object> set, object end, float duration)
		{
			_get = get;
			_set = set;
			this.end = end;
			this.duration = duration;
			Register(true);
		}

		internal static Tweener Of<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
		{
			return new Tweener(() => getter(), v => setter((T)v), endValue, duration);
		}

		protected override void Startup()
		{
			if (start == null) start = _get();
		}

		protected override void Render(float localTime)
		{
			float t = duration > 0f ? localTime / duration : 1f;
			_set(Values.Lerp(start, end, ease(t)));
		}

		// DOTween's From(): the given end value becomes the start, the current value the end; the target jumps to the start.
		internal void MakeFrom()
		{
			if (started || from) return;
			from = true;
			start = end;
			end = _get();
			_set(start);
		}
	}

	public static class DOTween
	{
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return Tweener.Of(getter, setter, endValue, duration); }
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) { return Tweener.Of(getter, setter, endValue, duration); }
		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) { return Tweener.Of(getter, setter, endValue, duration); }
		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) { return Tweener.Of(getter, setter, endValue, duration); }
		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) { return Tweener.Of(getter, setter, endValue, duration); }

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return new Tweener(() => getter().a, v => { var c = getter(); c.a = (float)v; setter(c); }, endValue, duration);
		}

		// Kills the given tween, or every tween whose target is the given object; returns how many.
		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (var c in TweenDriver.All.ToArray())
			{
				var t = c as Tween;
				if (t == null || t.killed || !(ReferenceEquals(t, targetOrId) || Equals(t.target, targetOrId))) continue;
				t.Kill(complete);
				n++;
			}
			return n;
		}
	}

	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float v = from;
			var t = DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
			t.ease = Easing.Get("Linear");
			return t;
		}

		/// <summary>
		/// ignoreTimeScale is ignored here, and the call waits on game time. In DOTween the default
		/// true makes the delay independent of Time.timeScale.
		/// </summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			var t = new Tweener(() => 0f, v => { }, 1f, 0f);
			t.delay = t.delayLeft = delay;
			t.onComplete = () => callback();
			return t;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = Easing.Get(ease == Ease.Unset ? "OutQuad" : ease.ToString(), t.overshoot); return t; }
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.overshoot = overshoot; return SetEase(t, ease); }
		/// <summary>
		/// Incremental is treated as Restart here. In DOTween each Incremental loop continues from
		/// where the previous loop ended.
		/// </summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.yoyo = loopType == LoopType.Yoyo; t.loops = loops == 0 ? 1 : loops; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = t.delayLeft = delay; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action == null ? null : new Action(action); return t; }
		public static Tweener From(this Tweener t) { t.MakeFrom(); return t; }
	}

	public static class ShortcutExtensions
	{
		static Tweener On(Transform tr, Tweener t) { t.target = tr; return t; }

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) { return On(target, DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration)); }
		public static Tweener DOScale(this Transform target, float endValue, float duration) { return DOScale(target, new Vector3(endValue, endValue, endValue), duration); }
		/// <summary>
		/// snapping is ignored here, as in DOLocalMove and DOLocalMoveY. In DOTween, true rounds
		/// the tweened values to whole numbers.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return On(target, DOTween.To(() => target.position, x => target.position = x, endValue, duration)); }
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return On(target, DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration)); }
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return On(target, DOTween.To(() => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration));
		}

		// Punches the scale by the given amount and comes back to the start scale, shaking vibrato times.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			Vector3 origin = target.localScale;
			var t = new Tweener(() => 0f, v =>
			{
				float k = (float)v;
				float wave = Mathf.Sin(k * Mathf.PI * (vibrato + 1)) * Mathf.Pow(1f - k, Mathf.Max(elasticity, 0.1f));
				target.localScale = origin + punch * wave;
			}, 1f, duration);
			t.ease = Easing.Get("Linear");
			t.target = target;
			return t;
		}
	}
}
