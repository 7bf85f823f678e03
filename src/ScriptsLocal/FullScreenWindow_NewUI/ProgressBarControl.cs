/*
 * Shows a value as the fill of an Image, mapping the shown value across min..max to 0..1 (0 when
 * the range is empty or inverted). SetValue stores a target, and Update moves the shown value
 * toward it at a speed that would cross the whole range in _animTime. The move is skipped when the
 * call is immediate or _animTime is zero or less. OnReParent snaps the shown value to the target.
 */
using UnityEngine;
using UnityEngine.UI;

// A bar that fills an Image (fillAmount) from a value inside a range, moving to a new value over _animTime.
public class ProgressBarControl : ProgressBarControlBase
{
	public Image _fill;
	public float _animTime = 0.5f;

	private float _min;
	private float _max = 1f;
	private float _value;
	private float _shownValue;

	private float _fillAmount
	{
		get { return _max > _min ? Mathf.Clamp01((_shownValue - _min) / (_max - _min)) : 0f; }
	}

	public override void SetValueRange(float minVal, float maxVal)
	{
		_min = minVal;
		_max = maxVal;
		Apply();
	}

	public override void SetValue(float value, bool immediate = false)
	{
		_value = value;
		if (immediate || _animTime <= 0f)
		{
			_shownValue = value;
		}
		Apply();
	}

	public override void OnReParent()
	{
		_shownValue = _value;
		Apply();
	}

	void Update()
	{
		if (_shownValue != _value)
		{
			// For example, a range of 0..100 with _animTime 0.5 at 60 fps moves about 3.3 per
			// frame. The 0.0001 floor keeps a zero-width range from stalling.
			float step = Mathf.Abs(_max - _min) * Time.deltaTime / _animTime;
			_shownValue = Mathf.MoveTowards(_shownValue, _value, Mathf.Max(step, 0.0001f));
			Apply();
		}
	}

	private void Apply()
	{
		if (_fill != null)
		{
			_fill.fillAmount = _fillAmount;
		}
	}
}
