/*
 * Swaps a symbol's sprite to a replacement while it plays a payline win, and back to its resting
 * sprite afterwards. Awake records the resting sprite, preferring the spinning component's default
 * sprite, and hooks the SymbolAnimation callbacks. The board-state mechanics is fetched once the
 * theme has loaded, whether at Awake, on the load event or on attach. OnPlay runs a coroutine that
 * flashes between the replacement and the resting look until OnPause stops it, and picks the
 * free-spins replacement while that skin is active. When a SymbolAnimationSpinning is present,
 * that component applies and restores the look instead of this class setting sprites.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class SymbolAnimationBlinkingRev : MonoBehaviour
{
	public Sprite _spriteReplace;
	public Sprite _spriteReplaceFS;
	
	private SymbolAnimation _symbolAnimation;
	private SymbolAnimationFreeSpinsSkin _fsSkin;
	private SymbolAnimationSpinning _spinAnim;
	private Sprite _offSprite;
	private IEnumerator _animCor;
	private CustomAnimationsBoardState _boardState;
	private SlotReelSymbol _owner;


	private void Awake()
	{
		// Subscribes first and also calls directly if the theme is already loaded, so the board
		// state is fetched whichever of the two comes first.
		SlotMachine.instance.OnLoad += SlotMachineOnLoad;
		if(SlotMachine.instance._themeLoaded)
		{
			SlotMachineOnLoad();
		}
		_symbolAnimation = GetComponent<SymbolAnimation>();
		if(_symbolAnimation != null)
		{
			_symbolAnimation.OnPlay += OnPlay;
			_symbolAnimation.OnPause += OnPause;
			_symbolAnimation.OnAttach += OnAttach;
		}
		_fsSkin = GetComponent<SymbolAnimationFreeSpinsSkin>();
		if(_fsSkin != null && (_spriteReplaceFS == null))
		{
			FC.Debug.LogError("Bad symbol configuration");
		}
		_spinAnim = GetComponent<SymbolAnimationSpinning>();
		if(_offSprite == null)
		{
			if (_spinAnim != null && _spinAnim._defaultSpite != null)
			{
				_offSprite = _spinAnim._defaultSpite;
			}
			else
			{
				// Reads _symbolAnimation without a null check, so this path needs a
				// SymbolAnimation with a static sprite renderer on the same object.
				SpriteRenderer sr = _symbolAnimation._staticAnimationSR;
				_offSprite = sr.sprite;
			}
		}
	}

	private void OnDestroy()
	{
		SlotMachine.instance.OnLoad -= SlotMachineOnLoad;
	}

	private void SlotMachineOnLoad()
	{
		if(_boardState == null)
		{
			_boardState = SlotMachine.instance._model.GetCustomMechanics<CustomAnimationsBoardState>();
		}
	}
	
	private void OnPlay(SymbolAnimation anim, PaylineController.PaylineAnimationState state)
	{
		// Stops any running flash first so that two coroutines never alternate the sprite at once.
		if(_animCor != null)
		{
			StopCoroutine(_animCor);
		}
		_animCor = PlayAnimation(state);
		StartCoroutine(_animCor);
	}
	
	private void OnPause(SymbolAnimation anim)
	{
		StopAnimation();
	}
	
	private void OnAttach(SymbolAnimation anim, SlotReelSymbol symbol)
	{
		// Resets the sprite to the resting one so that a reused symbol starts from its resting
		// look.
		_symbolAnimation._staticAnimationSR.sprite = _offSprite;
		_owner = symbol;
		if(_boardState == null)
		{
			if(SlotMachine.instance._themeLoaded)
			{
				_boardState = SlotMachine.instance._model.GetCustomMechanics<CustomAnimationsBoardState>();
				if(_boardState == null)
				{
					FC.Debug.LogError("CustomAnimationsBoardState mechanics needed to work.");
				}
			}
		}
	}

	private IEnumerator PlayAnimation(PaylineController.PaylineAnimationState state)
	{
		if (_symbolAnimation == null
		    || _symbolAnimation._staticAnimationSR == null)
		{ 
			yield break; 
		}
		if(_spriteReplace == null) 
		{
			yield break;
		}
		SpriteRenderer sr = _symbolAnimation._staticAnimationSR;
		// IsSpecial returns true for every state, so the flashing loop is the path taken; the else
		// branch would set the replacement once and leave it there.
		if(IsSpecial(state))
		{
			// Loops until StopCoroutine ends it: 0.25 s showing the replacement, then 0.1 s
			// showing the resting look, which makes a 0.35 s cycle.
			while(true)
			{
				Sprite newSprite = _spriteReplace;
				if(_fsSkin != null)
				{
					if(_fsSkin._active && _spriteReplaceFS != null)
					{
						newSprite = _spriteReplaceFS;
					}
				}
				if(_spinAnim != null)
				{
					// With a spinning component, newSprite is not used; that component decides
					// what is shown.
					_spinAnim.Apply();
				}
				else
				{
					sr.sprite = newSprite;
				}
				yield return new WaitForSeconds(0.25f);
				if(_spinAnim != null)
				{
					_spinAnim.Restore();
				}
				else
				{
					sr.sprite = _offSprite;
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
		else
		{
			Sprite newSprite = _spriteReplace;
			if(_fsSkin != null)
			{
				if(_fsSkin._active && _spriteReplaceFS != null)
				{
					newSprite = _spriteReplaceFS;
				}
			}
			sr.sprite = newSprite;
		}
	}
	
	/// <summary>
	/// Restores the resting look even when no coroutine was running.
	/// </summary>
	private void StopAnimation()
	{
		if(_animCor != null)
		{
			StopCoroutine(_animCor);
			_animCor = null;
		}
		if(_spinAnim != null)
		{
			_spinAnim.Restore();
		}
		else
		{
			_symbolAnimation._staticAnimationSR.sprite = _offSprite;
		}
	}

	private bool IsSpecial(PaylineController.PaylineAnimationState state)
	{
		return true;
	}
}
