/*
 * Runs a full-screen upgrade dialog that is either optional or required, depending on _required.
 * Awake hides both platform sections and makes the Android one the section that ShowMore reveals.
 * Start shows the no-thanks and close buttons only when the upgrade is optional. While the dialog
 * is active, Update calls RemoteSaves.CheckConnection about every 4.1 seconds. Each button handler
 * first uploads a tracking event tagged with the version that applies, then acts: it opens the
 * store, opens the alternate store link, sends feedback, or hides the dialog and records the
 * declined version.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using UnityEngine.UI;

public class NewVersionAvailableDialog : FullScreenWindow
{
	/// <summary>
	/// Set in Awake and again on every connection check in Update, so it points at the most
	/// recently updated dialog.
	/// </summary>
	public static NewVersionAvailableDialog instance = null;

	public GameObject _hiddenSectionIos;
	public GameObject _hiddenSectionAndroid;
	/// <summary>
	/// The section ShowMoreCor reveals; Awake always points it at the Android section.
	/// </summary>
	private GameObject _hiddenSection;

	public GameObject _bottomSection;

	public GameObject _closeButton;

	public Transform _topText;
	public Transform _upgradeButton;
	public GameObject _noThanksButton;

	/// <summary>
	/// When true the dialog cannot be dismissed: Start hides both dismiss buttons and Advance
	/// returns true.
	/// </summary>
	public bool _required = false;
	public override void Awake()
	{
		instance = this;

		// Both platform sections start hidden; only ShowMoreCor turns one on.
		_hiddenSectionAndroid.SetActive (false);
		_hiddenSectionIos.SetActive (false);
		_hiddenSection = _hiddenSectionAndroid;
		_bottomSection.SetActive(true);

		base.Awake ();
	}

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		DoneLoading();

		if (!_required)
		{
			_noThanksButton.gameObject.SetActive(true);
			_closeButton.gameObject.SetActive(true);
		}
		else
		{
			_noThanksButton.gameObject.SetActive(false);
			_closeButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Time.time at or after which Update next checks the connection; starting at 0 makes the first
	/// frame check at once.
	/// </summary>
	public float _nextCheckTime = 0;

	// Update is called once per frame
	void Update ()
	{
		if (Time.time >= _nextCheckTime)
		{
			instance = this;

			RemoteSaves.instance.CheckConnection (null);

			// Schedules the next check 4.1 s later; a check at 10.0 s sets 14.1 s.
			_nextCheckTime = Time.time + 4.1f;
		}
	}

	/// <summary>
	/// Returns true while a state transition is running or when the upgrade is required, and false
	/// only for an optional dialog outside a transition; the base class decides what the result
	/// does.
	/// </summary>
	protected override bool Advance()
	{
		if (_inStateTransition)
			return true;

		if (!_required)
			return false;

		return true;
	}

	void QuitClicked()
	{
		UiManager.instance.QuitButtonPressed();
	}

	void FeedbackClicked()
	{
		{
			var evt1 = new TrackingEvent(TrackingEventCategory.debug);
			evt1.sub1 = TrackingEventSub1.download_update;
			// sub2 and sub3 describe the applicable version: the required one when _required,
			// otherwise the optional one.
			evt1.sub2 = (_required ? TrackingEventSub2.@required : TrackingEventSub2.optional);
			evt1.sub3 = (_required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString());
			evt1.sub6 = TrackingEventSub6.feedback_click.ToString();
			evt1.val = AppVersion.buildDateInt;
			evt1.txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", RemoteSaves.instance._versionRequired, 65, RemoteSaves.instance._versionOptional, SystemInfo.deviceModel);
			evt1.cnt = 1;
			TrackingEngine.UploadEvent(evt1);
		}

		// Opens feedback with an empty first argument and the same version summary as the tracking
		// text, minus the device model.
		OptionsScreen.SendFeedback (string.Empty, string.Format("Upgrade Dialog: req {0} vs {1}, opt {2}", RemoteSaves.instance._versionRequired, 65, RemoteSaves.instance._versionOptional));
	}

	void NoThanksButtonClicked()
	{
		Hide(true);
		{
			var evt1 = new TrackingEvent(TrackingEventCategory.debug);
			evt1.sub1 = TrackingEventSub1.download_update;
			evt1.sub2 = (_required ? TrackingEventSub2.@required : TrackingEventSub2.optional);
			evt1.sub3 = (_required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString());
			evt1.sub6 = TrackingEventSub6.close.ToString();
			evt1.val = AppVersion.buildDateInt;
			evt1.cnt = 1;
			TrackingEngine.UploadEvent(evt1);
		}

		// Stores one past the current optional version in the persisted log, so optional version
		// 12 stores 13.
		DataPersister.instance._log.nextOptionalVersionForDialog = RemoteSaves.instance._versionOptional + 1;
	}

	void UpgradeClicked()
	{
		{
			var evt1 = new TrackingEvent(TrackingEventCategory.debug);
			evt1.sub1 = TrackingEventSub1.download_update;
			evt1.sub2 = (_required ? TrackingEventSub2.@required : TrackingEventSub2.optional);
			evt1.sub3 = (_required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString());
			evt1.sub6 = TrackingEventSub6.click.ToString();
			evt1.val = AppVersion.buildDateInt;
			evt1.txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", RemoteSaves.instance._versionRequired, 65, RemoteSaves.instance._versionOptional, SystemInfo.deviceModel);
			evt1.cnt = 1;
			TrackingEngine.UploadEvent(evt1);
		}

		GoToAppStore ();
	}

	/// <summary>
	/// Static, so it can be called without a dialog instance. It does the same bookkeeping as
	/// declining, clears RemoteSaves._forceUpdate, then opens the Android store URL.
	/// </summary>
	public static void GoToAppStore ()
	{
		DataPersister.instance._log.nextOptionalVersionForDialog = RemoteSaves.instance._versionOptional + 1;
		RemoteSaves._forceUpdate = false;
		FC.Debug.Log("NewVersionAvailable: upgrade clicked");

		string appStoreUrl = string.Empty;
		appStoreUrl = RemoteSaves.ANDROID_STORE_URL;
		// Appended with '&', so the base URL is expected to already carry a query string.
		appStoreUrl += "&what=upgradeDialog";
		UnityEngine.Application.OpenURL (appStoreUrl);
	}

	void AlternateDownload()
	{
		{
			var evt1 = new TrackingEvent(TrackingEventCategory.debug);
			evt1.sub1 = TrackingEventSub1.download_update;
			evt1.sub2 = (_required ? TrackingEventSub2.@required : TrackingEventSub2.optional);
			evt1.sub3 = (_required ? RemoteSaves.instance._versionRequired.ToString() : RemoteSaves.instance._versionOptional.ToString());
			evt1.sub6 = TrackingEventSub6.alternate_download.ToString();
			evt1.val = AppVersion.buildDateInt;
			evt1.txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", RemoteSaves.instance._versionRequired, 65, RemoteSaves.instance._versionOptional, SystemInfo.deviceModel);
			evt1.cnt = 1;
			TrackingEngine.UploadEvent(evt1);
		}

		// Unlike GoToAppStore, this path leaves nextOptionalVersionForDialog unchanged.
		RemoteSaves._forceUpdate = false;
		FC.Debug.Log("NewVersionAvailable: trying alternate link");
		UnityEngine.Application.OpenURL(RemoteSaves.ANDROID_STORE_URL_ALTERNATE);
	}

	void ShowMore()
	{
		StartCoroutine(ShowMoreCor());
	}

	/// <summary>
	/// Moves and scales the upgrade button and the top text over 0.5 s. After only 0.4 s, before
	/// those tweens finish, it hides the no-thanks button and swaps the bottom section for the
	/// hidden section.
	/// </summary>
	IEnumerator ShowMoreCor()
	{
		HOTween.To(_upgradeButton, 0.5f, new TweenParms().Prop("localPosition", new Vector3(317, 264, -2)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_upgradeButton, 0.5f, new TweenParms().Prop("localScale", new Vector3(0.55f, 0.6f, 1)).Ease(EaseType.EaseInOutQuad));

		HOTween.To(_topText, 0.5f, new TweenParms().Prop("localPosition", new Vector3(-447, 264, -3)).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_topText, 0.5f, new TweenParms().Prop("localScale", new Vector3(40, 40, 1)).Ease(EaseType.EaseInOutQuad));

		yield return new WaitForSeconds(0.4f);

		_noThanksButton.gameObject.SetActive(false);
		_hiddenSection.SetActive(true);
		_bottomSection.SetActive(false);
	}
}
