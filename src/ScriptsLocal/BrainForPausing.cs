/*
 * Handles the app's lifecycle: pause, resume and quit, a running session length, sampled
 * frame-rate tracking and the scheduling of local notifications before the app leaves the
 * foreground. Awake publishes the static instance and sets up DeviceNotifs. AfterLoaded then opens
 * pause handling one frame later and registers for tuning data, which builds the shuffle bags of
 * notification texts. On pause or quit, CreateLocalNotifications draws from those bags and the
 * data is saved. On resume, the time away decides whether a session is reported complete and
 * whether gifts are checked. Pause handling is skipped until both Brain reports fully loaded and
 * _loaded is set.
 */
using UnityEngine;
using System.Collections;
using System;
using Facebook.MiniJSON;
using ZENLANIX.Utility;
using Wellezo.Core.Util;

[ExecuteInEditMode]
public class BrainForPausing : MonoBehaviour
{
	#region ApplicationState

	/// <summary>
	/// UTC time of the last pause; before any pause it holds DateTime's default, so a first resume
	/// measures a very large gap.
	/// </summary>
	public DateTime _backgroundedTime;
	public DateTime _sessionStartTime;
	/// <summary>
	/// Minutes spent in the foreground, summed over segments between pauses; it is reset only after
	/// a session_complete event is sent.
	/// </summary>
	public double _sessionTime;

	const float _fpsRecordingDuration = 60.0f; //The number of seconds that the fps will record over at randomish intervals
	
	/// <summary>
	/// Frames counted while _recording is set; converted to fps and zeroed when the recording
	/// window ends.
	/// </summary>
	int _frames;
	float _fpsStopTime;
	float _fpsStartTime;
	bool _recording;
	public static bool _appIsQuitting;

	// frequent notifs
	URandom.ShuffleBagCollection<string> _playNotifs;
	/// <summary>
	/// Built by CreateNotifShuffleBags from tuning data and null until then, which makes
	/// CreateMediumNotifs a no-op.
	/// </summary>
	URandom.ShuffleBagCollection<string> _chestNotifs;
	
	/// <summary>
	/// Seconds; bonus and wheel notifications are pushed at least this far ahead.
	/// </summary>
	const int MINIMUM_DELAY_FOR_NOTIFICATION = 1800; // 30 minutes

	#endregion
	public static BrainForPausing instance = null;
	/// <summary>
	/// The first FPS sample starts 45 to 60 seconds after full load (0.75–1.0 × 60 s).
	/// </summary>
	private void Start()
	{	
		_sessionStartTime = DateTime.UtcNow;
		_sessionTime = 0.0;
		StartCoroutine(StartFpsTimer(0.75f, 1.0f));
		Application.runInBackground = false;
	}

	void Awake()
	{
		instance = this;

		DeviceNotifs.Init();
	}

	bool _loaded;
	/// <summary>
	/// Sets _loaded one frame end after AfterLoaded, so pauses arriving before data is initialised
	/// are ignored.
	/// </summary>
	IEnumerator DelayedStart()
	{
		yield return new WaitForEndOfFrame(); // pause was happening prior to data initialization
		_loaded = true;
	}

	void Update()
	{
		if (!Brain._fullyLoaded)
			return;

		// While recording, each frame is counted; once the 60-second window closes, fps is frames
		// divided by elapsed unscaled time, e.g. 3000 frames over 60 s gives 50.
		if (_recording)
		{
			_frames ++;
			
			if (Time.time >= _fpsStopTime)
			{
				float fps = _frames / (Time.unscaledTime - _fpsStartTime);

				TrackingEvent eventTmp = new TrackingEvent (TrackingEventCategory.debug) {
					sub1 = TrackingEventSub1.frame_rate,
					sub3 = UiManager.instance._state.ToString(),
					sub4 = (UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance != null && SlotMachine.instance._themeConfig != null) ? 
						SlotMachine.instance._themeConfig._id : string.Empty,
					val = fps,
					cnt = 1
				};
				TrackingEngine.UploadEvent(eventTmp, true);
				
				_recording = false;
				_frames = 0;

				// Later samples wait 60 to 120 seconds (1.0–2.0 × 60 s) before recording again.
				StartCoroutine(StartFpsTimer(1.0f, 2.0f));
			}
		}
	}

