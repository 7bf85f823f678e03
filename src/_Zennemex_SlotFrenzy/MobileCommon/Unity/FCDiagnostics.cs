/*
 * Refreshes two on-screen text readouts every 30 frames. One shows the particle count summed over
 * every ParticleSystem in the scene, and the other shows free versus used memory read from
 * FCMemoryDebug, whose polling Awake starts.
 */
using UnityEngine.UI;

public class FCDiagnostics : UnityEngine.MonoBehaviour
{
	public Text _particleInfo;
	public Text _memoryInfo;

	public int _particleLimit = 5000;

	private void Awake()
	{
		FCMemoryDebug.init();
	}

	private void Update()
	{
		// Frames 30, 60, 90 and so on pass through; every other frame returns early, so the
		// full-scene particle search runs rarely.
		if (UnityEngine.Time.frameCount % 30 != 0)
		{
			return;
		}

		UpdateParticleInfo();
		UpdateMemoryInfo();
	}

	private void UpdateMemoryInfo()
	{
		_memoryInfo.text = string.Format("Memory (mb): {0:N2} / {1:N2}", (float)FCMemoryDebug.Free / 1024f / 1024f, (float)FCMemoryDebug.Used / 1024f / 1024f);
	}

	private void UpdateParticleInfo()
	{
        _particleInfo.text = string.Empty;

		// Dump particles
		int totalParticles = 0;
		int worstOffenderParticles = 0;
		string worstOffenderName = string.Empty;

		foreach (var particleSystem in UnityEngine.Object.FindObjectsOfType<UnityEngine.ParticleSystem>())
		{
			if (particleSystem.particleCount > worstOffenderParticles)
			{
				worstOffenderParticles = particleSystem.particleCount;
				worstOffenderName = particleSystem.name;
			}
			totalParticles += particleSystem.particleCount;
		}

		_particleInfo.color = UnityEngine.Color.white;
		_particleInfo.text += "Total particles: " + totalParticles + "\n";

		// The name stays empty unless some system had more than zero particles, so the red
		// highlight needs both a nonempty name and a total at or above _particleLimit.
		if (!string.IsNullOrEmpty(worstOffenderName) && totalParticles >= _particleLimit)
		{
			_particleInfo.color = UnityEngine.Color.red;
			_particleInfo.text += "Worst offender: " + worstOffenderName + "\n";
			_particleInfo.text += "   with: " + worstOffenderParticles + "\n";
		}
	}
}
