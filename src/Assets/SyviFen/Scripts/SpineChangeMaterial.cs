/*
 * In every LateUpdate, after all Update calls, it puts its materials back on the MeshRenderer's
 * shared materials, overwriting any change made earlier in the frame. A single _newMaterial is
 * assigned whenever it is set; otherwise _newMaterials are copied by index into the existing
 * slots.
 */
using UnityEngine;

public class SpineChangeMaterial : MonoBehaviour
{
    public Material _newMaterial;
    public Material[] _newMaterials;

    private void LateUpdate()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();

        if (_newMaterial != null)
        {
            renderer.sharedMaterial = _newMaterial;
        }
        else
        {
            Material[] curMaterials = renderer.sharedMaterials;
            int newMaterialLength = _newMaterials.Length;
            // Only slots that exist on the renderer are replaced. With 3 slots and 2 new
            // materials, slots 0 and 1 change and slot 2 keeps its material.
            for (int i = 0; i < curMaterials.Length; i++)
            {
                if (i < newMaterialLength)
                {
                    curMaterials[i] = _newMaterials[i];
                }
            }
            // The edited copy is assigned back to the renderer, because sharedMaterials returns an
            // array and changing that array alone does not change the renderer.
            renderer.sharedMaterials = curMaterials;
        }
    }
}