	#region ApplicationState
	event Action _backFromPauseEvent;
	/// <summary>
	/// Removing before adding keeps a given delegate registered at most once, however often this is
	/// called.
	/// </summary>
	public void AddBackFromPauseCallback(Action callback)
	{
		_backFromPauseEvent -= callback;
		_backFromPauseEvent += callback;
	}
	public void RemoveBackFromPauseCallback(Action callback)
	{
		_backFromPauseEvent -= callback;
	}

	/// <summary>
	/// Waits a random multiple of the recording duration, then opens a window that Update closes
	/// after that same duration.
	/// </summary>
	IEnumerator StartFpsTimer(float minWait, float maxWait)
	{
		while (!Brain._fullyLoaded)
			yield return 1;
		
		//Waitsome time
		yield return new WaitForSeconds(UnityEngine.Random.Range(minWait, maxWait) * _fpsRecordingDuration);
		
		_recording = true;
		_fpsStartTime = Time.unscaledTime;
		_fpsStopTime = Time.unscaledTime + _fpsRecordingDuration;
	}

	// called when application goes into the background on iOS, or when application changes focus on Windows
	// Hybrid Method.
	void OnApplicationPause(bool paused)
	{			
		// Wait to run, fix for new Android notifications screen causing the onapplicationpause commands to happen in editor.
		if(!Application.isPlaying)
			return;

		// A pause is handled only once Brain is fully loaded and DelayedStart has set _loaded.
		if (!Brain.FullyLoaded)
			return;
		
		if (!_loaded)
			return;

		FC.Debug.Log("OnApplicationPause: " + paused);

		// Cleared on both pause and resume, so server time must be fetched again after any
		// background trip.
		ServerTimeManager.instance._hasServerTime = false; // userWasBackgrounded
		
		if (paused)
		{
			// backgrounded
			if (TournamentDataManager.instance.TournamentActive(true))
				TournamentDataManager.instance.PostTournamentScore(false, false);

			// Existing notifications and the badge are cleared before fresh local notifications
			// are scheduled and the data is saved.
			DeviceNotifs.OnStartPause();
			
			// create persisted notifs
			CreateLocalNotifications();

			DataPersister.instance.SaveData(true, false);
			
			_backgroundedTime = DateTime.UtcNow;
			// Adds this foreground segment in minutes and restarts the segment at the pause time.
			_sessionTime += _backgroundedTime.Subtract(_sessionStartTime).TotalMinutes;
			_sessionStartTime = _backgroundedTime;

			if (SlotMachine.instance != null)
				SlotMachine.instance.OnPause();
				
			if (PromoManager.instance != null)
				PromoManager.instance.ClearAllPromos();	
		}
		else
		{
			// resumed
			IAPManager.instance.OnResumePause();
			DeviceNotifs.OnResumeFromPause();
			
			DateTime now = DateTime.UtcNow;
			// Time away in minutes decides two thresholds: 30 minutes ends the session and 10
			// minutes triggers a gift check.
			double minutesBackgrounded = now.Subtract(_backgroundedTime).TotalMinutes;
			// After 30 minutes away, the accumulated foreground minutes are reported as a finished
			// session and then zeroed, so the next session starts fresh.
			if (minutesBackgrounded >= 30.0)
			{
				PersistedDataChangeInfoSetAppVersion.Commit(DataPersister.instance._data); // reset appVersion for debugging logs

				TrackingEvent eventTmp = new TrackingEvent (TrackingEventCategory.session) {
					sub1 = TrackingEventSub1.session_complete,
					val = (float)_sessionTime,
					cnt = 1
				};
				TrackingEngine.UploadEvent(eventTmp, true);
				
				_sessionTime = 0.0;
				
				if (PromoManager.instance != null)
					PromoManager.RefreshPromos();
			}
			
			SocialNetworkFacebook.OnResumeFromPause();

			//check for free gifts after resume
			//if backgrounded less than 10 minutes assume the facebook share dialog was showing and don't check for gifts
			if(minutesBackgrounded >= 10.0)
			{
				if (FreeGiftManager.instance != null)
					FreeGiftManager.instance.CheckForGifts(true);
			}
			
			// The next foreground segment is measured from now.
			_sessionStartTime = now;
			
			RemoteSaves.instance.CheckConnection(null);
			// The coroutine is started by name so that StopCoroutine by name can cancel a pending
			// one; rapid resumes then leave only one queued.
			StopCoroutine("ResumeMusic");
			StartCoroutine("ResumeMusic");

			// Registered back-from-pause callbacks run before the data is saved.
			if (_backFromPauseEvent != null)  _backFromPauseEvent();
			DataPersister.instance.SaveData(true, false);
		}
	}

