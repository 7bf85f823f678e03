// Stand-in for the Spine 2.x runtime (namespace Spine) and spine-unity (SkeletonRenderer, SkeletonAnimation): no
// skeleton data exists, so every animation lasts one second. AnimationState keeps its tracks; a track's time advances
// with the engine's game time (times the component's timeScale), Complete fires at each end of the animation and a
// non-looping track then ends (End). SkeletonAnimation plays its animation name on track 0 from Awake / Reset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	public class Skeleton
	{
		public string Skin { get; private set; }
		public void SetSkin(string skinName) { Skin = skinName; }
	}

	public class TrackEntry
	{
		internal const float DefaultDuration = 1f;
		internal float lastTime;
		public bool Loop { get; set; }
		public float Time { get; set; }
		public float endTime = DefaultDuration;
	}

	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate End;
		public event CompleteDelegate Complete;

		readonly List<TrackEntry> _tracks = new List<TrackEntry>();

		public TrackEntry GetCurrent(int trackIndex) { return trackIndex < _tracks.Count ? _tracks[trackIndex] : null; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			ClearTrack(trackIndex);
			while (_tracks.Count <= trackIndex) _tracks.Add(null);
			var e = new TrackEntry { Loop = loop };
			_tracks[trackIndex] = e;
			return e;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex >= _tracks.Count || _tracks[trackIndex] == null) return;
			_tracks[trackIndex] = null;
			if (End != null) End(this, trackIndex);
		}

		public void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				var e = _tracks[i];
				if (e == null) continue;
				e.lastTime = e.Time;
				e.Time += delta;
				if (e.endTime <= 0f) continue;
				int before = (int)(e.lastTime / e.endTime), after = (int)(e.Time / e.endTime);
				if (after > before && (e.Loop || before == 0) && Complete != null) Complete(this, i, after);
				if (!e.Loop && e.Time >= e.endTime && _tracks[i] == e) ClearTrack(i);
			}
		}
	}
}

namespace Spine.Unity { internal static class Marker { } }

public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);

public class SkeletonRenderer : MonoBehaviour
{
	public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

	public event SkeletonRendererDelegate OnRendered;

	public bool useMaskMaterial;
	public bool runOnRenderMaskedObjectCallback;
	public bool overrideVertexColor;
	public Color vertexColor = Color.white;

	public Spine.Skeleton skeleton;
	public bool rendered { get; private set; }

	protected virtual void Awake() { Reset(); }

	public virtual void Reset() { skeleton = new Spine.Skeleton(); }

	// Would give the mask material its stencil id; nothing is drawn here.
	public void SetMaskId() { }

	protected virtual void LateUpdate()
	{
		if (rendered) return;
		rendered = true;
		if (OnRendered != null) OnRendered(this);
	}
}

public class SkeletonAnimation : SkeletonRenderer
{
	[SerializeField] string _animationName = "";
	public bool loop;
	public float timeScale = 1f;

	public Spine.AnimationState state;

	public override void Reset()
	{
		base.Reset();
		state = new Spine.AnimationState();
		if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
	}

	protected virtual void Update()
	{
		if (state != null) state.Update(Time.deltaTime * timeScale);
	}
}
