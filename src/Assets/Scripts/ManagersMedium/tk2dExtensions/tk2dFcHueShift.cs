using System.Collections;
using UnityEngine;

// Shifts the hue of the tk2d sprite beside it once round the colour wheel per loop, then restores its colour.
public class tk2dFcHueShift : MonoBehaviour
{
	public tk2dBaseSprite _sprite;

	private Color _startColor;
	private Coroutine _animateCor;

	public void Animate(float time, int loops)
	{
		if (_sprite == null)
		{
			_sprite = GetComponent<tk2dBaseSprite>();
		}
		if (_sprite == null || time <= 0f)
		{
			return;
		}
		if (_animateCor != null)
		{
			StopCoroutine(_animateCor);
			_sprite.color = _startColor;
		}
		_animateCor = StartCoroutine(AnimateCor(time, Mathf.Max(1, loops)));
	}

	IEnumerator AnimateCor(float time, int loops)
	{
		_startColor = _sprite.color;
		float h, s, v;
		Color.RGBToHSV(_startColor, out h, out s, out v);
		float elapsed = 0f;
		while (elapsed < time * loops)
		{
			elapsed += Time.deltaTime;
			Color c = Color.HSVToRGB(Mathf.Repeat(h + elapsed / time, 1f), s, v);
			c.a = _startColor.a;
			_sprite.color = c;
			yield return null;
		}
		_sprite.color = _startColor;
		_animateCor = null;
	}
}
