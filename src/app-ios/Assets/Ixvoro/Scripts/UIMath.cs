using UnityEngine;

// Math for UI motion.
public static class UIMath
{
	// The share of the remaining distance a spring of this strength covers in deltaTime (frame rate independent).
	public static float SpringLerp(float strength, float deltaTime)
	{
		return 1f - Mathf.Exp(-strength * Mathf.Clamp(deltaTime, 0f, 1f));
	}
}
