// Part of the plain stand-in of the Unity engine: audio (no sound; an AudioSource plays for its clip's length in game time).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool playOnAwake = true;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public int priority = 128;
		public float panStereo;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		// Playback position in seconds at _mark (unscaled game time); null when stopped.
		float? _mark;
		float _pos;
		bool _paused;
		float _oneShotEnd = -1f;

		float Now { get { return Time.unscaledTime; } }
		float Length { get { return clip == null ? 0f : clip.length; } }

		public float time
		{
			get
			{
				if (_mark == null) return _paused ? _pos : 0f;
				float t = _pos + (Now - _mark.Value) * Mathf.Abs(pitch);
				return loop && Length > 0 ? t % Length : Mathf.Min(t, Length);
			}
			set { _pos = value; if (_mark != null) _mark = Now; }
		}
		public int timeSamples
		{
			get { return clip == null ? 0 : (int)(time * clip.frequency); }
			set { time = clip == null ? 0f : (float)value / clip.frequency; }
		}

		public bool isPlaying
		{
			get
			{
				if (_oneShotEnd > Now) return true;
				if (_mark == null || clip == null) return false;
				return loop || _pos + (Now - _mark.Value) * Mathf.Abs(pitch) < Length;
			}
		}

		public void Play() { _paused = false; _mark = Now; }
		public void Play(ulong delay) { Play(); }
		public void Stop() { _mark = null; _pos = 0f; _paused = false; _oneShotEnd = -1f; }
		public void Pause() { if (_mark != null) { _pos = time; _mark = null; _paused = true; } }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) _oneShotEnd = Mathf.Max(_oneShotEnd, Now + clip.length); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _params = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { _params[name] = value; return true; }
		// The mixer assets are not here: every name is taken for an exposed parameter, 0 (dB) until set.
		public bool GetFloat(string name, out float value) { _params.TryGetValue(name, out value); return true; }
	}

	public class AudioMixerGroup : Object
	{
	}
}
