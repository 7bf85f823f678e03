/*
 * Adds frame time to a timer, and on every collision emits ten particles, resetting the timer only
 * once it reaches 0.07 seconds.
 */
using UnityEngine;
using FC;

public class Flipper : MonoBehaviour
{
	private const float MIN_DELAY = 0.07f;
	
	public ParticleSystem _flipperParticles;
	
	private float _soundTimer;

	private void Start()
	{
	}

	private void Update()
	{
		_soundTimer += Time.deltaTime;
	}
	
	private void OnCollisionEnter()
	{
		if (_soundTimer >= MIN_DELAY)
		{
			_soundTimer = 0;
		}
		_flipperParticles.Emit(10);
	}
}
