/*
 * StartGlowing restarts the pulse clock. Update then fades every glow sprite's alpha from
 * _minAlpha up to 1 and back down, over 2 × _pulseTime seconds. StopGlowing stops Update from
 * changing anything and makes the sprites fully transparent.
 */
using UnityEngine;

// Pulses the glow sprites of the frenzy-mode effect while glowing; clears them when stopped.
public class FrenzyModeGlowController : MonoBehaviour
{
	public SpriteRenderer[] _glows;
	public float _pulseTime = 0.8f;
	public float _minAlpha = 0.3f;

	private bool _glowing;
	private float _time;

	public void StartGlowing()
	{
		_glowing = true;
		_time = 0f;
	}

	public void StopGlowing()
	{
		_glowing = false;
		SetAlpha(0f);
	}

	void Update()
	{
		if (!_glowing)
		{
			return;
		}
		_time += Time.deltaTime;
		// PingPong runs 0→1→0; e.g. with _pulseTime 0.8 at _time 1.2 it gives 0.5, so alpha is
		// 0.65 when _minAlpha is 0.3.
		SetAlpha(Mathf.Lerp(_minAlpha, 1f, Mathf.PingPong(_time / _pulseTime, 1f)));
	}

	private void SetAlpha(float alpha)
	{
		if (_glows == null)
		{
			return;
		}
		foreach (SpriteRenderer glow in _glows)
		{
			if (glow != null)
			{
				Color c = glow.color;
				c.a = alpha;
				glow.color = c;
			}
		}
	}
}
