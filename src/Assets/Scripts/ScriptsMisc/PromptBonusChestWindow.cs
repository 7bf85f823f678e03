/*
 * Offers a bonus chest from another screen. Collecting opens the daily bonus window if that gift
 * is ready, or else starts the hourly bonus. The hourly path also queues a coroutine that waits
 * until Bonus stops collecting and then closes the window.
 */
using System.Collections;
using UnityEngine;

public class PromptBonusChestWindow : FullScreenWindow
{
	public Transform _coinSpew;

	public override void Start()
	{
		base.Start();

		DoneLoading();
	}
	
	public void CheckClose()
	{
		// Unity's overloaded null check catches a window that has already been destroyed.
		if( this == null || gameObject == null )
		{
			return;
		}
		
		StartCoroutine(CheckAutoClose());
	}
	
	public IEnumerator CheckAutoClose()
	{
		while(Bonus.instance._CollectingBonus)
		{
			yield return null;
		}
		
		if( this == null || gameObject == null )
		{
			yield break;
		}
		
		CloseButtonOnClick();
	}
	
	public void GoToLobbyClicked()
	{
		CloseButtonOnClick();
		UiManager.instance.ShowLobby();
	}
	
	public void CollectGift()
	{
		if(DailyGiftController.instance._IsGiftReady)
		{
			UiManager.instance.ShowDailyBonusWindow();
		}
		else
		{
			Bonus.instance.GetBonus(_coinSpew, CoinSpewType.Normal, CheckClose);
		}
		
		CloseButtonOnClick();
	}
}
