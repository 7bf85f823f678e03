/*
 * Swaps a gift-box button between a static and an animated icon as the free-gift manager reports
 * changes, and opens the gift-box window when clicked. The animated icon turns on when an update
 * leaves gifts in the list, and goes back to static only when a removal leaves the list null or
 * empty.
 */
using UnityEngine;

public class DailyGiftBoxButton : MonoBehaviour
{
	private Transform _displayButton;
	public Transform _giftStatic;
	public Transform _giftAnim;
	
	// Use this for initialization
	void Start ()
	{
		_displayButton = transform;

		FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated;
		FreeGiftManager.instance._onFreeGiftRemoved += OnGiftRemoved;
	}

	public void ClickGiftBoxButton()
	{
		// Clicks during a UI state transition are ignored, including the click sound.
		if(!UiManager.instance._inStateTransition)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
			UiManager.instance.ShowGiftBoxWindow(_displayButton);
		}
	}

	private void OnGiftListUpdated()
	{
		if (FreeGiftManager.instance._freeGifts!=null && FreeGiftManager.instance._freeGifts.Count != 0) {
			_giftAnim.gameObject.SetActive (true);
			_giftStatic.gameObject.SetActive (false);
		}
	}

	private void OnGiftRemoved(string guid)
	{
		if (FreeGiftManager.instance._freeGifts == null || FreeGiftManager.instance._freeGifts.Count == 0) {
			_giftAnim.gameObject.SetActive (false);
			_giftStatic.gameObject.SetActive (true);
		}
	}
}
