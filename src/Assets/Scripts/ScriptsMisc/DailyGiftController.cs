/*
 * Tracks when the once-a-day gift can next be collected, drives the lobby's collect and off
 * buttons and countdown text, and pays the gift out. Start seeds the next collection time from
 * saved data once that data loads. BUpdate, called from elsewhere, refreshes the buttons about
 * once a second. GetGift works out the amount, updates the saved streak and play date, and credits
 * the coins with a spew or a counter effect. When the effect ends it raises OnGiftCollected and
 * clears the collecting flag that blocks a second payout.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class DailyGiftController : MonoBehaviour
{
	/// <summary>
	/// Raised from GetBonus_Complete once the payout effect has finished, just before the
	/// collecting flag is cleared.
	/// </summary>
	public event Action OnGiftCollected;

	// Each day from midnight they may get this free gift
	public Button _displayButton;
	public TextMeshProUGUI _displayText;
	public GameObject _displayDecoration;

	public Button _offButton;
	public GameObject _coinSource;

	public bool _CollectingGift
	{
		get{
			return _isCollectingGift;
		}
	}

	public DateTime _NextCollectionTime
	{
		get
		{
			return _nextCollectionTime.ToUniversalTime ();
		}
	}		
 
	/// <summary>
	/// True only when tuning data and server time are both available and persisted data exists. On
	/// the first session a last slot machine must also be logged. When all of these hold, it
	/// compares the current server time with the next collection time.
	/// </summary>
	public bool _IsGiftReady
	{
		get { 
			if (!TuningDataManager.instance._tuningDataDownloaded || !ServerTimeManager.instance._hasServerTime) {
				return false;
			}
			
			PersistedData localData = DataPersister.instance._data;
			
			// data not loaded yet, or bad data
			if (localData == null)
			{
				return false;
			}
			
			if(!_checkedDailyBonus)
			{
				_checkedDailyBonus = true;
			}
			
			// On a player's first session the gift stays locked until some slot machine has been
			// played and logged.
			if(localData.numSessions == 1)
			{
		 		string gameName = DataPersister.instance._log.lastSlotMachine;
					
				if( string.IsNullOrEmpty(gameName) )
				{
					return false;
				}
			}
			
			return ServerTimeManager.instance.GetServerTimeLocal(false) >= _NextCollectionTime;
		} 
	}

	public bool _checkedDailyBonus = false;
	
	/// <summary>
	/// Holds MinValue until the data-loaded callback in Start sets it, and is moved forward by
	/// GetGift after each collection.
	/// </summary>
	public DateTime _nextCollectionTime = DateTime.MinValue;

	public string _displayTextValue = "COLLECT!";

	protected bool _isCollectingGift = false;
	/// <summary>
	/// Whole-second timestamp of the last BUpdate refresh, used to throttle it.
	/// </summary>
	protected float _prevUpdateSec = 0.0f;

	public static DailyGiftController instance = null;

	// Use this for initialization
	void Start ()
	{
		if (_displayButton == null) {
			FC.Debug.LogError("[DailyGiftController] Must have a display button reference");
		}

		if (_offButton == null) {
			FC.Debug.LogError("[DailyGiftController] Must have an off button reference");
		}

		instance = this;

		DataPersister.instance.AddOnDataLoadedCallback( (PersistedData pd) => {
			
			// The gift opens one day after the saved last play date, so a save at midnight of day
			// N unlocks at midnight of day N+1.
			_nextCollectionTime = pd.lastDayPlayed.AddDays(1.0d).ToUniversalTime();
			
		});

		TuningDataManager.instance.AddOnGotTuningDataCallback( (TuningData td) => {
				
			_displayText.text = _displayTextValue;	
			
			PromoManager.instance.TryShowingLobbyPopUps(false);
		});
	}
	
	public void BUpdate()
	{
		// The truncation to whole seconds limits refreshes to one per second. For example, at 12.7
		// s the stored value is 12, and a call at 12.9 s returns early because 12 >= 12. A call at
		// 13.0 s runs, because 12 >= 13 is false.
		if( _prevUpdateSec >= (uint)Time.unscaledTime ||
			!TuningDataManager.instance._tuningDataDownloaded )
		{
			return;
		}
		
		_prevUpdateSec = (uint)Time.unscaledTime;
		
		// While collecting, the collect button stays up even though _IsGiftReady has already
		// turned false once GetGift moved the next collection time.
		if( _IsGiftReady || _isCollectingGift )
		{
			_displayButton.gameObject.SetActive(true);
			_displayButton.interactable = true;
			
			if(_displayDecoration != null)
				_displayDecoration.SetActive(true);

			_offButton.targetGraphic.enabled = false;
			_offButton.gameObject.SetActive(false);
			
			_displayText.text = _displayTextValue;
		}
		else
		{
			_displayButton.interactable = false;
			
			if(_displayDecoration != null)
				_displayDecoration.SetActive(false);

			_offButton.gameObject.SetActive(true);
			_offButton.targetGraphic.enabled = true;
			
			TimeSpan timeToGift = TimeToNextGift();
			
			// A wait of 1 day 2 h 3 min 4 s shows "01:02:03:04". Under a day, only hours, minutes
			// and seconds are shown, e.g. "05:00:09".
			if(timeToGift.Days > 0)
			{
				_displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", 
					timeToGift.Days, timeToGift.Hours, timeToGift.Minutes, timeToGift.Seconds);
			}
			else
			{
				_displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 
					timeToGift.Hours, timeToGift.Minutes, timeToGift.Seconds);
			}
		}
	}
	
	public void ButtonClicked_On()
	{
		GetGift();
	}
	
	public void ButtonClicked_Off()
	{
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		UiManager.instance.ShowIAPScreen(transform, false, false);
        IAPScreen._refer = "collect_daily_bonus";
    }
	
	public TimeSpan TimeToNextGift()
	{
		// Becomes negative once the collection time has passed.
		return _NextCollectionTime - ServerTimeManager.instance.GetServerTimeLocal(false);
	}
	
	public bool GetGift()
	{
		// The default overload spews coins from _coinSource with no finish callback.
		return GetGift(_coinSource.transform, CoinSpewType.NormalReversed);
	}
	
	public bool GetGift(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
	{
		// Together these guards stop a second payout while the first one's effect is still
		// running.
		if ( _IsGiftReady && !_isCollectingGift )
		{
			if( !TuningDataManager.instance._tuningDataDownloaded )
			{
                FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
				return false;
			}

            FC.Debug.Log("GetGift - opening chest!");

            // Set before any payout work, so repeat calls return false until GetBonus_Complete
            // clears it.
            _isCollectingGift = true;
			
			PersistedData localData = DataPersister.instance._data;
			
			// Calculate new date. Use ToUniversalTime() if you need global uniform date.
			DateTime serverDateTimeNow = ServerTimeManager.instance.GetServerTimeLocal(false);
			// Only the date part is kept, so the saved play day and the next collection time both
			// fall at midnight of the server's local day.
			DateTime now = serverDateTimeNow.Date;
			
			float baseBonus = 0f;
			float baseAmt = (float) TuningDataManager._data.dailyBase;
			float returningBonus = 0f;
			
			DateTime lastLoginNoTime = localData.lastDayPlayed.Date;
			DateTime yesterday = now.AddDays(-1.0d);
			// The return bonus applies only when the last play was exactly yesterday. With
			// dailyBase 1000 and a returning multiplier of 2, returningBonus is 1000 * (2 - 1) =
			// 1000. Any other gap resets the streak to 0.
			if ( lastLoginNoTime == yesterday.Date )
			{
				returningBonus = baseAmt * ((float) TuningDataManager._data.dailyReturningMultiplier - 1f);
                localData.daysPlayedInARow += 1;
            }
            else { 
                localData.daysPlayedInARow = 0;
            }
			
			float vipBonus = 0f;
			// The VIP bonus is the extra that makes the total (base + return) * vipMultiplier. For
			// example, base 1000, return 1000 and multiplier 1.5 give a vipBonus of 3000 - 2000 =
			// 1000, so the total is 3000.
			if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0) {
				float vipMultiplier = Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier ();
				vipBonus = (baseAmt+returningBonus) * vipMultiplier;
				vipBonus -= baseAmt;
				vipBonus -= returningBonus;
			}
			
			baseBonus = baseAmt + vipBonus + returningBonus;
			
			// save new collection time
			localData.lastDayPlayed = now;
			// The next gift unlocks at the following midnight, which makes _IsGiftReady false from
			// here on.
			_nextCollectionTime = now.AddDays(1.0d);

            // The cast to ulong drops any fractional part of the coin amount.
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus)
            {
                coin_source = (ulong)baseBonus,
                val = localData.daysPlayedInARow
            }, true);

            // Classic mode without lights credits through the balance's own counter and calls back
            // at once. Every other mode adds the credits quietly, runs a 2-second coin spew toward
            // the balance, and calls back after the same 2 seconds.
            if (GameSettings.instance._isClassic && !GameSettings.instance._isLights)
			{
				Brain.instance._credits.AddCredits(baseBonus, true, CreditBalanceModel.Giver.Normal, baseBonus / 10f);
				
                SpewManager.instance.LoopCoinAudio(
                    CreditBalance.AnimationTimeForWinAmountSpew(baseBonus, baseBonus / 10f, string.Empty));

				// Combining a null onSpewFinish with GetBonus_Complete yields just
				// GetBonus_Complete, so the optional callback may be left out.
				HelperMethods.CallAfterDelay((Action)GetBonus_Complete + onSpewFinish, 0f);
			}
			else
			{
                Brain.instance._credits.AddCredits(baseBonus, false, CreditBalanceModel.Giver.Normal, 0d);

                SpewManager.instance.SpewCoinsLoop(2.0f, _effectSpawnLoc, Vector3.zero,	//direction
                    CreditBalance.instanceTotalCredits, default(Vector3), baseBonus, true);
					
				HelperMethods.CallAfterDelay((Action)GetBonus_Complete + onSpewFinish, 2.0f);
			}
			
			// Saves only after the streak and play date are updated, so the persisted state
			// matches the payout.
			DataPersister.instance.SaveData(true, false);

			return true;
		}
		
		return false;
	}
	
	protected void GetBonus_Complete()
	{
		if(OnGiftCollected != null)
		{
			OnGiftCollected();
		}
		
		_isCollectingGift = false;
	}
}
