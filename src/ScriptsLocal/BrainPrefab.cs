/*
 * Exposes one inspector field holding the platform resolution setting for this prefab.
 */
using UnityEngine;

public class BrainPrefab : MonoBehaviour 
{
	public PlatformResolutionPlatform _platformResolution;
}
