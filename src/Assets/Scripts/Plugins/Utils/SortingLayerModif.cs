/*
 * At Start, copies the configured sorting layer name and order onto this object's Renderer if it
 * has one; ExecuteInEditMode makes this run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerModif : MonoBehaviour
{
    public string sortingLayerName = "Default";
    public int sortingOrder = 0;

    private void Start()
    {
        var renderer = GetComponent<Renderer>();

        if (renderer != null)
        {
            renderer.sortingLayerName = sortingLayerName;
            renderer.sortingOrder = sortingOrder;
        }
    }
}