	/// <summary>
	/// Resumes music three frames plus one second after resuming.
	/// </summary>
	IEnumerator ResumeMusic()
	{
		yield return 1;
		yield return 1;
		yield return 1;
		yield return new WaitForSeconds(1.0f);
		MusicController.instance.ResumeMusic();
	}

	void OnApplicationQuit()
	{
		// Set before the _loaded check so it is true on every quit, even one before loading
		// finished.
		_appIsQuitting = true;

		if (!_loaded)
			return;
		
		if (TournamentDataManager.instance != null && TournamentDataManager.instance.TournamentActive(true))
			TournamentDataManager.instance.PostTournamentScore(false, false);
		
		// Repeats the pause-time work on quit: tournament score, local notifications, saves, then
		// the final session length.
		CreateLocalNotifications();

		if (SlotMachine.instance != null)
			SlotMachine.instance.SaveData();

		if (JackpotCounterManager.instance != null)
			JackpotCounterManager.instance.SaveData();

		DataPersister.instance.SaveData(true, false);
		
		DateTime now = DateTime.UtcNow;
		// Adds the last foreground segment before reporting the whole session on quit.
		_sessionTime += now.Subtract(_sessionStartTime).TotalMinutes;
		TrackingEvent eventTmp = new TrackingEvent (TrackingEventCategory.session) {
			sub1 = TrackingEventSub1.session_complete,
			val = (float)_sessionTime,
			cnt = 1
		};
		TrackingEngine.UploadEvent(eventTmp, true);

		FCDiskUtility.instanceCache.ShutdownNormallyFile_Delete();
	}

	

	#endregion
	
	#region DeviceNotifs

	/// <summary>
	/// Checks the local time that lies the given number of seconds ahead; any hour from 2 through 7
	/// counts as night.
	/// </summary>
	bool IsDaytimeHours(int seconds)
	{
		DateTime sendTime = DateTime.Now.AddSeconds(seconds);
		return !(1 < sendTime.Hour && sendTime.Hour < 8);//no notifications between 2am and 8am.
	}


	/// <summary>
	/// Schedules notifications only when tuning data is downloaded and notifications are not turned
	/// off; a missing log allows them.
	/// </summary>
	public void CreateLocalNotifications()
	{
		if (TuningDataManager.instance == null || TuningDataManager._data == null || !TuningDataManager.instance._tuningDataDownloaded)
			return;
	
		PersistedDataLog log = PersistedDataLog.GetLog();
		if (log != null && !log.notifications)
			return;

		// No Bonus instance means nothing is scheduled.
		if (Bonus.instance != null)
		{
			int secondsUntilBonus = Bonus.instance.SecondsUntilNextBonus();
			FC.Debug.Log("seconds until bonus (absolute): " + secondsUntilBonus);
			
			// safeguard against too-soon notifications, which override the bonus wheel served notif
			secondsUntilBonus = Mathf.Max(MINIMUM_DELAY_FOR_NOTIFICATION, secondsUntilBonus);
			FC.Debug.Log("seconds until bonus (applying minimum delay): " + secondsUntilBonus);
			
			// E.g. a bonus due in 600 seconds is scheduled at 1800 seconds instead.
			CreateMediumNotifs(secondsUntilBonus);
		}
	}
	
