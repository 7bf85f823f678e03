/*
 * After each frame's updates, puts _newMaterial on the renderer, or, when it is null, overwrites
 * shared material slots pairwise from _newMaterials up to the shorter array.
 */
using UnityEngine;

public class OverrideMaterial : MonoBehaviour 
{
	public Material _newMaterial;
	public Material[] _newMaterials;

	private void LateUpdate()
	{
		Renderer renderer = GetComponent<Renderer>();
		if (_newMaterial != null)
		{
			renderer.sharedMaterial = _newMaterial;
		}
		else
		{
			Material[] materials = renderer.sharedMaterials;
			for(int i=0; i<materials.Length && i<_newMaterials.Length; i++)
			{
				materials[i] = _newMaterials[i];
			}
			renderer.sharedMaterials = materials;
		}
	}
}
