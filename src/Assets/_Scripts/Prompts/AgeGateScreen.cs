/*
 * Shows a scrollable list of ages and lets the player through only at 18 or above, recording that
 * the gate was seen. Start builds one text per age from a template, and OnScroll, which runs after
 * each scroll or step button, maps the content's vertical position to an age and highlights it. An
 * under-age pick shows a retry screen. After the one allowed retry, a second under-age pick stores
 * a lock time four hours ahead in DataPersister, and Start shows the timer screen instead while
 * that time is still in the future.
 */
using UnityEngine;

public class AgeGateScreen : FullScreenWindow {
	public static AgeGateScreen instance;
	
	public GameObject _ageBase;
	public tk2dTextMesh _ageText;
	public float _ageSpacing;

	public tk2dUIScrollableArea _scrollArea;
	public Transform _content;

	public float _lockSpotOffset;

	public GameObject _retryScreen;
	public tk2dTextMesh _verifyAgeText;
	public tk2dTextMesh _retryText;
	public tk2dTextMesh _timerText;
	public CountdownTimer _countdownTimer;
	public GameObject _retryButton;

	/// <summary>
	/// Ages run from MIN_AGE up to but not including MAX_AGE, which gives 84 entries from 17 to
	/// 100, with 17 labelled as a lower bound.
	/// </summary>
	const int MIN_AGE = 17;
	private const int VALID_GAME_AGE = 18;
	const int MAX_AGE = 101;

	private tk2dTextMesh[] _texts;
	/// <summary>
	/// Highlight colour, taken from the template text before the template is hidden; every other
	/// entry is drawn grey.
	/// </summary>
	private Color _blueColor;
	
	private int _currentAge;

	/// <summary>
	/// Only one retry is allowed per screen instance, and this flag decides when the lock time is
	/// written.
	/// </summary>
	private bool _alreadyRetried;
	
	public override void Awake() {
		instance = this;
		
		_blueColor = _ageText.color;
		
		base.Awake();
	}

	// Use this for initialization
	public override void Start () {
		// Slot j holds age MIN_AGE + j, and OnScroll relies on this to index the highlighted
		// entry.
		_texts = new tk2dTextMesh[MAX_AGE - MIN_AGE];
		int j = 0;
		
		_currentAge = MIN_AGE;
		
		for(int i = MIN_AGE; i < MAX_AGE; i++) {
			tk2dTextMesh txt = Instantiate(_ageText) as tk2dTextMesh;
			txt.gameObject.SetActive(true);
			txt.transform.parent = _ageBase.transform;
			txt.transform.localPosition = Vector3.zero;
            // Each entry sits one spacing below the previous one, so moving the content up by one
            // spacing brings the next age into place.
            txt.transform.Translate(0, -_ageSpacing * (i-MIN_AGE), 0);
            if (i == MIN_AGE) {
                txt.text = MIN_AGE + " and below";
            } else {
                txt.text = i.ToString();
            }
            txt.Commit();
			txt.name = i.ToString();
			_texts[j] = txt;
			j++;
		}
		
		_scrollArea.ContentLength = 86 * _ageSpacing;
		
		// Hides the template so only the clones stay visible.
		_ageText.gameObject.SetActive(false);
		
		OnScroll();

		base.Start();
		DoneLoading();

		// MinValue means no lock is stored, and an expired lock is cleared so the list can be used
		// again.
		if (DataPersister.instance._log.canSelectAgeAgainTime != System.DateTime.MinValue) {
			if (DataPersister.instance._log.canSelectAgeAgainTime.ToLocalTime() > System.DateTime.Now) {
				ShowRetryScreenWithTimer();
			} else {
				DataPersister.instance._log.canSelectAgeAgainTime = System.DateTime.MinValue;
			}
		}
	}
	
	private void OnScroll() {
		// Adding half a spacing before truncating rounds to the nearest entry: with spacing 40 and
		// y 50, (50 + 20) / 40 = 1.75 becomes 1, which is age 18.
		int index = (int)((_content.localPosition.y + (_ageSpacing / 2)) / _ageSpacing);
		
		int age =  index + MIN_AGE;

		// Positions past either end leave the previous age and highlight unchanged.
		if (age >= MIN_AGE && age < MAX_AGE)
		{
			_currentAge = age;
			
			for(int i = 0; i < _texts.Length; i++) {
				_texts[i].color = new Color(0.55f, 0.55f, 0.55f, 1);
			}
			
			_texts[index].color = _blueColor;
		}
	}

	private void AgeSelected()
	{
		if (_currentAge >= VALID_GAME_AGE)
		{
			Hide();
			DataPersister.instance._log.seenAgeGateScreen = true;
		}
		else
		{
			_retryScreen.gameObject.SetActive(true);
			// The first under-age pick only shows the retry screen; the lock is written only after
			// Retry has been used and no lock exists yet.
			if (_alreadyRetried && DataPersister.instance._log.canSelectAgeAgainTime == System.DateTime.MinValue)
			{
				// Stored in UTC; Start converts it to local time before comparing.
				DataPersister.instance._log.canSelectAgeAgainTime = System.DateTime.UtcNow.AddHours(4);
				ShowRetryScreenWithTimer();
			}
		}
	}

	private void ShowRetryScreenWithTimer() {
		_retryScreen.gameObject.SetActive(true);
		_verifyAgeText.gameObject.SetActive(false);
		_retryText.gameObject.SetActive(true);
		_timerText.gameObject.SetActive(true);
		_retryButton.gameObject.SetActive(false);
	}

	private void Retry() {
		if (!_alreadyRetried) {
			_alreadyRetried = true;
			_retryScreen.gameObject.SetActive(false);
		}
	}

	private void Later() {
		Application.Quit();
	}

	private void UpButtonPressed() {
		if(_currentAge > (MIN_AGE)) { 
			// Snaps to the nearest entry first, then moves one spacing toward the lower age, so a
			// half-scrolled list lands on a whole entry.
			float endVal = (int)((_content.localPosition.y + (_ageSpacing / 2)) / _ageSpacing);
			endVal *= _ageSpacing;
			endVal -= (int)_ageSpacing;
			_content.localPosition = new Vector3( _content.localPosition.x , endVal, _content.localPosition.z);
			OnScroll();
		} 
	}
	
	private void DownButtonPressed() {
		// Stops at age 100, the last entry.
		if(_currentAge < MAX_AGE - 1) { 
			float endVal = (int)((_content.localPosition.y + (_ageSpacing / 2)) / _ageSpacing);
			endVal *= _ageSpacing;
			endVal += _ageSpacing;
			_content.localPosition = new Vector3( _content.localPosition.x , endVal, _content.localPosition.z);
			OnScroll();
		}
	}
}
