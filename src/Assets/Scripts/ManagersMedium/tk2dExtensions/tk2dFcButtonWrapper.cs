/*
 * Wraps a button's sprite, text and optional uGUI Button so they can be shown, hidden and faded
 * together through the Alpha property. Awake records the starting colors. Alpha then blends the
 * sprite between transparent and its original color and writes the alpha straight into the text
 * colors.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

/// <summary>
/// Because one button type is not enough.
/// </summary>
public class tk2dFcButtonWrapper : MonoBehaviour
{
	public bool _animateAlpha = true;
	
	public GameObject _go;
	public tk2dButton _button;
	public tk2dBaseSprite _sprite;
	public tk2dTextMesh _textTk2d;
	public CCText _textCc;
	public Button _uButton;
	
	Color _colorSpriteShow;
	Color _colorSpriteHide;
	float _alpha;
	Color _colorText, _colorText2;

	private void Awake()
	{
		// Falls back to a sprite on this object. The hidden color keeps the sprite's RGB with
		// alpha 0, so Alpha 0.5 yields half of the original opacity.
		if (_sprite == null) _sprite = GetComponent<tk2dBaseSprite>();
		
		if (_sprite != null)
		{
			_colorSpriteShow = _sprite.color;
			_colorSpriteHide = new Color(_colorSpriteShow.r, _colorSpriteShow.g, _colorSpriteShow.b, 0);
		}
		_alpha = 1;
		
		if (_textTk2d != null)
		{
			_colorText = _textTk2d.color;
			if (_textTk2d.useGradient) _colorText2 = _textTk2d.color2;
		}
		
		if (_textCc != null)
		{
			_textCc.CloneMaterial();
		}
	}
	
	public bool Enabled
	{
		get
		{
			return enabled;
		}
		set
		{
			enabled = value;
			if (_uButton != null) _uButton.enabled = value;
		}
	}
	
	public bool Interactable
	{
		set
		{
			if (_uButton != null) _uButton.interactable = value;
		}
	}
	
	public void Show(bool status = true, float animationTime = 0)
	{
		if (this == null || _go == null)
		{
			return;
		}
		// Switches instantly when the time is zero or alpha animation is off. Alpha is still set
		// first, so a later animated show starts from the right value.
		if (animationTime == 0 || !_animateAlpha)
		{
			if (status)
			{
				if (_animateAlpha) Alpha = 1;
				_go.SetActive(true);
			}
			else
			{
				if (_animateAlpha) Alpha = 0;
				_go.SetActive(false);
			}
		}
		else
		{
			if (status)
			{
				_go.SetActive(true);
				// HOTween finds the property by the string "Alpha", so renaming the property would
				// silently stop the tween.
				HOTween.To(this, animationTime, new TweenParms().Prop("Alpha", 1f).Ease(EaseType.Linear));
			}
			else
			{
				// The object stays active until the fade-out tween completes, and only then is
				// deactivated.
				HOTween.To(this, animationTime, new TweenParms().Prop("Alpha", 0f).Ease(EaseType.Linear).OnComplete(delegate()
				{
					_go.SetActive(false);
				}));
			}
		}
	}
	
	public float Alpha
	{
		get
		{
			return _alpha;
		}
		set
		{
			_alpha = value;
			if (_sprite != null)
			{
				_sprite.color = Color.Lerp(_colorSpriteHide, _colorSpriteShow, _alpha);
			}

			if (_textTk2d != null)
			{
				_colorText.a = _alpha;
				_textTk2d.color = _colorText;
				if (_textTk2d.useGradient)
				{
					_colorText2.a = _alpha;
					_textTk2d.color2 = _colorText2;
				}
				_textTk2d.Commit();
			}
			
			if (_textCc != null)
			{
				_textCc.Alpha = _alpha;
			}
		}
	}
}