	/// <summary>
	/// Schedules two chest notifications around the next bonus and five play notifications on the
	/// following days, at noon or 6pm by local time.
	/// </summary>
	void CreateMediumNotifs(int secondsUntilBonus)
	{
		FC.Debug.Log("Creating medium notifs!");
		
		// today, we create notifications for the next bonus, and then each day evenly split throughout the day
		
		TimeSpan toMidnight = DateTime.Now.Date.AddDays(1).Subtract(DateTime.Now); 
		// Seconds until local midnight; adding 8 or 15 hours gives 8am or 3pm tomorrow.
		int secondsToMidnight = (int)toMidnight.TotalSeconds;
		
		if(_chestNotifs == null || _playNotifs == null)
			return; // shuffle bags are built by the tuning data callback

		// With the bonus in daytime, one chest notification fires at the bonus and one four hours
		// later, or at 8am tomorrow if that would be night. Otherwise both go to 8am and 3pm
		// tomorrow.
		if(IsDaytimeHours(secondsUntilBonus))
		{
			if(_chestNotifs == null || _chestNotifs.Size == 0)
				FC.Debug.Log("BrainForPausing.CreateMediumNotifs: _chestNotifs is null or empty!");
			ScheduleLocalNotification(_chestNotifs.Next(), secondsUntilBonus, null, false);
			
			if(IsDaytimeHours(secondsUntilBonus + (60 * 60 * 4)))
		    	ScheduleLocalNotification( _chestNotifs.Next(), secondsUntilBonus + (60 * 60 * 4), null, false);
			else
				ScheduleLocalNotification(_chestNotifs.Next(), secondsToMidnight + (60 * 60 * 8), null, false);
		}
		else
		{
			ScheduleLocalNotification( _chestNotifs.Next(), secondsToMidnight + (60 * 60 * 8), null, false);
			ScheduleLocalNotification( _chestNotifs.Next(), secondsToMidnight + (60 * 60 * 15), null, false);
		}

		bool showMorning = false;
		int today12Pm = (int)toMidnight.TotalSeconds;
		
		if(showMorning)
			today12Pm += 24 * 60 * 60;
		
		// Offsets count from tonight's midnight: i=0 gives tomorrow at 12:00, i=1 the next day at
		// 18:00, i=2 the day after at 12:00, and so on for five days.
		for(int i = 0; i < 5; ++i)
		{
			int hour = i % 2 == 0? 12 : 18;
			int toToday12pm = today12Pm + (i * 60 * 60 * 24) + (hour * 60 * 60);
			
			if(_playNotifs == null || _playNotifs.Size == 0)
				FC.Debug.Log("BrainForPausing.CreateMediumNotifs: _playNotifs is null or empty!");
			ScheduleLocalNotification(_playNotifs.Next(), toToday12pm, null, false);
		}
	}
	
	/// <summary>
	/// Builds one shuffle bag per tuning text array, each sized to its array and drawing on Brain's
	/// shared random source.
	/// </summary>
	void CreateNotifShuffleBags(TuningData data)
	{
		_chestNotifs = new URandom.ShuffleBagCollection<string>(data.localBonusChestNotifs.Length, Brain.instance._rnd._rand);

		for(int i = 0; i < data.localBonusChestNotifs.Length; ++i)
		{
			_chestNotifs.Add(data.localBonusChestNotifs[i]);
		}

		_playNotifs = new URandom.ShuffleBagCollection<string>(data.localNotifs.Length, Brain.instance._rnd._rand);
		
		for(int i = 0; i < data.localNotifs.Length; ++i)
		{
			_playNotifs.Add(data.localNotifs[i]);
		}
	}
	
