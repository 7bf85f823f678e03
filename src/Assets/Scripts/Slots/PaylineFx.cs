/*
 * Holds a payline effect's particle, trail and tint settings, caching its transform and the
 * particles' starting emission rate; Simplify disables the particle object.
 */
using UnityEngine;

public class PaylineFx : MonoBehaviour
{
	public ParticleSystem _fx;
	[HideInInspector]
	public float _emissionRate;
	[HideInInspector]
	public Transform _t;
	public Material _lineMaterial;
	public TrailRenderer _trail;
	
	public Color _lineTint = Color.white;
	public Color _particleTint = Color.white;
	
	void Awake()
	{
		_t = transform;
		if (_fx != null)
		{
			_emissionRate = _fx.emissionRate;
		}
	}

	
	public void Simplify()
	{
		if (_fx != null)
		{
			_fx.gameObject.SetActive(false);
		}
	}

}
