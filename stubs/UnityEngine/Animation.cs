// Part of the plain stand-in of the Unity engine: Animator and ParticleSystem (no motion; states and timings are kept in game time).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string _nameText;
		public int fullPathHash { get { return Animator.StringToHash("Base Layer." + _nameText); } }
	}

	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

	// Keeps its triggers and current state.
	public class Animator : Behaviour
	{
		public float speed = 1f;
		public AnimatorUpdateMode updateMode;
		readonly Dictionary<int, object> _params = new Dictionary<int, object>();
		static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
		string _state = "";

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

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// Only the part after the last dot is kept as the state name. The layer and
			// normalizedTime arguments are ignored, whereas Unity uses them to choose the layer
			// and the start point.
			_state = stateName.Contains(".") ? stateName.Substring(stateName.LastIndexOf('.') + 1) : stateName;
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(NameOf(stateNameHash), layer, normalizedTime); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { _nameText = _state }; }

		public void SetTrigger(string name) { _params[StringToHash(name)] = true; }
		public void SetTrigger(int id) { _params[id] = true; }
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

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
		public Color startColor = Color.white;
		public float emissionRate = 10f;
		public float playbackSpeed = 1f;
		public int maxParticles = 1000;
		public bool enableEmission = true;
		float _start = -1f, _pausedAt = -1f;
		int _emitted;

		float Elapsed { get { return _start < 0 ? 0f : ((_pausedAt >= 0 ? _pausedAt : Time.time) - _start) * playbackSpeed; } }
		public float time { get { return loop ? Elapsed % Mathf.Max(duration, 1e-3f) : Mathf.Min(Elapsed, duration); } set { _start = Time.time - value / Mathf.Max(playbackSpeed, 1e-3f); } }
		public bool isPlaying { get { return _start >= 0 && _pausedAt < 0 && (loop || Elapsed < startDelay + duration + startLifetime); } }
		public int particleCount { get { return isPlaying ? Mathf.Min(maxParticles, _emitted + (int)(emissionRate * Mathf.Min(Elapsed, startLifetime))) : 0; } }

		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) { if (p._pausedAt >= 0) { p._start += Time.time - p._pausedAt; p._pausedAt = -1f; } else if (!p.isPlaying) p._start = Time.time; } }
		public void Stop() { Stop(true); }
		/// <summary>
		/// The stop behavior is ignored, so each system resets at once and its emitted count is
		/// cleared; Unity's StopEmitting lets live particles finish.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var p in Systems(withChildren)) { p._start = -1f; p._pausedAt = -1f; p._emitted = 0; } }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) if (p._start >= 0 && p._pausedAt < 0) p._pausedAt = Time.time; }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (var p in Systems(withChildren)) p._emitted = 0; }
		public void Simulate(float t, bool withChildren = true, bool restart = true) { foreach (var p in Systems(withChildren)) { p._start = Time.time - t; p._pausedAt = Time.time; } }
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { return Systems(withChildren).Any(p => p.isPlaying); }
		/// <summary>
		/// Emitted particles only show while the system plays, because particleCount returns 0
		/// otherwise; Unity's Emit also spawns particles on a stopped system.
		/// </summary>
		public void Emit(int count) { _emitted += count; }
	}
}
