/*
 * Drives one reel symbol's visuals by switching between a static look and an animated look, and
 * tells companion components about its lifecycle through callbacks. Awake caches the transform and
 * collects particle systems, Animators and Spine skeletons under the animated object, plus
 * particles under the effects transform, into an AnimChildren set. Start shows the static look
 * unless Play has already run. Play either scales the static visual with a looping tween or hides
 * it and starts the collected children, then raises OnPlay. Pause stops the tween, destroys
 * spawned objects and hides the animated and effects objects, while Attached and ReelStopped raise
 * OnAttach and OnReelStop.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;

public class SymbolAnimation : MonoBehaviour
{
	public enum UsedCamera
	{
		Reels, Symbols,
	}

	public UsedCamera _usedCamera;

	public FCSymbolMask _mask;

	/// <summary>
	/// Raised by Attached with the symbol this animation was placed on, so subscribers can reset
	/// their look for it.
	/// </summary>
	public System.Action<SymbolAnimation, SlotReelSymbol> OnAttach;

	/// <summary>
	/// Raised as the last step of Play with the payline state that was passed to Play, which may be
	/// null.
	/// </summary>
	public System.Action<SymbolAnimation, PaylineController.PaylineAnimationState> OnPlay;

	public System.Action<SymbolAnimation> OnPause;

	public System.Action<SymbolAnimation> OnReelStop;

	[HideInInspector]
	public SymbolValue _symbolValue;
	[HideInInspector]
	public int _poolIndex;
	public bool _rewindOnEachPulse = true;
	public GameObject _animatedGameObject;
	public SkeletonAnimation[] _animations;
	public SkeletonAnimation _staticAnimation;
	public SpriteRenderer _staticAnimationSR;
	public Sprite _normalSprite;
	public Sprite _highlightSprite;
	public Sprite _blurredSprite;
	public bool _useTweenAnimation;
	public Transform _fx;
	public SkeletonAnimation[] _staticChildAnimationsForMasking;
	
	private AnimChildren _animatedChildren;
	private Holoville.HOTween.Tweener _tweener;
	/// <summary>
	/// Set by Play and cleared by Pause and by the tween's completion; Start reads it so that a
	/// symbol played before its first frame is not forced back to static.
	/// </summary>
	private bool _isPlaying;

	public Transform _t { get; private set; }

	public int _maskId { get; private set; }

	/// <summary>
	/// Objects added here are destroyed and the list is emptied on each Pause.
	/// </summary>
	public List<GameObject> _spawnedGos { get; private set; }

	/// <summary>
	/// Runs before Start, so AnimChildren is filled before Play can be called; under _fx only
	/// particle systems are collected, not Animators or Spine skeletons.
	/// </summary>
	private void Awake()
	{
		_t = transform;
		_animatedChildren = new AnimChildren();
		if (_animatedGameObject != null)
		{
			_animatedChildren.Init(_animatedGameObject);
		}
		if (_fx != null)
		{
			_animatedChildren.AppendParticles(_fx.gameObject);
		}
		_spawnedGos = new List<GameObject>();
	}

	private void Start()
	{
		if (!_isPlaying)
		{
			MakeStatic();
		}
	}

	/// <summary>
	/// Picks the first static source that is set, in this order: a Spine skeleton, a sprite
	/// renderer, then a plain sprite. With a skeleton, every other entry of _animations is hidden;
	/// with a sprite renderer, all of them are. The animated and effects objects are hidden
	/// whichever source is picked.
	/// </summary>
	public void MakeStatic()
	{
		if (_staticAnimation != null)
		{
			_staticAnimation.gameObject.SetActive(true);
			for (int i = 0, len = _animations.Length; i < len; i++)
			{
				if (_animations[i] != _staticAnimation)
				{
					_animations[i].gameObject.SetActive(false);
				}
			}
		}
		else if(_staticAnimationSR != null)
		{
			_staticAnimationSR.gameObject.SetActive(true);
			for (int i = 0, len = _animations.Length; i < len; i++)
			{
				_animations[i].gameObject.SetActive(false);
			}
		}
		else if(_normalSprite != null)
		{
			// This branch adds a SpriteRenderer to the symbol's own object rather than to a child.
			SpriteRenderer sr = gameObject.AddComponent<SpriteRenderer>();
			sr.sprite = _normalSprite;
		}
		else
		{
			FC.Debug.LogError("Static symbol animation not set.", this);
		}
		if (_animatedGameObject != null)
		{
			_animatedGameObject.SetActive(false);
		}
		if (_fx != null)
		{
			_fx.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// In tween mode the static visual stays visible and is scaled; otherwise it is hidden and the
	/// collected children start from the beginning. The animated and effects objects are shown in
	/// both modes.
	/// </summary>
	public void Play(PaylineController.PaylineAnimationState state = null)
	{
		if (_animatedGameObject != null)
		{
			_animatedGameObject.SetActive(true);
		}
		if (_fx != null)
		{
			_fx.gameObject.SetActive(true);
		}
		_isPlaying = true;
		if (_useTweenAnimation)
		{
			if (_staticAnimation != null)
			{
				PlayTweenAnimation(_staticAnimation.transform);
			}
			else if (_staticAnimationSR != null)
			{
				PlayTweenAnimation(_staticAnimationSR.transform);
			}
		}
		else
		{
			if (_staticAnimation != null)
			{
				_staticAnimation.gameObject.SetActive(false);
			}
			if (_staticAnimationSR != null)
			{
				_staticAnimationSR.gameObject.SetActive(false);
			}
			PlaySpineAnimation();
			if(_animatedChildren != null)
			{
				_animatedChildren.Play();
			}
		}
		if(OnPlay != null)
		{
			OnPlay(this, state);
		}
	}

	/// <summary>
	/// Disables Animators and stops and clears particles, leaving Spine skeletons and _isPlaying
	/// unchanged, so that a following Play restarts them from a blank state.
	/// </summary>
	public void Rewind()
	{
		if(_animatedChildren != null)
		{
			_animatedChildren.Rewind();
		}
	}

	/// <summary>
	/// Raises no callback and does not show the static visual again; MakeStatic does that. A paused
	/// tween keeps the scale it had reached until the next Play restarts it.
	/// </summary>
	public void Pause()
	{
		StopSpineAnimation();
		StopTweenAnimation();
		DestroySpawnedObjects();
		_isPlaying = false;
		if (_animatedGameObject != null)
		{
			_animatedGameObject.SetActive(false);
		}
		if (_fx != null)
		{
			_fx.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reuses one tweener, and while it exists Play restarts it from the start. A new tweener
	/// scales the target to 1.13 and back in two yoyo loops, each half the payline animation time.
	/// With a payline time of 2 s it grows for 1 s and shrinks for 1 s. On completion the tweener
	/// is dropped, so the next Play builds a fresh one on whatever target is passed then.
	/// </summary>
	private void PlayTweenAnimation(Transform tr)
	{
		if(tr == null) { return; }
		if (_tweener != null)
		{
			_tweener.Restart();
			_tweener.Play();
			return;
		}
		float duration = 2f;
		duration = SlotMachine._paylineAnimTime;
		_tweener = Holoville.HOTween.HOTween.To(tr, duration / 2f, new Holoville.HOTween.TweenParms()
		                               .Prop("localScale", new Vector3(1.13f, 1.13f, 1.13f))
		                               .Ease(Holoville.HOTween.EaseType.EaseOutBack)
		                               .Loops(2, Holoville.HOTween.LoopType.Yoyo)
		                               .OnComplete(() =>
		                                           {
			_isPlaying = false;
			_tweener = null;
		}));
	}
	
	private void StopTweenAnimation()
	{
		if (_tweener != null)
		{
			_tweener.Pause();
		}
	}
	
	private void PlaySpineAnimation()
	{
	}
	
	private void StopSpineAnimation()
	{
	}
	
	/// <summary>
	/// The count is read once before the loop. Unity defers Destroy to the end of the frame, so the
	/// entries are still valid while the loop runs.
	/// </summary>
	private void DestroySpawnedObjects()
	{
		if (_spawnedGos == null)
		{
			return;
		}
		for(int i = 0, len = _spawnedGos.Count; i < len; i++)
		{
			Destroy(_spawnedGos[i]);
		}
		_spawnedGos.Clear();
	}
	
	/// <summary>
	/// Changes the mask id only when a mask component is set; otherwise _maskId keeps its old
	/// value, whereas SetMaskId always stores it.
	/// </summary>
	public void SetMaskIdToReel(int _reelId)
	{
		if (_mask != null)
		{
			SetMaskId(FCSymbolMask.GetMaskIdForReel(_reelId));
		}
	}
	
	/// <summary>
	/// Stores the id even when there is no mask. With a mask, it passes the id to the mask and asks
	/// the static skeleton, only if that skeleton uses the mask material, and each listed child
	/// skeleton to refresh their mask. _staticChildAnimationsForMasking must be non-null whenever a
	/// mask is set.
	/// </summary>
	public void SetMaskId(int uniqueMaskId)
	{
		_maskId = uniqueMaskId;
		if (_mask != null)
		{
			_mask.SetUniqueId(uniqueMaskId);
			if (_staticAnimation != null && _staticAnimation.useMaskMaterial)
			{
				_staticAnimation.SetMaskId();
			}
			for (int i = 0, len = _staticChildAnimationsForMasking.Length; i < len; i++)
			{
				SkeletonAnimation childAnimation = _staticChildAnimationsForMasking[i];
				childAnimation.SetMaskId();
			}
		}
	}
	
	public void Attached(SlotReelSymbol symbol)
	{
		if(OnAttach != null)
		{
			OnAttach(this, symbol);
		}
	}

	public void ReelStopped()
	{
		if (OnReelStop != null)
		{
			OnReelStop(this);
		}
	}
	
	/// <summary>
	/// Holds the playable pieces found under a hierarchy. The lists only grow through the Append
	/// methods, and no method removes entries.
	/// </summary>
	[System.Serializable]
	public class AnimChildren
	{
		public List<SkeletonAnimation> _animations = new List<SkeletonAnimation>();
		public List<ParticleSystem> _particles = new List<ParticleSystem>();
		public List<Animator> _animators = new List<Animator>();

		public void Play()
		{
			PlayAnimators(_animators);
			PlayParticles(_particles);
			PlayAnimations(_animations);
		}
		
		public void Rewind()
		{
			StopAnimators(_animators);
			StopParticles(_particles);
		}
		
		public void Pause()
		{
			PauseAnimations(_animations);
		}

		public void Init(GameObject go)
		{
			AppendParticles(go);
			AppendAnimators(go);
			AppendSpine(go);
		}

		/// <summary>
		/// Searches inactive children too, but keeps a particle system only if its own object is
		/// active when it is collected; one disabled on its own object at that moment is left out
		/// even if it is enabled later.
		/// </summary>
		public void AppendParticles(GameObject go)
		{
			ParticleSystem[] particles = go.GetComponentsInChildren<ParticleSystem>(true);
			for(int i = 0, len = particles.Length; i < len; i++)
			{
				ParticleSystem p = particles[i];
				if(p.gameObject.activeSelf)
				{
					_particles.Add(p);
				}
			}
		}

		/// <summary>
		/// Unlike the particle search, every Animator found is kept, whether it is active or not.
		/// </summary>
		public void AppendAnimators(GameObject go)
		{
			Animator[] anims = go.GetComponentsInChildren<Animator>(true);
			for(int i = 0, len = anims.Length; i < len; i++)
			{
				Animator anim = anims[i];
				_animators.Add(anim);
			}
		}

		public void AppendSpine(GameObject go)
		{
			SkeletonAnimation[] anims = go.GetComponentsInChildren<SkeletonAnimation>(true);
			for(int i = 0, len = anims.Length; i < len; i++)
			{
				SkeletonAnimation anim = anims[i];
				_animations.Add(anim);
			}
		}

		public static void PlayParticles(List<ParticleSystem> ps)
		{
			if(ps == null) { return; }
			for(int i = 0; i < ps.Count; i++)
			{
				ps[i].Play();
			}
		}

		public static void StopParticles(List<ParticleSystem> ps)
		{
			if(ps == null) { return; }
			for(int i = 0, len = ps.Count; i < len; i++)
			{
				ps[i].Stop();
				ps[i].Clear();
			}
		}

		public static void PlayAnimators(List<Animator> ans)
		{
			if(ans == null) { return; }
			for(int i = 0, len = ans.Count; i < len; i++)
			{
				Animator anim = ans[i];
				anim.enabled = true;
				// Replays the current state of layer 0 from normalized time 0. It re-enables the
				// Animator first because Rewind disables Animators.
				anim.Play(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 0);
			}
		}
		
		public static void StopAnimators(List<Animator> ans)
		{
			if(ans == null) { return; }
			for(int i = 0, len = ans.Count; i < len; i++)
			{
				Animator anim = ans[i];
				anim.enabled = false;
			}
		}

		/// <summary>
		/// Resumes a skeleton by setting timeScale back to 1, which undoes PauseAnimations, and
		/// moves the current entry on track 0 to time 0. Skeletons with no state yet or nothing on
		/// track 0 are only resumed, or left as they are.
		/// </summary>
		public static void PlayAnimations(List<SkeletonAnimation> anims)
		{
			if(anims == null) { return; }
			for(int i = 0, len = anims.Count; i < len; i++)
			{
				SkeletonAnimation anim = anims[i];
				if (anim != null && anim.state != null)
				{
					anim.timeScale = 1f;
					TrackEntry te = anim.state.GetCurrent(0);
					if(te != null)
					{
						te.Time = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Freezes skeletons in place by setting timeScale to zero; PlayAnimations resumes them.
		/// </summary>
		private static void PauseAnimations(List<SkeletonAnimation> anims)
		{
			if(anims == null) { return; }
			for(int i = 0, len = anims.Count; i < len; i++)
			{
				SkeletonAnimation anim = anims[i];
				anim.timeScale = 0f;
			}
		}
	}
}
