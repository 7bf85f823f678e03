/*
 * The static _popUp flag, set by ShowPopUpReviewScreen or ShowNormalReviewScreen before the window
 * starts, picks in Start which of the two texts is shown. Both buttons mark the screen as seen for
 * this version, which keeps ShouldShowPopUpReviewScreen false afterwards. Rating also raises
 * ratedApp and opens the store page.
 */
using UnityEngine;

// The "rate us" window (footprint rateUs): asked once a version after a big win when tuning allows it, or from the options.
public class ReviewScreen : FullScreenWindow
{
	public GameObject _popUpText;
	public GameObject _normalText;

	private static bool _popUp;

	public static bool ShouldShowPopUpReviewScreen()
	{
		// False while the save or the tuning is missing, when rateAppVersion is 0 or less, or once
		// the player has rated.
		PersistedDataLog log = DataPersister.instance != null ? DataPersister.instance._log : null;
		TuningData tuning = TuningDataManager._data;
		return log != null && tuning != null && tuning.rateAppVersion > 0
			&& log.ratedApp == 0 && !log.alreadySeenThisVersionReviewScreen;
	}

	public static void ShowPopUpReviewScreen()
	{
		// The screen is marked seen as soon as it is asked for, even if neither button is ever
		// pressed.
		_popUp = true;
		DataPersister.instance._log.alreadySeenThisVersionReviewScreen = true;
	}

	public static void ShowNormalReviewScreen()
	{
		_popUp = false;
	}

	public override void Start()
	{
		base.Start();
		if (_popUpText != null)
		{
			_popUpText.SetActive(_popUp);
		}
		if (_normalText != null)
		{
			_normalText.SetActive(!_popUp);
		}
		DoneLoading();
	}

	public void RateButtonOnClick()
	{
		DataPersister.instance._log.ratedApp++;
		DataPersister.instance._log.alreadySeenThisVersionReviewScreen = true;
		Application.OpenURL(RemoteSaves.ANDROID_STORE_URL);
		Hide();
	}

	public void NoThanksButtonOnClick()
	{
		DataPersister.instance._log.alreadySeenThisVersionReviewScreen = true;
		Hide();
	}
}
