/*
 * Runs a timed bonus widget that the player can collect once the server clock reaches a saved
 * next-collection time. BUpdate does its work at most once per whole second of unscaled time and
 * switches the ready button, off button, timer text and optional Facebook-connect object between
 * the ready and waiting states. While waiting, a counter advanced on each of those passes
 * alternates the off display between a countdown and a Facebook prompt. GetBonus computes the
 * payout from tuning data, the play streak and the VIP multiplier, moves the next collection time
 * forward, credits the player and saves. GetBonus_Complete then runs two seconds later to notify
 * listeners and unblock the next collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using ZENLANIX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the timed bonus that can be collected once its timer runs out
/// </summary>
public class Bonus : MonoBehaviour
{
	/// <summary>
	/// Persisted save data, filled in only by the data-loaded callback registered in Awake;
	/// _NextCollectionTime dereferences it, so data must have loaded before that property is used.
	/// </summary>
	private PersistedData _pd;

	public Button _displayButton; //button background to turn on/off
							   
	public GameObject _displayDecoration; //decoration highlights for when bonus is ready
	public Button _offButton; //button background to turn on/off
	public GameObject _fbConnectObject; //button to connect to FB
	public TMPro.TextMeshProUGUI _displayText; //text to show amount at
	public TMPro.TextMeshProUGUI _timerText; //text to show amount at
	public GameObject _coinSource;
	public bool _hideButtonBackground; //remove background of button image when hiding
	public GameObject _background; //background image to toggle if necessary
	public bool _hideBackgroundInReadyState; //should we hide the background when the button is active? (i.e. used as decorational background)
	public string _bonusReadyText = "READY!"; //what is the first display text?
	public GameObject _coinSprite; //if assigned, what coin sprite to display?
	protected BonusModel _bonusModel;
	protected bool _isCollectingBonus; //if true, player is currently in the middle of collecting bonus
	protected bool _wasBonusReady; //on frame where bonus was previously ready, what was the state
	/// <summary>
	/// Truncated unscaled time of the last BUpdate pass; a call whose truncated time is not greater
	/// is skipped.
	/// </summary>
	protected uint _prevUpdateSec;
	/// <summary>
	/// Counts waiting-state BUpdate passes; values at or above _fbToggleTime select the Facebook
	/// prompt, and the count wraps to 0 after passing twice that value.
	/// </summary>
	protected uint _fbToggleClock;
	/// <summary>
	/// Threshold in seconds and clock ticks: with 5, clock values 0 to 4 show the countdown and 5
	/// to 10 the prompt, and no prompt appears within 5 seconds of level load.
	/// </summary>
	private float _fbToggleTime = 5f;
	/// <summary>
	/// True while ShowBonusCor is using _timerText for the collected amount, so the countdown code
	/// leaves that text alone.
	/// </summary>
	public bool _showingBonus;

	//Events
	public event Action _onBonusCollected;
	public event Action _onBonusReady;
	/// <summary>
	/// Each Awake overwrites this with the newest instance.
	/// </summary>
	public static Bonus instance = null;
	private void Awake()
	{
		if (this._displayButton == null)
		{
			FC.Debug.LogError("[TimedBonusController] Must have a display button reference");
		}
		
		if (this._offButton == null)
		{
			FC.Debug.LogError("[TimedBonusController] Must have an off button reference");
		}
		
		if (this._displayText == null)
		{
			FC.Debug.LogError("[TimedBonusController] Must have a text reference");
		}

		//instantiate our model used for model/controller stuff
		this._bonusModel = new BonusModel(Brain.instance);
		Brain.instance._bonusModel = this._bonusModel;

		instance = this;

        DataPersister.instance.AddOnDataLoadedCallback ((PersistedData pd) => {
            this._pd = pd;
        }); 
    }

	/// <summary>
	/// Stored in the persisted bct field; ToUniversalTime leaves a Utc-kind value unchanged and
	/// converts Local or Unspecified values as local time.
	/// </summary>
	public DateTime _NextCollectionTime {
		get { 
			return this._pd.bct.ToUniversalTime ();
		}
		set {
            this._pd.bct = value;
		}
	}

    public bool _CollectingBonus {
        get { 
            return this._isCollectingBonus;
        }
    }

	/// <summary>
	/// Reports false until tuning data and server time are both available, even if the saved time
	/// has already passed.
	/// </summary>
	public bool _IsBonusReady {
		get {
			//Is time available?
			if (TuningDataManager.instance._tuningDataDownloaded == false || ServerTimeManager.instance._hasServerTime == false) {
				return false;
			}
			else {
				return ServerTimeManager.instance.GetServerTimeUtcNow(false) >= this._NextCollectionTime;
			}
		}
	}

	//if off state wait a few seconds then toggle on and show that state instead
	public void BUpdate(){

		// The uint cast truncates, so calls at 3.2 s and 3.9 s both read 3 and only the first
		// proceeds.
		if (this._prevUpdateSec >= (uint)UnityEngine.Time.unscaledTime || !TuningDataManager.instance._tuningDataDownloaded) {
			return;
		}
		this._prevUpdateSec = (uint)UnityEngine.Time.unscaledTime;

		if (this._IsBonusReady) {
			// Fires on the waiting-to-ready transition only, and restarts the toggle clock so the
			// next wait begins on the countdown.
			if (!this._wasBonusReady && this._onBonusReady != null) {
				this._onBonusReady.Invoke();
				this._fbToggleClock = 0;
			}

			//show decoration
			if (this._hideBackgroundInReadyState && this._background != null) {
				this._background.SetActive(false);
			}
			this._displayButton.gameObject.SetActive (true);
			this._displayButton.interactable = true;
			this._displayButton.targetGraphic.gameObject.SetActive (true);

			this._offButton.gameObject.SetActive (false);
			this._offButton.targetGraphic.gameObject.SetActive (false);

			if (this._fbConnectObject != null) {
				this._fbConnectObject.gameObject.SetActive (false);
			}

			// Leaves the timer visible while ShowBonusCor is still displaying the collected
			// amount.
			if (!this._showingBonus) {
				this._timerText.gameObject.SetActive (false);
			}
			this._displayText.gameObject.SetActive (true);
			this._displayText.text = this._bonusReadyText;
			this._wasBonusReady = true;
			if (this._displayDecoration != null){
				this._displayDecoration.SetActive(true);
			}
			if (this._coinSprite != null) {
				this._coinSprite.SetActive(false);
			}
		}
		else 
		{
			if (this._hideBackgroundInReadyState && this._background != null) {
				this._background.SetActive(true);
			}
			this._displayButton.interactable = false;
			this._offButton.gameObject.SetActive (true);
			this._offButton.targetGraphic.gameObject.SetActive (true);
			if (this._displayDecoration != null){
				this._displayDecoration.SetActive(false);
			}
			if (this._coinSprite != null) {
				this._coinSprite.SetActive(true);
			}

			// The clock does not advance on the first waiting pass after a ready pass.
			if (!this._wasBonusReady) {
				// Increment, then wrap: with _fbToggleTime 5 the clock runs 1 to 10 and the next
				// increment reaches 11, which resets it to 0, giving an 11-pass cycle.
				if ((++this._fbToggleClock) > (this._fbToggleTime * 2)) {
					this._fbToggleClock = 0;
				}
			}

			this._wasBonusReady = false;
			// Decides for this pass whether the countdown or the Facebook prompt is shown.
			this.UpdateOffToggleState();
		}
	}

	/// <summary>
	/// True only when the bonus is ready and the clock is in its Facebook phase; BUpdate does not
	/// advance the clock while the bonus is ready.
	/// </summary>
	public bool _ShowingFBConnect{
		get {
			if (!this._IsBonusReady){
				return false;
			}

			if (!this._IsFBToggleState) {
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Checked case by case, this is always the complement of _IsOffToggleState.
	/// </summary>
	public bool _IsFBToggleState{
		get {
			//not showing facebook button if we are already logged in fb
			if (FB.IsLoggedIn) {
				return false;
			}

			if (UnityEngine.Time.timeSinceLevelLoad <= this._fbToggleTime) {
				return false;
			}

			//this clock is what toggles the time / fb state
			if (this._fbToggleClock < this._fbToggleTime) {
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// False only when not logged in, more than _fbToggleTime seconds after level load, and the
	/// clock at or above the threshold.
	/// </summary>
	public bool _IsOffToggleState{
		get {
			if (FB.IsLoggedIn) {
				return true;
			}

			if (UnityEngine.Time.timeSinceLevelLoad <= this._fbToggleTime) {
				return true;
			}

			//this clock is what toggles the time / fb state
			if (this._fbToggleClock >= this._fbToggleTime) {
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// An instance without a _fbConnectObject never shows the prompt; otherwise the off button,
	/// display button and coin sprite are hidden exactly while the prompt is shown.
	/// </summary>
	protected void UpdateOffToggleState(){
		bool isShowingFB = this._IsFBToggleState;

		//check we are actually using the FB feature in this instance
		if (this._fbConnectObject == null) {
			isShowingFB = false;
		}

		if(!isShowingFB){
			// The countdown text is refreshed only while the prompt is hidden.
			this.UpdateOffTimeFormat();
		}

		if (this._fbConnectObject != null) {
			this._fbConnectObject.SetActive (isShowingFB);
		}

		if (this._offButton != null) {
			this._offButton.gameObject.SetActive (!isShowingFB);
			this._offButton.targetGraphic.gameObject.SetActive(!isShowingFB);
		}

		if(this._displayButton != null){
			this._displayButton.gameObject.SetActive (!isShowingFB);
		}

		if (this._coinSprite != null) {
			this._coinSprite.SetActive(!isShowingFB);
		}
	}

	/// <summary>
	/// Because this is the inverse of _IsBonusReady, it is also true while tuning data or server
	/// time is missing.
	/// </summary>
	public bool _BonusChestTimerStillHasTimeLeft {
		get {
			return (this._IsBonusReady == false);
		}
	}

	protected void UpdateOffTimeFormat()
	{
		this._displayText.gameObject.SetActive (false);

		if (!this._showingBonus) {
			this._timerText.gameObject.SetActive (true);
		}

		if (this._hideButtonBackground && this._displayButton != null) {
			this._displayButton.targetGraphic.gameObject.SetActive(false);
		}

		if (!this._showingBonus) {
			var timeSpan = this.TimeToNextBonus ();
			// A days field appears only from 24 hours on: 1 d 2 h 3 m 4 s gives 01:02:03:04, and 2
			// h 3 m 4 s gives 02:03:04.
			if (timeSpan.Days > 0) {
				this._timerText.text = string.Format ("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			} else {
				this._timerText.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			}
		}
	}

	public void ButtonClicked_On()
	{
		this.GetBonus();
	}

	public void ClickedFacebookButton()
	{
        LobbyBottomBar.instance.ConnectToFB("bottom bar");
	}

	public void ButtonClicked_Off()
	{
		AudioPlayer.instance.PlaySoundEffect (AudioPlayer.instance._globalAudio._uiButtonClick);
		// In the Facebook phase the click only plays the sound; otherwise it opens the purchase
		// screen and then sets the referral tag.
		if (this._IsFBToggleState) {
			return;
		}
		UiManager.instance.ShowIAPScreen (this.transform, false, false);
        IAPScreen._refer = "collect_hourly_bonus";
	}

	public int SecondsUntilNextBonus(){

		// Rounds to whole seconds and is negative once the time has passed; for example, 2.6 s
		// overdue gives -3.
		int nextBonusSeconds = Mathf.RoundToInt((float)(this._NextCollectionTime.Subtract(ServerTimeManager.instance.GetServerTimeUtcNow(false)).TotalSeconds));
		return nextBonusSeconds;
	}

	public TimeSpan TimeToNextBonus()
	{
		// The same difference without rounding, negative when overdue.
		return this._NextCollectionTime - ServerTimeManager.instance.GetServerTimeUtcNow(false);
	}



	/// <summary>
	/// Gets the bonus with no spew sources passed as parameter // BY DEFAULT - WILL USE NORMAL COIN SPEW AT BONUS LOCATION
	/// </summary>
	/// <returns><c>true</c>, if bonus was gotten, <c>false</c> otherwise.</returns>
	public bool GetBonus()
	{
		// Spews from _coinSource's transform, so _coinSource must be assigned.
		return this.GetBonus (this._coinSource.transform, CoinSpewType.Normal);
	}

	/// <summary>
	/// Gets the bonus with custom location and spew parameters.
	/// </summary>
	/// <returns><c>true</c>, if bonus was gotten, <c>false</c> otherwise.</returns>
	public bool GetBonus(Transform _effectSpawnLoc, CoinSpewType _spewType, System.Action onSpewFinish = null)
	{
		//is bonus available?
		if (this._IsBonusReady && !this._isCollectingBonus) {
			FC.Debug.Log("GetBonus - opening chest!");
			// This blocks repeat collection until GetBonus_Complete clears it two seconds later.
			this._isCollectingBonus = true;
            float returnVal = 0;

            float baseT = TuningDataManager._data.hourlyBase;
            float returnT = 0;
            if (DataPersister.instance._data.daysPlayedInARow > 0) {
                // With a streak, this adds base × (multiplier − 1); for example, base 1000 and
                // multiplier 1.5 give 500.
                returnT = baseT * (TuningDataManager._data.hourlyReturningMultiplier - 1);
            }

            float vipT = 0f;
            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0) {
                // VIP scales base plus returning bonus, then subtracts both to keep only the
                // extra: 1000 + 500 at multiplier 2 gives 3000 − 1500 = 1500.
                vipT = (baseT + returnT) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
                vipT -= baseT;
                vipT -= returnT;
            }
            // At a VIP level above 0 this equals (base + returnT) × VIP multiplier; in the
            // example, 1000 + 1500 + 500 = 3000.
            returnVal = baseT + vipT + returnT;


            if (GameSettings.instance._isClassic) {
                // StartCoroutine needs an active GameObject, so the amount display is skipped when
                // the object is inactive.
                if (this.gameObject != null && this.gameObject.activeInHierarchy) {
                    StartCoroutine(this.ShowBonusCor (returnVal));
                }
            }

            DateTime utcTime = ServerTimeManager.instance.GetServerTimeUtcNow(false);

            // The next wait is counted from the current server time, not from the previous
            // collection time.
            this._NextCollectionTime = utcTime.AddSeconds((double)BonusModel.GetBonusTime(Brain.instance));

            TrackingEvent collectEvent = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hourly_bonus);
            // The ulong cast drops any fractional part of the payout.
            collectEvent.coin_source = (ulong)returnVal;
            TrackingEngine.UploadEvent(collectEvent, true);

            if (GameSettings.instance._isClassic) {
                // Classic mode credits with a bet override of one fifth of the payout and loops
                // coin audio for the matching spew duration; other modes spew coins from
                // _effectSpawnLoc.
                Brain.instance._credits.AddCredits(returnVal, true, giver: CreditBalanceModel.Giver.Normal, betOverride: returnVal / 5f);
                SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(returnVal, returnVal / 5f));
            }
            else {
                Brain.instance._credits.AddCredits(returnVal, false, giver: CreditBalanceModel.Giver.Normal);
                SpewManager.instance.SpewCoinsLoop(2.0f, _effectSpawnLoc, new Vector3(0, 0, -500), CreditBalance.instanceTotalCredits, new Vector3(), returnVal);
            }
            // Combined delegate: onSpewFinish runs after GetBonus_Complete, and a null
            // onSpewFinish leaves only GetBonus_Complete.
            HelperMethods.CallAfterDelay(this.GetBonus_Complete + onSpewFinish, 2f);



			if (RegularWinMessages.instance != null) {
				RegularWinMessages.instance.ShowWinAmount (returnVal, _effectSpawnLoc.position + new Vector3 (0, 160, 0) );
			}

            // Saves right after the new collection time and credits are set, forcing an upload.
            DataPersister.instance.SaveData(forceUploadSave: true);

            // Shows the background again at once, without waiting for the next BUpdate pass.
            if (this._hideBackgroundInReadyState && this._background != null) {
				this._background.SetActive(true);
			}
			return true;
		}
		return false;
	}

    /// <summary>
    /// Classic mode counts up in steps of amount/steps, showing 0%, 20% … 100% with 5 steps, one
    /// per coin-sound length, then sets the exact amount in case float accumulation skips the last
    /// step; other modes blink the full amount steps times, 0.5 s off and 0.5 s on.
    /// </summary>
    private IEnumerator ShowBonusCor(float amount, float steps = 5.0f)
    {
        this._showingBonus = true;
        this._displayButton.gameObject.SetActive(false);
        this._timerText.gameObject.SetActive(true);
        float curVal = 0f;

        if (GameSettings.instance._isClassic) {
            while (curVal <= 1f) {
                this._timerText.text = (amount * curVal).ToString("N0");
                yield return new WaitForSeconds(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH);
                curVal += (1f / steps);
            }
            this._timerText.text = amount.ToString("N0");
            yield return new WaitForSeconds(1.5f);
        }
        else {
            this._timerText.text = amount.ToString("N0");
            for (int i = 0; i < steps; i++) {
                yield return new WaitForSeconds(0.5f);
                this._timerText.gameObject.SetActive(false);
                yield return new WaitForSeconds(0.5f);
                this._timerText.gameObject.SetActive(true);
            }
        }
        
        // Once this is cleared, UpdateOffTimeFormat writes the countdown into _timerText again.
        this._showingBonus = false;
    }



    /// <summary>
    /// Runs through CallAfterDelay two seconds after a successful GetBonus; listeners are notified
    /// before the next collection is allowed.
    /// </summary>
    protected void GetBonus_Complete()
    {
        if(this._onBonusCollected != null)
        {
            this._onBonusCollected.Invoke();
        }

        this._isCollectingBonus = false;
    }
}
