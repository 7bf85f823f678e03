/*
 * Scene singleton that shows the player's experience level and progress. It keeps a view copy of
 * the level and amounts that can lag behind ExpManagerModel, so the bar and text can animate apart
 * from the real values. Awake creates the model and gives it to Brain. Start registers
 * LoadTuningData, which in turn registers RestoreFromDataPersister, so saved data is applied only
 * after tuning arrives. ResetBar copies model into view only once _readyForReset is set; before
 * that it records _needsReset, which IncrementLevel later completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExpManager : MonoBehaviour {
	public enum ExpTextMode : int {
		Points,
		Percent,
	}
	/// <summary>
	/// Points shows "current/next"; Percent shows a floored percentage, or MAX LEVEL at the cap.
	/// </summary>
	public ExpTextMode _expTextMode;
	public const float BAR_ANIM_TIME = 2f;
	public const float BAR_ANIM_WAIT_TIME = 0.5f;
	private FlowControl _starSpewFlowControl = new FlowControl();
	public ExpManagerModel _model;
	public bool _uploadedLog;

	public static ExpManager instance;
	private double __expAmountView;
	public double _expAmountView
	{
		set
		{
			__expAmountView = value;
		}
		get
		{
			return __expAmountView; 
		}
	}
	public int _expLevelView;
	public double _nextExpAmountView;
	public double _levelUpPercent {
		get {
			// A ratio rather than a percent, e.g. 250 / 1000 gives 0.25; a zero threshold yields
			// infinity or NaN in double division.
			return _model._expAmount / _model._nextExpAmount;
		}
	}
	public ProgressBarControlBase _progressBar;
	public Transform _starRootT;
	public Transform _starSpewOrigin;
	public ParticleSystem _starFX;
	public Transform _star;
	public tk2dSprite _starSprite;
	public Transform _starT;
	public AnimationCurve _starRotateCurve;
	public AnimationCurve _starScaleCurve;
	
	bool _readyForReset = false;
	bool _needsReset = false;
	bool _levelingUp = false;
	
	public TextBoxProxy _levelText;
	public TextBoxProxy _levelStarText;
	public TextBoxProxy _expText;
	public GameObject _expBar;
	public GameObject _expBarBg;

	protected float _textFitWidth;
	protected Vector3 _textStartSize;

	void Awake()
	{
		instance = this;
		_model = new ExpManagerModel(this);
		// Brain receives the same model instance, so both see identical experience state.
		Brain.instance._xp = _model;
		_uploadedLog = false;
		
		if (_expText != null)
		{
			_textStartSize = _expText.transform.localScale;
		}
		
		if (Brain._widescreen)
		{
			_textFitWidth = 5.74f;
		}
		else
		{
			_textFitWidth = 6.5f;
		}
	}

	void Start()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
		SetupBar();
	}

	public void SetupBar()
	{	
		// At Start _readyForReset is still false, so this only sets _needsReset until saved data
		// has been restored.
		ResetBar(true);
	}

	private void RestoreFromDataPersister(PersistedData data)
	{
		_model.RestoreFromDataPersister(data);
		// Restoring saved data makes the bar ready, so the following reset actually copies model
		// values into the view.
		_readyForReset = true;
		_levelingUp = false;
		ResetBar(true);
	}

	private void LoadTuningData(TuningData tuning)
	{
		_model.LoadTuningData(tuning);
		// Removing before adding keeps repeated tuning deliveries from registering the restore
		// callback more than once.
		DataPersister.instance.RemoveOnDataLoadedCallback(RestoreFromDataPersister);
		DataPersister.instance.AddOnDataLoadedCallback(RestoreFromDataPersister);
	}

	public void AddExperienceToView(double toAdd)
	{		
		// Changes only the view value; the model is untouched until ResetBar copies it back,
		// undoing this offset.
		_expAmountView += toAdd;	
		UpdateExpText();
		_progressBar.SetValue((float)_expAmountView, false);		
	}

	public void AddFakeExperienceWithSpewingStars(double xp, Transform starSpewArea = null, float starAmount = .5f, bool fromBonusXpMessage = true, double xpMod = 1.0f, bool noCurve = false, float minUp = 70f, float maxUp = 250f, bool freeSpin = false, float zOffsetStart = 0.0f, float zOffsetEnd = 0.0f, Action onLastHitCB = null)
	{
		// The star spewing lives in the UI manager rather than the XP manager, to remove a hard dependency between xp manager and ui manager.
		// So we need to call back to the UI manager so it can assume this responsibility.
		UiManager.instance._pendingExpManagerStars = StarFlyingAdvance;

		// Enabled here, it holds back flow-control commands until StarFlyingAdvance releases it.
		_starSpewFlowControl._enabled = true;
		Transform starHitTransform = _starRootT;
		if (starSpewArea == null)
		{
			// Origin fallback is _starSpewOrigin, then the lobby top bar's options button; this
			// branch always passes false for fromBonusXpMessage.
			Transform starSpewingTransform = _starSpewOrigin;
			if (starSpewingTransform == null)
			{
				starSpewingTransform = LobbyTopBar.instance._optionsButton;
			}
			// StarsHitDone + onLastHitCB combines the delegates, and a null onLastHitCB leaves
			// just StarsHitDone.
			SpewManager.instance.SpewFakeStars(
				starAmount,
				starSpewingTransform,
				starHitTransform,
				StarsHitStarted,
				StarsHitDone + onLastHitCB,
				_starSpewFlowControl,
				false,
				xp,
				noCurve, minUp, maxUp, freeSpin, zOffsetStart, zOffsetEnd);
		}
		else
		{
			SpewManager.instance.SpewFakeStars(
				starAmount,
				starSpewArea,
				starHitTransform,
				StarsHitStarted,
				StarsHitDone + onLastHitCB,
				_starSpewFlowControl,
				fromBonusXpMessage,
				xp,
				noCurve, minUp, maxUp, freeSpin, zOffsetStart, zOffsetEnd);
		}

		// The star particles play half a second after the call, regardless of how far the stars
		// have flown.
		StartCoroutine(BarAnimTimer());
	}

	public void OnReParent()
	{
		if(_progressBar != null)
		{
			_progressBar.OnReParent();
		}
	}
	
	IEnumerator BarAnimTimer()
	{
		yield return new WaitForSeconds(BAR_ANIM_WAIT_TIME);
		
		if (_starFX != null)
		{
			_starFX.Play();
		}
	}

	public bool IsLevelingUp()
	{
		return _levelingUp;
	}
	
	// used to potentially delay the bar reset when we already know it needs to level up
	public bool WillLevelUp()
	{
		// True only when not already levelling, the model amount has reached the threshold, and a
		// next level exists, e.g. level 4 with five entries gives 5 > 5, false.
		return ((!_levelingUp) 
			&& (_model._expAmount >= _model._nextExpAmount) 
			&& (_model._expLevels.Count > _model._expLevel + 1));
	}

	
	void StarFlyingAdvance()
	{
		// Take the thumb off the scale when the stars are flying.
		// This will allow flow control commands to execute (ie- XP).
		_starSpewFlowControl._enabled = false;
	}
	
	void StarsHitStarted()
	{		
	}
	
	void StarsHitDone()
	{
		// The ui manager takes the responsibility back after this call.
		UiManager.instance._pendingExpManagerStars = null;
	}
	
	public void ActivateJackpot()
	{
		_levelingUp = true;
		_readyForReset = false;
		// Clearing _readyForReset makes ResetBar calls during the jackpot defer via _needsReset
		// until IncrementLevel sets it again.
		SpewManager.instance.ActivateJackpotMode(_model.IncrementLevel, JackpotStarted, CongratsScreenShown);
	}

	void JackpotStarted()
	{
	}

	void CongratsScreenShown()
	{
	}	
	
	public void ResetBar(bool immediately)
	{
		if(_progressBar == null)
		{
			// if we have no barControl, skip this step.
			return;
		}

		if (!_readyForReset)
		{			
			_needsReset = true;
			return;
		}
		else
		{		
			_needsReset = false;
			
			_levelingUp = false;

			_expLevelView = _model._expLevel;
			_expAmountView = _model._expAmount;
			_nextExpAmountView = _model._nextExpAmount;

			if(_levelText != null)
			{
				_levelText.text = "Level " + _expLevelView.ToString();
			}
			if(_levelStarText != null)
			{
				_levelStarText.text = _expLevelView.ToString();
			}
			UpdateExpText();
			// The bar spans zero to the next threshold, so it shows progress within the current
			// level only.
			_progressBar.SetValueRange(0f, (float)_nextExpAmountView);
			_progressBar.SetValue((float)_expAmountView, immediately);
		}
	}

	public void UpdateExpText()
	{
		double value = _expAmountView;
		// Clamped so the text never reads past the threshold, e.g. 1,200 of 1,000 is shown as
		// 1,000/1,000.
		if (value > _nextExpAmountView)
			value = _nextExpAmountView;

		if(_expText == null)
		{
			return;
		}
		
		string textValue = "0%";
		if (_expTextMode == ExpTextMode.Points)
		{
			textValue = string.Format("{0:N0}/{1:N0}", value, _nextExpAmountView);
		}
		else if (_expTextMode == ExpTextMode.Percent)
		{
			if (_nextExpAmountView != 0)
			{
				// Example: 250 of 1000 becomes 0.25 × 100, floored to 25%; a zero threshold leaves
				// "0%".
				textValue = string.Format("{0:N0}%", Mathf.FloorToInt((float)(value / _nextExpAmountView) * 100f));
			}
			// In Percent mode the max-level label replaces any percentage.
			if(_model.AtMaxLevel(true))
			{
				textValue = "MAX LEVEL";
			}
		}
		
		_expText.text = textValue;
	}
	internal void IncrementLevel()
	{
		// The event records the model's level at the time of this call.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
		{
			sub2 = TrackingEventSub2.level_up,
			sub3 = UiManager.instance.GetCurrentGameStateTheme(),
			sub5 = UiManager.instance.GetCurrentGameState().ToString(),
			sub6 = _model._expLevel.ToString(),
			cnt = 1
		}, true);

		_readyForReset = true;
		if (_needsReset)
		{
			ResetBar(false);
		}
	}
}
