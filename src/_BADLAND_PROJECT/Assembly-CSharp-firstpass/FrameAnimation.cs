/*
 * Animates a list of transforms in one of two ways picked in Start: blinking _blinkRoot on and
 * off, or moving each object, either around a boxWidth by boxHeight rectangle in an endless
 * HOTween loop or by playing an Animator state named anim. Update adds random alpha and scale
 * flicker when type is 1. Stop and Restart act on whichever mode _useTween selects, and OnDestroy
 * kills every stored sequence.
 */
using FC;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FrameAnimation : MonoBehaviour
{
	[Serializable]
	public class AnimatedObject
	{
		public int startPosition;
		public Transform _t;
		public Animator _animator;
		[HideInInspector]
		public Renderer _r;
		[HideInInspector]
		public Vector3 _initPos;
		[HideInInspector]
		public Vector3 _startPos;
	}

	public float boxWidth;
	public float boxHeight;
	private float ii;
	public Vector3 _startPos;
	public bool _doBlink;
	public Transform _blinkRoot;
	public int type = 1;
	public bool _useTween = true;
	public float singleLoopTime = 2f;
	public float loops = 1f;
	public List<AnimatedObject> _animatedObjects = new List<AnimatedObject>();
	public int _blinkNum = 2;
	/// <summary>
	/// Every HOTween sequence started here, kept so Stop, Restart and OnDestroy can reach it.
	/// </summary>
	private List<Holoville.HOTween.Sequence> _sequence = new List<Holoville.HOTween.Sequence>();

	private void Start()
	{
		if (_animatedObjects == null)
		{
			_animatedObjects = new List<AnimatedObject>();
		}
		if (_doBlink)
		{
			DoBlink();
		}
		else
		{
			for (int i = 0; i < _animatedObjects.Count; i++)
			{
				AnimatedObject animatedObject = _animatedObjects[i];
				animatedObject._r = animatedObject._t.GetComponent<Renderer>();
				animatedObject._initPos = animatedObject._t.localPosition;
				animatedObject._t.localRotation = Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f)));
				if (_useTween)
				{
					// Leg durations split one full lap time, singleLoopTime * loops, by each
					// side's share of the perimeter. With boxWidth 2, boxHeight 1, singleLoopTime
					// 2 and loops 1: perimeter 6, width legs 0.67 s, height legs 0.33 s, totalling
					// 2 s.
					float num = boxWidth * 2f + boxHeight * 2f;
					float num2 = boxWidth / num * (singleLoopTime * (float)loops);
					float num3 = boxHeight / num * (singleLoopTime * (float)loops);
					Vector3 vector = Vector3.zero;
					Vector3 vector2 = Vector3.zero;
					Vector3 vector3 = Vector3.zero;
					Vector3 vector4 = Vector3.zero;
					if (animatedObject.startPosition < 1 || animatedObject.startPosition > 4)
					{
						animatedObject.startPosition = 1;
					}
					// Each case offsets the object from _initPos to its start point and sets four
					// relative moves that sum to zero, so each lap ends where it began. Case 1
					// starts at the bottom-left corner and goes up, right, down, then left.
					switch (animatedObject.startPosition)
					{
					case 1:
						animatedObject._startPos = new Vector3(animatedObject._initPos.x - boxWidth / 2f, animatedObject._initPos.y - boxHeight / 2f, 0f);
						animatedObject._t.localPosition = animatedObject._startPos;
						vector = new Vector3(0f, boxHeight, 0f);
						vector2 = new Vector3(boxWidth, 0f, 0f);
						vector3 = new Vector3(0f, 0f - boxHeight, 0f);
						vector4 = new Vector3(0f - boxWidth, 0f, 0f);
						break;
					case 2:
						animatedObject._startPos = new Vector3(animatedObject._initPos.x, animatedObject._initPos.y + boxHeight / 2f, 0f);
						animatedObject._t.localPosition = animatedObject._startPos;
						vector = new Vector3(boxWidth, 0f, 0f);
						vector2 = new Vector3(0f, 0f - boxHeight, 0f);
						vector3 = new Vector3(0f - boxWidth, 0f, 0f);
						vector4 = new Vector3(0f, boxHeight, 0f);
						break;
					case 3:
						animatedObject._startPos = new Vector3(animatedObject._initPos.x + boxWidth / 2f, animatedObject._initPos.y + boxHeight / 2f, 0f);
						animatedObject._t.localPosition = animatedObject._startPos;
						vector = new Vector3(0f, 0f - boxHeight, 0f);
						vector2 = new Vector3(0f - boxWidth, 0f, 0f);
						vector3 = new Vector3(0f, boxHeight, 0f);
						vector4 = new Vector3(boxWidth, 0f, 0f);
						break;
					case 4:
						animatedObject._startPos = new Vector3(animatedObject._initPos.x + boxWidth / 2f, animatedObject._initPos.y, 0f);
						animatedObject._t.localPosition = animatedObject._startPos;
						vector2 = new Vector3(0f - boxWidth, 0f, 0f);
						vector3 = new Vector3(0f, boxHeight, 0f);
						vector4 = new Vector3(boxWidth, 0f, 0f);
						vector = new Vector3(0f, 0f - boxHeight, 0f);
						break;
					}
					// Loops(-1) repeats forever. The first and third legs always use the
					// height-based duration and the second and fourth the width-based one,
					// whatever axis a leg moves along. Turn is an empty completion callback.
					Holoville.HOTween.Sequence item = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().Loops(-1));
					item.Append(Holoville.HOTween.HOTween.To(animatedObject._t, num3, new Holoville.HOTween.TweenParms().Prop("localPosition", vector, isRelative: true).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(Turn)));
					item.Append(Holoville.HOTween.HOTween.To(animatedObject._t, num2, new Holoville.HOTween.TweenParms().Prop("localPosition", vector2, isRelative: true).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(Turn)));
					item.Append(Holoville.HOTween.HOTween.To(animatedObject._t, num3, new Holoville.HOTween.TweenParms().Prop("localPosition", vector3, isRelative: true).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(Turn)));
					item.Append(Holoville.HOTween.HOTween.To(animatedObject._t, num2, new Holoville.HOTween.TweenParms().Prop("localPosition", vector4, isRelative: true).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(Turn)));
					item.Play();
					_sequence.Add(item);
				}
				else if (animatedObject._animator != null)
				{
					animatedObject._animator.enabled = true;
					animatedObject._animator.Play("anim", -1, 0f);
				}
			}
		}
	}

	/// <summary>
	/// ii is shared by every object and every frame and fires only when it passes 1. The flicker
	/// therefore lands on every second pass through the loop: with one object every other frame,
	/// with two objects always on the second one.
	/// </summary>
	private void Update()
	{
		for (int i = 0; i < _animatedObjects.Count; i++)
		{
			AnimatedObject animatedObject = _animatedObjects[i];
			ii += 1f;
			if (ii > 1f)
			{
				ii = 0f;
				if (type == 1)
				{
					if (animatedObject._r != null)
					{
						animatedObject._r.material.color = new Color(1f, 1f, 1f, UnityEngine.Random.Range(0.4f, 1f));
					}
					float num = UnityEngine.Random.Range(0.6f, 1f);
					animatedObject._t.localScale = new Vector3(num, num, 0f);
				}
			}
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < _sequence.Count; i++)
		{
			Holoville.HOTween.Sequence sequence = _sequence[i];
			if (sequence != null)
			{
				sequence.Kill();
			}
		}
	}

	private void Turn()
	{
	}

	/// <summary>
	/// Tween mode pauses the sequences in place; Animator mode disables the Animators, which
	/// freezes them.
	/// </summary>
	public void Stop()
	{
		if (_useTween)
		{
			for (int i = 0; i < _sequence.Count; i++)
			{
				Holoville.HOTween.Sequence sequence = _sequence[i];
				if (sequence != null)
				{
					sequence.Pause();
				}
			}
			return;
		}
		for (int j = 0; j < _animatedObjects.Count; j++)
		{
			AnimatedObject animatedObject = _animatedObjects[j];
			if (animatedObject._animator != null)
			{
				animatedObject._animator.enabled = false;
			}
		}
	}

	public void Restart()
	{
		if (_useTween)
		{
			for (int i = 0; i < _sequence.Count; i++)
			{
				Holoville.HOTween.Sequence sequence = _sequence[i];
				if (sequence != null)
				{
					sequence.Restart();
					sequence.Play();
				}
			}
			return;
		}
		for (int j = 0; j < _animatedObjects.Count; j++)
		{
			AnimatedObject animatedObject = _animatedObjects[j];
			if (animatedObject._animator != null)
			{
				animatedObject._animator.enabled = true;
				animatedObject._animator.Play("anim", -1, 0f);
			}
		}
	}

	/// <summary>
	/// Each cycle has two equal steps. A zero-distance tween on this transform acts as a timer and
	/// hides _blinkRoot when it completes, a second one on _blinkRoot waits the same time, and the
	/// end of each loop shows it again. Since duration is _paylineAnimTime / (_blinkNum * 2),
	/// _blinkNum cycles span one payline time: 1.2 s with _blinkNum 2 gives 0.3 s steps.
	/// </summary>
	private void DoBlink()
	{
		float duration = SlotMachine._paylineAnimTime / (float)(_blinkNum * 2);
		if (_blinkRoot == null)
		{
			return;
		}
		Holoville.HOTween.Sequence item = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().Loops(-1).OnStepComplete(delegate
		{
			_blinkRoot.gameObject.SetActive(true);
		}));
		item.Append(Holoville.HOTween.HOTween.To(base.transform, duration, new Holoville.HOTween.TweenParms().Prop("localPosition", Vector3.zero, isRelative: true).OnComplete(() =>
		{
			_blinkRoot.gameObject.SetActive(false);
		})));
		item.Append(Holoville.HOTween.HOTween.To(_blinkRoot, duration, new Holoville.HOTween.TweenParms().Prop("localPosition", Vector3.zero, isRelative: true)));
		item.Play();
		_sequence.Add(item);
	}
}
