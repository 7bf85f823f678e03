/*
 * Decides whether and when to show AppLovin interstitial ads, using seven tuning values. Start
 * registers the singleton and initializes the SDK. A coroutine then waits for the game's other
 * managers to finish loading before it asks for tuning data, and LoadAdData copies those values
 * and calls Initialize. Initialize sets _canSeeAds from the spend, days and level checks, hooks
 * the spin, slot-machine-load and verified-purchase events once, and preloads an interstitial
 * after downloads finish. Ads are then shown from OnSlotMachineLoad or PotentiallyShowAd once the
 * gap checks pass, and SDK events trigger tracking and the next preload.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdManager : MonoBehaviour {
	public static AdManager instance;
	/// <summary>
	/// Uninitialized lasts until Initialize first passes the definite checks and subscribes to
	/// events. Preloading means a preload request is pending, and Idle covers everything else.
	/// Whether an ad is actually loaded is read from the SDK through HasPreloaded, not stored here.
	/// </summary>
	private enum AdStatus {
		Idle,
		Preloading,
		Uninitialized
	}
	
	/// <summary>
	/// DefinitelyNot means the spend or days check failed and the handlers were removed. MaybeLater
	/// means only the level check failed, and each spin rechecks it. CurrentlyAble allows
	/// preloading and showing.
	/// </summary>
	private enum PotentialToSeeAds {
		Unset,
		DefinitelyNot,
		MaybeLater,
		CurrentlyAble
	}

	private AdStatus _adStatus = AdStatus.Uninitialized;

	private int _numSpinBetweenAds;
	private bool _activated;
	private int _minDaysBeforeAds;
	private int _minAdLevel;
	private int _numMinutesBetweenAds;
	private int _usdSpendToCutOffAds;
	private bool _respectInitialTimeLimit;

	/// <summary>
	/// Starts as DateTime.MinValue, so before the first ad the minute gap is huge and only
	/// _respectInitialTimeLimit can hold back the slot-machine-load ad.
	/// </summary>
	private System.DateTime _lastTimeSeenAd;

	private int _spinNum;
	
	/// <summary>
	/// -1 marks that no spin has been seen yet. GotSpin replaces it with the first spin count, so
	/// the spin gap counts from the first spin rather than from zero.
	/// </summary>
	private int _lastSeenAdSpinNum = -1;

	void Start() {
		if (instance == null) {
			instance = this;
		} else {
			FC.Debug.LogError("Error! Non-null ad manager! There should be only one!");
		}

		AppLovin.InitializeSdk();
		AppLovin.SetUnityAdListener("applovin");
		
		StartCoroutine(WaitForInitCor());
	}

	/// <summary>
	/// Polls once per frame until every listed manager exists and reports loaded, because the
	/// tuning callback reads persisted spend and days, the experience level and the slot machine.
	/// </summary>
	IEnumerator WaitForInitCor() {
		while (Brain.instance == null || 
		       !GameLoadingManager.instance ||
		       !GameLoadingManager._loaded ||
		       ExpManager.instance == null || 
		       DataPersister.instance == null || !DataPersister.instance._loadedData ||
		       UILobby.instance == null || !UILobby.instance._loaded) {
			yield return null;
		}

		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
	}

	private void Log(string log) {
		FC.Debug.Log(log);
	}

	private void GotTuningData(TuningData data) {
		Log("AdManager: Got tuning data");
		LoadAdData(data.aNumbers);
	}

	private PotentialToSeeAds _canSeeAds = PotentialToSeeAds.Unset;
	
	/// <summary>
	/// Expects at least seven values in this order: activated flag, spins between ads, minutes
	/// between ads, minimum days, minimum level, USD spend cutoff, respect-initial-time flag. A
	/// null or shorter array is logged and ignored, so earlier settings stay. Either flag is true
	/// for any value above zero.
	/// </summary>
	public void LoadAdData(int[] adData) {
		if (adData == null || adData.Length < 7) {
			FC.Debug.LogError("AdManager: Ad data incorrect! Throwing out!");
			return;
		}

		_activated = adData[0] > 0 ? true : false;
		_numSpinBetweenAds = adData[1];
		_numMinutesBetweenAds = adData[2];
		_minDaysBeforeAds = adData[3];
		_minAdLevel = adData[4];
		_usdSpendToCutOffAds = adData[5];
		_respectInitialTimeLimit = adData[6] > 0 ? true : false;
		
		Log(string.Format("AdManager: Ad data set from tuning data. Activated: {0} Spins between ads: {1} Minutes between ads: {2} Min days: {3} Min level: {4} USD spend cutoff: {5} Respect initial time: {6}", _activated, _numSpinBetweenAds, _numMinutesBetweenAds, _minDaysBeforeAds, _minAdLevel, _usdSpendToCutOffAds, _respectInitialTimeLimit));

		Initialize();
	}

	/// <summary>
	/// Subscriptions happen only while status is Uninitialized, so new tuning data does not
	/// subscribe twice. The level check and preload still run on every call.
	/// </summary>
	private void Initialize() {
		if (CheckDefiniteConditions()) {
			if (_adStatus == AdStatus.Uninitialized) {
				_adStatus = AdStatus.Idle;
				
				Brain.instance._slotMachineModel._onSlotMachineSpin += GotSpin;
				SlotMachine.instance.OnLoad += OnSlotMachineLoad;
				
				// for purchase
				IAPManager.instance._afterSuccessCbVerified += IAPSuccess;
			}

			if (CheckMajorConditions() && !HasPreloaded()) {
				StartCoroutine(WaitForNoDownloadsAndPreloadCor());
			}
		}
	}
	
	/// <summary>
	/// Checks once per frame and requests the preload only after DownloadManager reports that
	/// nothing is downloading.
	/// </summary>
	IEnumerator WaitForNoDownloadsAndPreloadCor() {
		Log("AdManager: Waiting for no downloads to preload");

		while (DownloadManager.instance.IsAnythingDownloading()) {
			yield return null;
		}

		Log("AdManager: No downloads! Preloading ad");
		PreloadAd();
	}

	/// <summary>
	/// Shows an ad when a slot machine loads, but only if ads are active and allowed, one is
	/// loaded, and more than _numMinutesBetweenAds minutes have passed. The spin gap is not checked
	/// on this path.
	/// </summary>
	private void OnSlotMachineLoad() {
		Log ("AdManager: On slot machine load. Status: " + _adStatus);
		if (_activated && _canSeeAds == PotentialToSeeAds.CurrentlyAble && HasPreloaded()) {
			double diffMinutes = System.DateTime.Now.Subtract(_lastTimeSeenAd).TotalMinutes;

			Log ("AdManager: On slot machine load. WE HAVE PRELOADED PROPERLY Time: " + diffMinutes);

			if (diffMinutes > _numMinutesBetweenAds) {
				// Example: with _respectInitialTimeLimit set and no ad shown yet, _lastTimeSeenAd
				// is still MinValue, so the condition is false and the first ad must come from
				// PotentiallyShowAd instead.
				if (_lastTimeSeenAd != System.DateTime.MinValue || !_respectInitialTimeLimit) {
					ShowApplovinAd();
				}
			}
		}
	}

	/// <summary>
	/// A verified purchase may raise lifetime spend above the cutoff. In that case the definite
	/// check unsubscribes every handler and sets DefinitelyNot.
	/// </summary>
	void IAPSuccess() {
		Log ("AdManager: PURCHASE SUCCESS VERIFIED");
		// see if we can never see ads anymore
		CheckDefiniteConditions();
	}

	/// <summary>
	/// Returns false and disables ads when rounded verified lifetime spend exceeds the cutoff or
	/// rounded days played is below the minimum. Example with a cutoff of 4: a spend of 4.6 rounds
	/// to 5 and disables ads, while 4.4 rounds to 4 and does not.
	/// </summary>
	bool CheckDefiniteConditions () {
		bool definitelyCanSee = false;

		if ((int) System.Math.Round(DataPersister.instance._data.lifetimeUsdSpendVerified) > _usdSpendToCutOffAds) {
			Log ("AdManager: Not showing ads to this user because lifetime spend is above the cutoff. Spend: " + 
			     DataPersister.instance._data.lifetimeUsdSpendVerified + " Cutoff: " + _usdSpendToCutOffAds);
		}
		
		else if ((int) System.Math.Round(DataPersister.instance._data.GetDaysSinceStartedPlaying()) < _minDaysBeforeAds) {
			Log ("AdManager: Not showing ads because they haven't played enough days. Days player: " + 
			     DataPersister.instance._data.GetDaysSinceStartedPlaying() + " Min days: " + _minDaysBeforeAds);
		}

		else {
			definitelyCanSee = true;
		}
		
		// Handlers are removed only on the first switch to DefinitelyNot, so repeated failures do
		// not unsubscribe again.
		if (!definitelyCanSee) {
			if (_canSeeAds != PotentialToSeeAds.DefinitelyNot) {
				Brain.instance._slotMachineModel._onSlotMachineSpin -= GotSpin;
				SlotMachine.instance.OnLoad -= OnSlotMachineLoad;
				
				// for purchase
				IAPManager.instance._afterSuccessCbVerified -= IAPSuccess;
			}

			_canSeeAds = PotentialToSeeAds.DefinitelyNot;
			Log ("AdManager: Failed major conditions. Disabling ads");
		}
		return definitelyCanSee;
	}

	/// <summary>
	/// Sets _canSeeAds from the experience level alone: a level at or above _minAdLevel gives
	/// CurrentlyAble, and anything below gives MaybeLater.
	/// </summary>
	bool CheckMajorConditions () {
		if (ExpManager.instance._model._expLevel >= _minAdLevel) {
			_canSeeAds = PotentialToSeeAds.CurrentlyAble;
			Log ("AdManager: Ready to see ads!");
			return true;
		}
		
		Log ("AdManager: Maybe we can see ads later. Did not meet level check");
		_canSeeAds = PotentialToSeeAds.MaybeLater;
		return false;
	}

	/// <summary>
	/// Called with the running spin count on each slot machine spin. While ads are allowed, it
	/// starts a preload whenever status is Idle, which includes right after an ad is shown. While
	/// MaybeLater, it rechecks the level, and the preload then follows on the next spin.
	/// </summary>
	private void GotSpin(int numSpins) {
		_spinNum = numSpins;

		if (_lastSeenAdSpinNum == -1) {
			_lastSeenAdSpinNum = numSpins;
		}

		if (_canSeeAds == PotentialToSeeAds.CurrentlyAble) {
			if (_adStatus == AdStatus.Idle) {
				PreloadAd();
			}
		}

		// maybe we can see ads after we reach a level
		else if (_canSeeAds == PotentialToSeeAds.MaybeLater) {
			CheckMajorConditions();
		}
	}

	/// <summary>
	/// Records the spin count and time that the next gap checks compare against, sets status back
	/// to Idle so a later spin can preload again, and uploads a "try" tracking event before asking
	/// the SDK to show the ad.
	/// </summary>
	private void ShowApplovinAd() {
		_lastSeenAdSpinNum = _spinNum;
		_lastTimeSeenAd = System.DateTime.Now;
		Log("AdManager: Showing ad");
		_adStatus = AdStatus.Idle;
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.ad) {
			network = "AppLovin",
			interaction = "try",
			val = 1
		}, true);
		AppLovin.ShowInterstitial();
	}

	/// <summary>
	/// Both gaps must be strictly exceeded. Example: with 10 spins and 5 minutes configured and the
	/// last ad at spin 20, spin 30 is refused (a gap of 10). From spin 31 an ad shows, provided
	/// more than 5 minutes have also passed.
	/// </summary>
	public void PotentiallyShowAd() {
		if (!_activated || _canSeeAds != PotentialToSeeAds.CurrentlyAble) {
			return;
		}

		Log ("AdManager: Potentially show ads. Status: " + _adStatus + " Can see: " + _canSeeAds + " Downloading: " + 
		     DownloadManager.instance.IsAnythingDownloading() + " Preloaded: " + HasPreloaded());

		if (HasPreloaded()) {
			double diffMinutes = System.DateTime.Now.Subtract(_lastTimeSeenAd).TotalMinutes;
			Log ("AdManager: Time: " + diffMinutes);

			if (_spinNum - _lastSeenAdSpinNum > _numSpinBetweenAds && diffMinutes > _numMinutesBetweenAds) {
				ShowApplovinAd();
			}
		}
	}

	/// <summary>
	/// Does nothing if an ad is already loaded or a preload is pending. Otherwise it marks status
	/// Preloading and asks the SDK to preload. Status stays Preloading until ShowApplovinAd sets it
	/// back to Idle.
	/// </summary>
	private void PreloadAd() {
		if (HasPreloaded()) {
			Log("AdManager: Already preloaded");
		}

		else if (_adStatus != AdStatus.Preloading) {
			_adStatus = AdStatus.Preloading;
			Log("AdManager: Preloading interstitial.");
			AppLovin.PreloadInterstitial();
		}
	}

	/// <summary>
	/// Matches event strings by substring. Display and click events upload "view" and "click"
	/// tracking events, and a stopped video starts the next preload.
	/// </summary>
	private void onAppLovinEventReceived(string ev) {
		Log("AdManager: AppLovin event received: " + ev);
		if (ev.Contains("DISPLAYEDINTER")) {
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.ad) {
				network = "AppLovin",
				interaction = "view",
				val = 1
			}, true);
		}
		
		else if (ev.Contains("CLICKED")) {
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.ad) {
				network = "AppLovin",
				interaction = "click",
				val = 1
			}, true);
		}
		
		else if (ev.Contains("VIDEOSTOPPED")) {
			PreloadAd();
		}
	}
	
	private bool HasPreloaded() {
		return AppLovin.HasPreloadedInterstitial();
	}

	/// <summary>
	/// Shows at once if an ad is loaded. Otherwise it only starts a preload, so a second call is
	/// needed to show. This path skips the activation, permission and gap checks.
	/// </summary>
	public void PreloadAndShow() {
		Log("AdManager: Attempting to show applovin ad from cudlr");
		if (HasPreloaded()) {
			ShowApplovinAd();
		}

		else {
			PreloadAd();
		}
	}
}
