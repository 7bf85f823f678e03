/*
 * Makes a symbol's static sprite blink while it plays a payline win by tweening the renderer's
 * color toward a dim, translucent grey and back. It listens to the SymbolAnimation on the same
 * object: OnPlay starts or restarts the tween, and OnPause pauses it.
 */
using UnityEngine;
using DG.Tweening;

public class SymbolAnimationBlinking : MonoBehaviour 
{
	private DG.Tweening.Tweener _tweener;
	private SymbolAnimation _symbolAnimation;

	private void Awake()
	{
		_symbolAnimation = GetComponent<SymbolAnimation>();
		if(_symbolAnimation != null)
		{
			_symbolAnimation.OnPlay += OnPlay;
			_symbolAnimation.OnPause += OnPause;
		}
	}

	private void OnPlay(SymbolAnimation anim, PaylineController.PaylineAnimationState state)
	{
		PlayAnimation();
	}
	
	private void OnPause(SymbolAnimation anim)
	{
		StopAnimation();
	}

	private void PlayAnimation()
	{
		if (_symbolAnimation == null
		    || _symbolAnimation._staticAnimationSR == null)
		{ 
			return; 
		}
		if(_tweener != null)
		{
			_tweener.Restart(true);
			_tweener.Play();
			return;
		}
		float duration = 2f;
		duration = SlotMachine._paylineAnimTime;
		SpriteRenderer sr = _symbolAnimation._staticAnimationSR;
		// Six yoyo legs, each a sixth of the payline time, fill that time exactly. With 3 s, each
		// leg lasts 0.5 s, which gives three blinks.
		_tweener = DOTween.To(() => 
		{
			return sr.color;
		}, x => 
		{
			sr.color = x;
		}, 
		new Color(0.4f, 0.4f, 0.4f, 0.2f), duration / 3f * 0.5f).SetLoops(6, LoopType.Yoyo)
		.OnComplete(() =>
		{
			_tweener = null;
		});
	}

	private void StopAnimation()
	{
		if(_tweener != null)
		{
			_tweener.Pause();
		}
	}
}
