using UnityEngine;

// Breathes the game logo on the loading screen (a slow scale pulse).
public class LogoAnimator : MonoBehaviour
{
	public float _amount = 0.03f;
	public float _period = 2f;

	private Vector3 _baseScale;
	private float _time;

	void Awake()
	{
		_baseScale = transform.localScale;
	}

	void Update()
	{
		_time += Time.deltaTime;
		transform.localScale = _baseScale * (1f + _amount * Mathf.Sin(_time * 2f * Mathf.PI / _period));
	}
}
