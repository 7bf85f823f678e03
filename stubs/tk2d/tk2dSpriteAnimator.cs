// Stand-in for 2D Toolkit's sprite animation: a tk2dSpriteAnimation holds clips of frames (collection + sprite id);
// tk2dSpriteAnimator plays a clip over the engine's game time, setting the sprite of its tk2dBaseSprite frame by frame.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, LoopSection, Once, PingPong, RandomFrame, RandomLoop, Single }

	public string name = "";
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30f;
	public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		foreach (var c in clips) if (c != null && c.name == name) return c;
		return null;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField] tk2dSpriteAnimation library;
	[SerializeField] int defaultClipId;
	public bool playAutomatically;

	tk2dSpriteAnimationClip _clip;
	float _time, _fps;
	bool _playing;

	public tk2dSpriteAnimation Library { get { return library; } set { library = value; } }

	void Start()
	{
		if (playAutomatically) Play();
	}

	public void Play()
	{
		if (_clip == null && library != null && defaultClipId >= 0 && defaultClipId < library.clips.Length) _clip = library.clips[defaultClipId];
		Play(_clip);
	}

	public void Play(string name) { Play(library == null ? null : library.GetClipByName(name)); }
	public void Play(tk2dSpriteAnimationClip clip) { Play(clip, 0f, clip == null ? 0f : clip.fps); }

	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
	{
		_clip = clip;
		// An overrideFps of zero gives 30 fps here, not the clip's own rate as in 2D Toolkit;
		// Play(clip) passes clip.fps, so a clip whose fps is 0 also runs at 30.
		_fps = overrideFps > 0f ? overrideFps : 30f;
		_time = clipStartTime;
		_playing = clip != null && clip.frames.Length > 0;
		ShowFrame();
	}

	public void Stop() { _playing = false; }

	public void StopAndResetFrame()
	{
		_playing = false;
		_time = 0f;
		ShowFrame();
	}

	void Update()
	{
		if (!_playing) return;
		_time += Time.deltaTime;
		int n = _clip.frames.Length;
		if ((_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once || _clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single) && _time * _fps >= n)
		{
			_time = (n - 1) / _fps;
			_playing = false;
		}
		ShowFrame();
	}

	void ShowFrame()
	{
		if (_clip == null || _clip.frames.Length == 0) return;
		int n = _clip.frames.Length;
		int i = (int)(_time * _fps);
		// LoopSection, RandomFrame and RandomLoop just cycle through the frames in order here,
		// unlike 2D Toolkit, which loops from the clip's loop start or picks frames at random.
		i = _clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.PingPong && n > 1 ? PingPong(i, n) : i % n;
		var frame = _clip.frames[i];
		var sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null && frame != null) sprite.SetSprite(frame.spriteCollection ?? sprite.Collection, frame.spriteId);
	}

	static int PingPong(int i, int n)
	{
		int period = 2 * n - 2;
		i %= period;
		return i < n ? i : period - i;
	}
}
