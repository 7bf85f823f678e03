/*
 * Dims a symbol's static sprite while it is not showing a win. With _activeOnlyDuringPaylines off,
 * attaching darkens the sprite; with it on, attaching leaves it white. Playing and reel stop
 * restore white, and the pause callback darkens it again.
 */
using UnityEngine;

public class SymbolAnimationDarkWhileSpinning : MonoBehaviour 
{
	public bool _activeOnlyDuringPaylines;
	/// <summary>
	/// The renderer multiplies this color with the sprite's texture, so 0.3 keeps 30% brightness at
	/// full opacity.
	/// </summary>
	public Color _darkColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);
	private SymbolAnimation _symbolAnimation;

	private void Awake()
	{
		_symbolAnimation = GetComponent<SymbolAnimation>();
		if(_symbolAnimation != null)
		{
			_symbolAnimation.OnAttach += OnAttach;
			_symbolAnimation.OnPlay += OnPlay;
			_symbolAnimation.OnPause += OnPause;
			_symbolAnimation.OnReelStop += OnReelStop;
		}
	}

	private void OnAttach(SymbolAnimation anim, SlotReelSymbol symbol)
	{
		if(_activeOnlyDuringPaylines)
		{
			Restore();
		}
		else
		{
			Apply();
		}
	}

	private void OnPlay(SymbolAnimation anim, PaylineController.PaylineAnimationState state)
	{
		Restore();
	}

	private void OnPause(SymbolAnimation anim)
	{
		Apply();
	}

	private void OnReelStop(SymbolAnimation anim)
	{
		Restore();
	}
	
	public void Apply()
	{
		if(_symbolAnimation._staticAnimationSR != null)
		{
			_symbolAnimation._staticAnimationSR.color = _darkColor;
		}
	}
	
	public void Restore()
	{
		if(_symbolAnimation._staticAnimationSR != null)
		{
			_symbolAnimation._staticAnimationSR.color = Color.white;
		}
	}
}