	/// <summary>
	/// With a stored first name N, "Spin now" becomes "N, spin now"; without one the message is
	/// unchanged.
	/// </summary>
	string AddFirstNameToMsg(string msg)
	{
		if (!string.IsNullOrEmpty(DataPersister.instance._FirstName))
		{
			// lowercase first letter
			msg = string.Format ("{0}, {1}{2}", DataPersister.instance._FirstName, msg.Substring(0,1).ToLower(), msg.Substring(1));
		}

		return msg;
	}

	/// <summary>
	/// Schedules a notification for the given hour today; if that hour is past or under 30 minutes
	/// away, e.g. hour 6 at 10:00, it fires after 1800 seconds instead.
	/// </summary>
	void ScheduleBonusWheelNotifForTime(int hour, string notif)
	{
		DateTime today6am = DateTime.Now.Date.AddHours(hour);
		TimeSpan toToday6am = today6am.Subtract(DateTime.Now); 
		int secondsToToday6am = (int)toToday6am.TotalSeconds;
		
		// this prevents a missed notification when waking up at 6am in timezone ahead of server-time
		// still valid when using server-time due to TimeSpan.TotalSeconds floating point error
		secondsToToday6am = Mathf.Max(MINIMUM_DELAY_FOR_NOTIFICATION, secondsToToday6am);
		
		ScheduleLocalNotification(notif, secondsToToday6am, null, false);
	}
	
	/// <summary>
	/// Formats a delay as days:hours:minutes:seconds, leaving out zero days and hours, followed by
	/// the local send date and time; e.g. 3725 seconds gives "1:2:5".
	/// </summary>
	string NotifTimeString(int secondsUntilNotif)
	{
		DateTime sendTime = DateTime.Now.AddSeconds(secondsUntilNotif);
		TimeSpan timeUntil = sendTime.Subtract(DateTime.Now);
		
		int days = timeUntil.Days;
		int hours = timeUntil.Hours;
		int minutes = timeUntil.Minutes;
		int seconds = timeUntil.Seconds;
		
		string sb = string.Empty;
		
		if (days >= 1)
		{
			hours = timeUntil.Hours;
			sb = sb + days.ToString() + ":";
		}
		if (hours >= 1)
		{
			sb = sb + hours.ToString() + ":";
		}
		sb = sb + minutes.ToString() + ":";
		sb = sb + seconds.ToString();
		string notifText = sb;
		

		DateTime nowPlusSeconds = DateTime.Now.AddSeconds(secondsUntilNotif);
		notifText += string.Format("     {0} {1}", nowPlusSeconds.ToShortDateString(), nowPlusSeconds.ToShortTimeString());

		return notifText;
	}
	
	/// <summary>
	/// Adds the first name, then hands the message to DeviceNotifs. A night-time send is dropped
	/// only when throwAwayIfNight is true.
	/// </summary>
	void ScheduleLocalNotification(string msg, int secondsUntilNotif, string extraData = null, bool throwAwayIfNight = false)
	{
		FC.Debug.LogFormat("ScheduleLocalNotification: secs({0}): {1}", secondsUntilNotif, msg);
		
		msg = AddFirstNameToMsg(msg);
		
		// disable notification during the hours of 2am and 7am.
		if(IsDaytimeHours(secondsUntilNotif))
		{
		}
		else if(throwAwayIfNight)
		{
			return;
		}

		DeviceNotifs.ScheduleLocalNotification(msg, secondsUntilNotif);
	}
	#endregion

	#region BrainInitialization
	/// <summary>
	/// Opens pause handling via DelayedStart and registers GotTuningData so the notification bags
	/// are built when tuning data arrives.
	/// </summary>
	internal void AfterLoaded()
	{
		StartCoroutine(DelayedStart());

		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
	}

	/// <summary>
	/// Bags are rebuilt on each callback, but only once the download flag is set.
	/// </summary>
	private void GotTuningData(TuningData tuningData)
	{
		if(TuningDataManager.instance._tuningDataDownloaded)
			CreateNotifShuffleBags(tuningData);
	}
	#endregion


}
