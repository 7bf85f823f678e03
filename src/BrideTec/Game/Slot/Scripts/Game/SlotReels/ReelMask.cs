using UnityEngine;

// The window a reel is seen through; it also takes the reel's touches (its tk2dButton) in reel edit mode.
public class ReelMask : MonoBehaviour
{
	public Transform _maskQuad;

	public void CreateMask(float width, float height)
	{
		if (_maskQuad != null)
		{
			_maskQuad.localScale = new Vector3(width, height, 1f);
		}
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
		{
			box.size = new Vector3(width, height, 1f);
		}
	}
}
