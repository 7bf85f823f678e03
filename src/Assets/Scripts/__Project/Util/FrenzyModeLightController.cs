using UnityEngine;

// One chasing light of the frenzy-mode effect: blinks on and off while the component is enabled, off when disabled.
public class FrenzyModeLightController : MonoBehaviour
{
	public SpriteRenderer _light;
	public float _blinkTime = 0.25f;
	public float _offset;

	private float _time;

	void OnEnable()
	{
		_time = _offset;
	}

	void OnDisable()
	{
		if (_light != null)
		{
			_light.enabled = false;
		}
	}

	void Update()
	{
		_time += Time.deltaTime;
		if (_light != null)
		{
			_light.enabled = Mathf.FloorToInt(_time / _blinkTime) % 2 == 0;
		}
	}
}
