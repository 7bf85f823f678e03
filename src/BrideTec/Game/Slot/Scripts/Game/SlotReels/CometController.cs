using UnityEngine;

// The comet effect that follows a bonus symbol on the reel: a trail while it flies, an explosion when it lands,
// then an idle glow until the next spin.
public class CometController : MonoBehaviour
{
	public GameObject _trail;
	public GameObject _explosion;
	public GameObject _idle;
	public float _explosionTime = 1f;

	private float _trailTimeLeft;
	private float _explosionTimeLeft;

	public void Animate(float time)
	{
		_trailTimeLeft = time;
		SetActive(_trail, true);
	}

	public void Explode()
	{
		_trailTimeLeft = 0f;
		SetActive(_trail, false);
		_explosionTimeLeft = _explosionTime;
		SetActive(_explosion, true);
	}

	public void AnimateIdle()
	{
		SetActive(_idle, true);
	}

	public void StopAnimateIdle(bool immediate)
	{
		SetActive(_idle, false);
		if (immediate)
		{
			_explosionTimeLeft = 0f;
			SetActive(_explosion, false);
		}
	}

	public void StopAnimation()
	{
		_trailTimeLeft = 0f;
		_explosionTimeLeft = 0f;
		SetActive(_trail, false);
		SetActive(_explosion, false);
	}

	private void Update()
	{
		if (_trailTimeLeft > 0f)
		{
			_trailTimeLeft -= Time.deltaTime;
			if (_trailTimeLeft <= 0f)
			{
				SetActive(_trail, false);
			}
		}
		if (_explosionTimeLeft > 0f)
		{
			_explosionTimeLeft -= Time.deltaTime;
			if (_explosionTimeLeft <= 0f)
			{
				SetActive(_explosion, false);
			}
		}
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}
}
