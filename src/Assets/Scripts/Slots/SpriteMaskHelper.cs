using UnityEngine;

// Mask texture used by the symbol win effects (the slow-device fallback of PaylineController).
public class SpriteMaskHelper : MonoBehaviour
{
	public Texture _mask;
}
