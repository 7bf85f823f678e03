using UnityEngine;

// The free spins banner shown over the slot machine while a free spin round starts.
public class SliderFreeSpins : MonoBehaviour
{
	public static SliderFreeSpins instance;

	[HideInInspector]
	public GameObject _go;

	private void Awake()
	{
		instance = this;
		_go = gameObject;
	}

	public void Hide()
	{
		_go.SetActive(false);
	}
}
