using UnityEngine;

// The stencil mask of a symbol animation: the id the masked renderers of a reel's cells compare with.
public class FCSymbolMask : MonoBehaviour
{
	public Renderer[] _renderers;

	// reels next to each other use different stencil bits (see SlotReelDistance.VerifySymbolPositions)
	public static int GetMaskIdForReel(int reelId)
	{
		return 1 << ((reelId % 2) * 4);
	}

	public void SetUniqueId(int id)
	{
		if (_renderers == null)
		{
			return;
		}
		foreach (Renderer r in _renderers)
		{
			if (r != null)
			{
				r.material.SetInt("_Stencil", id);
			}
		}
	}
}
