/*
 * At start, copies the public size, lifetime, colour and delay values onto every ParticleSystem on
 * this object and its children.
 */
using UnityEngine;

public class ManageParticleChildren : MonoBehaviour 
{
	ParticleSystem[] lights;
	public float lightStartSize;
	public float lightLifetime;
	public Color lightColor;
	public float lightStartDelay;

	private void Start () 
	{
		lights = GetComponentsInChildren<ParticleSystem>();
		foreach (var light in lights)
		{
			light.startSize = lightStartSize;
			light.startLifetime = lightLifetime;
			light.startColor = lightColor;
			light.startDelay = lightStartDelay;
		}
	}
}
