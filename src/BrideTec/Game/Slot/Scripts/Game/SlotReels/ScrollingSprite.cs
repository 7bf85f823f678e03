/*
 * Create records the strip's starting position, and ScrollBg calls it first if it has not run yet.
 * ScrollBg adds up the scroll distance and moves the sprite up by that total wrapped into one
 * _height, so the offset repeats every _height units.
 */
using UnityEngine;

// The reel's background strip, scrolled along with the symbols while the reel spins.
public class ScrollingSprite : MonoBehaviour
{
	public SpriteRenderer _sprite;
	public float _height = 512f;

	[HideInInspector]
	public float _pos;
	[HideInInspector]
	public float _startPos;

	private Transform _t;
	private Vector3 _origin;

	public void Create()
	{
		_t = transform;
		_origin = _t.localPosition;
		_startPos = _origin.y;
		_pos = _startPos;
	}

	public void ApplySkin(Sprite sprite)
	{
		if (_sprite != null && sprite != null)
		{
			_sprite.sprite = sprite;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void ScrollBg(float distance)
	{
		if (_t == null)
		{
			Create();
		}
		_pos += distance;
		// Repeat wraps into [0, _height): with _height 512, a total of 600 puts the strip 88 above
		// its start and -100 puts it 412 above; a _height of 0 or less keeps it at the start.
		float offset = _height > 0f ? Mathf.Repeat(_pos - _startPos, _height) : 0f;
		_t.localPosition = new Vector3(_origin.x, _startPos + offset, _origin.z);
	}
}
