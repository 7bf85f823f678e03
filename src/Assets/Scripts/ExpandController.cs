using UnityEngine;

// The effect played when a symbol expands over its reel: it stretches from the symbol over the expand time.
public class ExpandController : MonoBehaviour
{
	public Transform _stretch;

	private float _time;
	private float _elapsed = -1f;
	private float _yOffset;

	public void Animate(float time, float yOffset)
	{
		_time = Mathf.Max(time, 0.01f);
		_yOffset = yOffset;
		_elapsed = 0f;
		gameObject.SetActive(true);
	}

	private void Update()
	{
		if (_elapsed < 0f || _stretch == null)
		{
			return;
		}
		_elapsed += Time.deltaTime;
		float t = Mathf.Clamp01(_elapsed / _time);
		_stretch.localScale = new Vector3(1f, Mathf.Lerp(1f, 1f + Mathf.Abs(_yOffset) / 100f, t), 1f);
		_stretch.localPosition = new Vector3(0f, Mathf.Lerp(0f, _yOffset, t), 0f);
		if (t >= 1f)
		{
			_elapsed = -1f;
		}
	}
}
