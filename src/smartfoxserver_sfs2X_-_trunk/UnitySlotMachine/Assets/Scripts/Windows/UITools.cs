using DG.Tweening;
using UnityEngine;

// Shared UI motions of the bonus screens' texts, and renderer sorting.
public static class UITools
{
	public static Vector3 _offScreenTextPosLeft = new Vector3(-2000f, 0f, 0f);
	private static Vector3 _offScreenTextPosRight = new Vector3(2000f, 0f, 0f);

	// Slides a text from where it is out to the left of the screen.
	public static Tweener TweenTextOutLeft(Transform text, float duration = 1f, float delay = 0f, TweenCallback onComplete = null)
	{
		Vector3 pos = text.position;
		return text.DOMove(new Vector3(_offScreenTextPosLeft.x, pos.y, pos.z), duration).SetDelay(delay).SetEase(Ease.InCubic).OnComplete(onComplete);
	}

	// Slides a text in from the right of the screen to where it is.
	public static Tweener TweenTextInFromRight(Transform text, float duration = 1f, float delay = 0f)
	{
		Vector3 pos = text.position;
		return text.DOMove(new Vector3(_offScreenTextPosRight.x, pos.y, pos.z), duration).From().SetDelay(delay).SetEase(Ease.OutCubic);
	}

	public static void SetOrderInLayer(int order, GameObject go)
	{
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			r.sortingOrder = order;
		}
	}

	public static void SetSortingLayer(string sortingLayerName, GameObject go)
	{
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			r.sortingLayerName = sortingLayerName;
		}
	}
}
