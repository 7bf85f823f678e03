// Part of the plain stand-in of the Unity engine: Animator, legacy Animation and ParticleSystem (no motion; states and timings are kept in game time).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;
		public float frameRate = 30f;
		public WrapMode wrapMode;
		public bool legacy = true;
		public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		internal int _name;
		internal float _normalizedTime, _length, _speed;
		internal bool _loop;
		public bool IsName(string name) { return Animator.StringToHash(name) == _name || name.EndsWith("." + _nameText); }
		internal string _nameText;
		public int shortNameHash { get { return _name; } }
		public int fullPathHash { get { return Animator.StringToHash("Base Layer." + _nameText); } }
		public int nameHash { get { return fullPathHash; } }
		public float normalizedTime { get { return _normalizedTime; } }
		public float length { get { return _length; } }
		public float speed { get { return _speed; } }
		public float speedMultiplier { get { return 1f; } }
		public bool loop { get { return _loop; } }
		public bool IsTag(string tag) { return false; }
	}

	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

	// Keeps its parameters and current state; a state lasts 1 s of game time (or its clip's length when the controller names one).
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		public bool applyRootMotion;
		public AnimatorCullingMode cullingMode;
		public AnimatorUpdateMode updateMode;
		readonly Dictionary<int, object> _params = new Dictionary<int, object>();
		static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
		string _state = "";
		float _stateStart, _stateOffset;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				lock (_names) _names[h] = name;
				return h;
			}
		}
		static string NameOf(int hash) { string n; lock (_names) return _names.TryGetValue(hash, out n) ? n : hash.ToString(); }

		float Now { get { return updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; } }
		public bool isInitialized { get { return true; } }
		public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }
		public int layerCount { get { return 1; } }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			_state = stateName.Contains(".") ? stateName.Substring(stateName.LastIndexOf('.') + 1) : stateName;
			_stateStart = Now;
			_stateOffset = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(NameOf(stateNameHash), layer, normalizedTime); }
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateName, layer, normalizedTime); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateNameHash, layer, normalizedTime); }
		public void Rebind() { _params.Clear(); _state = ""; _stateStart = Now; }
		public void Update(float deltaTime) { _stateStart -= deltaTime; }

		float StateLength
		{
			get
			{
				var clip = runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == _state);
				return clip != null ? clip.length : 1f;
			}
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			float len = StateLength;
			return new AnimatorStateInfo { _name = StringToHash(_state), _nameText = _state, _length = len, _speed = speed, _normalizedTime = _stateOffset + (Now - _stateStart) * speed / len };
		}
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }

		T Get<T>(int id) { object v; return _params.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
		public void SetTrigger(string name) { _params[StringToHash(name)] = true; }
		public void SetTrigger(int id) { _params[id] = true; }
		public void ResetTrigger(string name) { _params[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { _params[id] = false; }
		public void SetBool(string name, bool value) { _params[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { _params[id] = value; }
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public bool GetBool(int id) { return Get<bool>(id); }
		public void SetInteger(string name, int value) { _params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { _params[id] = value; }
		public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
		public int GetInteger(int id) { return Get<int>(id); }
		public void SetFloat(string name, float value) { _params[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { _params[id] = value; }
		public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
		public float GetFloat(int id) { return Get<float>(id); }
	}

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationState
	{
		internal float _start = -1f;
		public AnimationClip clip;
		public string name;
		public float speed = 1f;
		public float weight = 1f;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip != null ? clip.length : 1f; } }
		public float time
		{
			get { return _start < 0 ? 0f : (Time.time - _start) * speed; }
			set { _start = Time.time - (speed == 0 ? 0 : value / speed); }
		}
		public float normalizedTime { get { return time / length; } set { time = value * length; } }
		internal bool Playing { get { return enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || (clip != null && clip.isLooping) || time < length); } }
	}

	// Legacy animation: a clip plays for its length in game time.
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

		AnimationState State(string name)
		{
			AnimationState s;
			if (name == null) return null;
			if (!_states.TryGetValue(name, out s))
			{
				var c = (clip != null && clip.name == name) ? clip : clips.FirstOrDefault(x => x != null && x.name == name);
				if (c == null) return null;
				_states[name] = s = new AnimationState { clip = c, name = name, wrapMode = wrapMode };
			}
			return s;
		}
		public AnimationState this[string name] { get { return State(name); } }
		public int GetClipCount() { return clips.Length; }
		public AnimationClip GetClip(string name) { var s = State(name); return s == null ? null : s.clip; }
		public void AddClip(AnimationClip clip, string newName) { clips = clips.Concat(new[] { clip }).ToArray(); _states.Remove(newName); if (clip != null) clip.name = newName; }
		public void RemoveClip(string name) { clips = clips.Where(c => c == null || c.name != name).ToArray(); _states.Remove(name); }

		public bool isPlaying { get { return _states.Values.Any(s => s.Playing); } }
		public bool IsPlaying(string name) { var s = State(name); return s != null && s.Playing; }
		public bool Play() { return Play(clip != null ? clip.name : null); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			var s = State(animation);
			if (s == null) return false;
			foreach (var o in _states.Values) o.enabled = false;
			s.enabled = true; s.time = 0f;
			return true;
		}
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
		public AnimationState PlayQueued(string animation) { Play(animation); return State(animation); }
		public void Stop() { foreach (var s in _states.Values) { s.enabled = false; s._start = -1f; } }
		public void Stop(string name) { var s = State(name); if (s != null) { s.enabled = false; s._start = -1f; } }
		public void Rewind() { foreach (var s in _states.Values) s.time = 0f; }
		public void Rewind(string name) { var s = State(name); if (s != null) s.time = 0f; }
		public void Sample() { }
		public IEnumerator GetEnumerator()
		{
			foreach (var c in (clip != null ? new[] { clip } : new AnimationClip[0]).Concat(clips).Where(c => c != null).Distinct()) yield return State(c.name);
		}
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
	public enum ParticleSystemSimulationSpace { Local, World, Custom }

	// No particles are simulated; it plays for its duration (or until stopped when looping).
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public float startRotation;
		public Color startColor = Color.white;
		public float emissionRate = 10f;
		public float playbackSpeed = 1f;
		public float gravityModifier;
		public int maxParticles = 1000;
		public bool enableEmission = true;
		public ParticleSystemSimulationSpace simulationSpace;
		public uint randomSeed;
		float _start = -1f, _pausedAt = -1f;
		int _emitted;

		float Elapsed { get { return _start < 0 ? 0f : ((_pausedAt >= 0 ? _pausedAt : Time.time) - _start) * playbackSpeed; } }
		public float time { get { return loop ? Elapsed % Mathf.Max(duration, 1e-3f) : Mathf.Min(Elapsed, duration); } set { _start = Time.time - value / Mathf.Max(playbackSpeed, 1e-3f); } }
		public bool isPlaying { get { return _start >= 0 && _pausedAt < 0 && (loop || Elapsed < startDelay + duration + startLifetime); } }
		public bool isEmitting { get { return _start >= 0 && _pausedAt < 0 && (loop || Elapsed < startDelay + duration); } }
		public bool isStopped { get { return _start < 0; } }
		public bool isPaused { get { return _pausedAt >= 0; } }
		public int particleCount { get { return isPlaying ? Mathf.Min(maxParticles, _emitted + (int)(emissionRate * Mathf.Min(Elapsed, startLifetime))) : 0; } }

		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { if (p._pausedAt >= 0) { p._start += Time.time - p._pausedAt; p._pausedAt = -1f; } else if (!p.isPlaying) p._start = Time.time; } }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Systems(withChildren)) { p._start = -1f; p._pausedAt = -1f; p._emitted = 0; } }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) if (p._start >= 0 && p._pausedAt < 0) p._pausedAt = Time.time; }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (var p in Systems(withChildren)) p._emitted = 0; }
		public void Simulate(float t, bool withChildren = true, bool restart = true) { foreach (var p in Systems(withChildren)) { p._start = Time.time - t; p._pausedAt = Time.time; } }
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { return Systems(withChildren).Any(p => p.isPlaying); }
		public void Emit(int count) { _emitted += count; }
	}
}
