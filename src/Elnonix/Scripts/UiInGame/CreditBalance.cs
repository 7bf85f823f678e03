/*
 * Shows one credit amount and animates the number on screen toward the real value. AddCredits and
 * CountDown change _actualCredits. They then either redraw at once or start ApplyPendingCredits,
 * which moves _displayedCredits toward the target each frame, or in bet-sized steps in classic
 * mode, until nothing is pending. The total-credits view links itself to Brain and loads its start
 * value once DataPersister has loaded data. FixRounding snaps that view to the stored coin count
 * when the two are close. Static helpers turn a win's size relative to the last bet into an
 * animation length.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class CreditBalance : MonoBehaviour {
	private const float _coinMeterUpdateRate = 0.17f;

	public CreditBalanceType _type;
	public TextBoxProxy _textBox;
	public Transform _coinTarget;
	/// <summary>
	/// Text put before the number, replaced on each AddCredits call.
	/// </summary>
	private string _preText = string.Empty;
	public float _uiUpdateTime;

	[HideInInspector]
	public double _displayedCredits;
	
	[HideInInspector]
	public ObscuredDouble _actualCredits;
	[HideInInspector]
	public double _pendingCredits;
	[HideInInspector]
	public bool _uiIsUpdating;
	[HideInInspector]
	public bool _uiUpdateForceStop;
	[HideInInspector]
	public double _animStartCredits;

	public float _fitInWidth;
	public Vector3 _maxSize;

	public static CreditBalance instanceTotalCredits;
	public static CreditBalance instanceLastWin;
	public static CreditBalance instanceBetAmount;
	public static CreditBalance instanceFreeSpin;


	
	public enum CreditBalanceType{
		TotalCredits,
		LastWin,
		BetAmount,
		Other,
		FreeSpin
	}
	
	/// <summary>
	/// Registers this view in the static slot for its type; Other gets no slot. The total-credits
	/// view also becomes the view of Brain's credit model, so Brain.instance must exist by now.
	/// </summary>
	void Awake () {
		switch(_type){
		case CreditBalanceType.LastWin:
			instanceLastWin = this;
			break;
		case CreditBalanceType.TotalCredits:
			instanceTotalCredits = this;
			Brain.instance._credits._view = this;
			break;
		case CreditBalanceType.BetAmount:
			instanceBetAmount = this;
			break;
		case CreditBalanceType.FreeSpin:
			instanceFreeSpin = this;
			break;
		}
	}
	
	/// <summary>
	/// Disabling stops coroutines, so the state is settled here. A _uiIsUpdating flag left true
	/// would block every later animation from starting.
	/// </summary>
	void OnDisable () {
		_displayedCredits = _actualCredits;
		_pendingCredits = 0;
		_uiIsUpdating = false;
		_uiUpdateForceStop = false;
		
		if(this.FixRounding()){
			this.UpdateUiText();
		}
	}

	void Start(){
		if(_uiUpdateTime == 0){
			_uiUpdateTime = 1.0f;
		}
		
		if (_type == CreditBalanceType.TotalCredits) {
			if (DataPersister.instance == null) {
				// DataPersister may not exist yet, so this polls once per frame until it does and
				// only then registers the load callback.
				StartCoroutine (WaitForDataPersisterCor ());
			} else {
				DataPersister.instance.AddOnDataLoadedCallback (LoadFromSavedData);
			}
		} else {
			Reset ();
		}
	}

	IEnumerator WaitForDataPersisterCor(){
		while (DataPersister.instance == null) {
			yield return 1;
		}
		DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
	}
	
	/// <summary>
	/// Clears the state and then adds the saved coin count with no animation; only the
	/// total-credits view uses the saved value.
	/// </summary>
	void LoadFromSavedData(PersistedData d){
		Reset();
		switch(_type){
		case CreditBalanceType.TotalCredits:
			AddCredits(d.numCoins, true);
			break;
		}
	}
	
	public void Reset(){
		_pendingCredits = 0;
		_actualCredits = 0;
		_displayedCredits = 0;
		_uiIsUpdating = false;
		_uiUpdateForceStop = false;
		this.UpdateUiText();
	}
	
	public double GetCredits(){
		return _actualCredits;
	}
	
	/// <summary>
	/// Applies only to the total-credits view, and only when the display is within 4 of the stored
	/// coin count. It then takes the stored count, rounds it and makes that both the actual and the
	/// displayed value. For example, a display of 1201 and a stored count of 1203.6 gives 1204,
	/// since Math.Round rounds .5 to even. Returns true when it snapped, so the caller redraws.
	/// </summary>
	bool FixRounding () {
		if (this == CreditBalance.instanceTotalCredits){
			double diff = _displayedCredits - DataPersister.instance._data.numCoins;
			if (diff >= -4&& diff <= 4){
				_displayedCredits = DataPersister.instance._data.numCoins;
				var round = System.Math.Round(_displayedCredits);
				var roundedDiff = round - _displayedCredits;
				if (roundedDiff <= 1.0 && roundedDiff >= -1.0 ) {
					_displayedCredits = round;
				}
				_actualCredits = _displayedCredits;
				_pendingCredits = 0;
				return true;
			}
		}
		return false;
	}
	
	public void AddCredits(double amt, bool immediately = false, bool playCoinSounds = false
		, CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.Normal, string preText = "", double betOverride = 0, float timeOverride = 0, bool forceNonClassic = false) {
		// With immediately set and no animation running, the display jumps to the new total.
		// During an animation, the amount shifts the animation's base instead. Otherwise the
		// amount becomes pending and a coroutine starts if none runs and the object is active. A
		// running coroutine measured its difference when it started, so a later addition appears
		// as a jump when it finishes.
		_actualCredits += amt;
		_preText = preText;
		if(immediately){
			if(! _uiIsUpdating){
				_displayedCredits = _actualCredits;
				this.FixRounding();
				this.UpdateUiText();
			}else{
				_animStartCredits +=amt;
			}
		}else{
			_pendingCredits += amt;
			if(! _uiIsUpdating && gameObject.activeInHierarchy){
				this.StartCoroutine(this.ApplyPendingCredits(playCoinSounds, giver, betOverride, timeOverride, forceNonClassic));
			}
		}
	}
	
	/// <summary>
	/// Sets the target to zero, and either clears the display at once or animates it down if no
	/// animation is running and the object is active.
	/// </summary>
	public void CountDown(bool immediately = false){
		_actualCredits = 0;
		if(immediately){
			_displayedCredits = 0;
			this.UpdateUiText();
		}else{
			if(! _uiIsUpdating && gameObject.activeInHierarchy){
				this.StartCoroutine(this.ApplyPendingCredits(false, CreditBalanceModel.Giver.Normal));
			}
		}
	}
	
	IEnumerator ApplyPendingCredits(bool playCoinSounds, CreditBalanceModel.Giver giver
		, double betOverride = 0, float timeOverride = 0f, bool forceNonClassic = false) {
		
		_uiIsUpdating = true;
		_uiUpdateForceStop = false;
		float timeStart = Time.time;
		_animStartCredits = _displayedCredits;
		double creditDiff = _actualCredits - _displayedCredits;
		// Duration comes first from timeOverride. Failing that, a Normal giver or a bet override
		// uses the spew table on the absolute difference, and IAP uses 2 seconds. Any other giver
		// keeps the previous _uiUpdateTime.
		if (timeOverride > 0) {
			_uiUpdateTime = timeOverride;
		} else if (giver == CreditBalanceModel.Giver.Normal || betOverride > 0) {
			_uiUpdateTime = AnimationTimeForWinAmountSpew(Mathf.Abs((float)creditDiff), betOverride);
		} else if (giver == CreditBalanceModel.Giver.IAP) {
			_uiUpdateTime = 2.0f;
		}
		float lastPlayCoinsSoundsTime = Time.time;
		
		while(true){
			float percent = (Time.time - timeStart) / _uiUpdateTime;
			if (!GameSettings.instance._isClassic) {
				// Squaring the progress starts slow: at half the time, a quarter of the difference
				// is shown.
				percent =  percent * percent;
			}
			if (playCoinSounds && Time.time - lastPlayCoinsSoundsTime > 0.1f) {
				AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, 0, SpewManager.instance._coinHitVolume);
				lastPlayCoinsSoundsTime = Time.time;
			}
			// StopCreditsAnimation sets this flag, so the next pass jumps to the end.
			if(_uiUpdateForceStop){
				percent = 1;
			}

			double newDisplayedCredits = 0;
			
			if (GameSettings.instance._isClassic && !forceNonClassic) {
				// Make sure we only update the credits on multiples of the last bet amount.
				double diff = creditDiff * percent; 
				double betAmount = betOverride > 0 ? betOverride : SlotMachine.instance._model._lastBetAmount;
				// Steps in whole bets, one step ahead of the rounded progress. For example, with a
				// difference of 500, a bet of 100 and percent 0.4, the progress is 200, giving 2 +
				// 1 = 3 steps and base + 300. Overshooting the target forces the end.
				double integerDiff = System.Math.Round(diff / betAmount) + 1;
				newDisplayedCredits = _animStartCredits + integerDiff * betAmount;
				// Let's just make sure though, that we don't exceed the actual credits if we are updating coins.
				if (newDisplayedCredits > _actualCredits) {
					percent = 1;
				}
			} else {
				newDisplayedCredits = _animStartCredits + creditDiff * percent;
			}
			_pendingCredits = _actualCredits - newDisplayedCredits;
			if(percent >= 1){
				_displayedCredits = _actualCredits;
				_pendingCredits = 0;
			}else{
				_displayedCredits = newDisplayedCredits;
			}
			this.UpdateUiText();
			// Classic mode waits one coin-sound length between steps; otherwise it waits a frame.
			if (_pendingCredits != 0) {
				if (GameSettings.instance._isClassic) {
					yield return new WaitForSeconds(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH);
				} else {
					yield return 0;
				}
			} else {
				break;
			}
		}
		
		if(this.FixRounding()){
			this.UpdateUiText();
		}
		
		// Clearing these lets the next AddCredits or CountDown start a fresh coroutine.
		_uiIsUpdating = false;
		_animStartCredits = 0;
	}
	
	/// <summary>
	/// Amount of time it will take to spew out credits. This is the animation
	/// time we should use to wait until either GoToSpewResult or GoToSpewAccumulation is called.
	/// </summary>
	public static float AnimationTimeForWinAmountSpew(double winAmount, double overrideBetAmount = 0, string tag = "") {
		if (tag == "big_win" && GameSettings.instance._animationSettings._bigWinCountUpTimeDependsOnAudioClipLength) {
			return AnimationTimeFromAudioClip(winAmount);
		}
		// Classic mode plays one coin sound per bet, rounded up. A win of 250 on a bet of 100
		// gives 3 sound lengths.
		if (GameSettings.instance._isClassic) {
			double betAmount = overrideBetAmount > 0 ? overrideBetAmount : SlotMachine.instance._model._lastBetAmount;
			float numCoins = (float) (winAmount / betAmount);
			int ceilNumCoins = Mathf.CeilToInt(numCoins);

			float winTime = ceilNumCoins * AudioPlayer.CLASSIC_COIN_SOUND_LENGTH;
			return winTime;
		}

		// Just to be safe...
		if (SlotMachine.instance._model._lastBetAmount <= 0) {
			return 2;
		}

		// Win as a multiple of the last bet picks the time. For example, 150 on a bet of 100 gives
		// 1.5 and 1.5 seconds, before the global multiplier. A zero or negative multiple keeps the
		// 2.5-second default.
		float multiplier = (float) (winAmount / SlotMachine.instance._model._lastBetAmount);

		const float SHORTEST_WIN_ANIM_TIME = 0.5f;

		float winAnimTime = 2.5f;
		if (multiplier > 0 && multiplier < 0.25f) {
			winAnimTime = SHORTEST_WIN_ANIM_TIME;
		} else if (multiplier >= 0.25f && multiplier < 0.5f) {
			winAnimTime = 0.75f;
		} else if (multiplier >= 0.5f && multiplier < 1f) {
			winAnimTime = 1.0f;
		} else if (multiplier >= 1 && multiplier < 2f) {
			winAnimTime = 1.5f;
		} else if (multiplier >= 2f && multiplier < 3f) {
			winAnimTime = 2.0f;
		} else if (multiplier >= 3f && multiplier < 4f) {
			winAnimTime = 2.5f;
		} else if (multiplier >= 4f && multiplier < 5f) {
			winAnimTime = 3.0f;
		} else if (multiplier >= 5f && multiplier < 6f) {
			winAnimTime = 10f;
		} else if (multiplier >= 6f && multiplier < 7.5f) {
			winAnimTime = 10f;
		} else if (multiplier >= 7.5f && multiplier < 10) {
			winAnimTime = 10f;
		} else if (multiplier >= 10 && multiplier < 20) {
			winAnimTime = 15f;
		} else if (multiplier >= 20 && multiplier < 50) {
			winAnimTime = 15f;
		} else if (multiplier >= 50) {
			winAnimTime = 30f;
		}

		winAnimTime *= GameSettings.instance._coinAnimationTimeMulitiplier;

		return winAnimTime;
	}

	public static float AnimationTimeForWinAmountCountUp(double winAmount, string tag = "") {
		if (tag == "big_win" && GameSettings.instance._animationSettings._bigWinCountUpTimeDependsOnAudioClipLength) {
			return AnimationTimeFromAudioClip(winAmount);
		}
		return AnimationTimeDefault(winAmount);
	}

	/// <summary>
	/// 10 seconds below 10 times the bet, 15 seconds from 10 to under 25, and 30 seconds from 25
	/// up; a zero or negative multiple keeps 10.
	/// </summary>
	static float AnimationTimeDefault(double winAmount) {
		float multiplier = (float) (winAmount / SlotMachine.instance._model._lastBetAmount);

		float winAnimTime = 10;
		if (multiplier > 0 && multiplier < 10) {
			winAnimTime = 10f;
		} else if (multiplier >= 10 && multiplier < 25) {
			winAnimTime = 15.0f;
		} else if (multiplier >= 25) {
			winAnimTime = 30;
		}
		return winAnimTime;
	}

	/// <summary>
	/// Uses the big-win clip's length, or 2 seconds when no sound or clip is set.
	/// </summary>
	static float AnimationTimeFromAudioClip(double winAmount) {
		if (AudioPlayer.instance._globalAudio._bigWinSound != null 
		    && AudioPlayer.instance._globalAudio._bigWinSound._audioClip != null) {
			return AudioPlayer.instance._globalAudio._bigWinSound._audioClip.length;
		} else {
			return 2f;
		}
	}

	public static bool PlayCoinsLoopSoundForWinAmount(double winAmount) {
		float multiplier = (float) (winAmount / SlotMachine.instance._model._lastBetAmount);

		// Let's not play this if the multiplier is not large enough
		return multiplier > 5.0f;
	}
	
	public void StopCreditsAnimation(){
		if(_uiIsUpdating){
			_uiUpdateForceStop = true;
		}
	}
	
	/// <summary>
	/// A NaN value shows "0". Other values are truncated toward zero and formatted with group
	/// separators for the current culture, so 1234.9 shows as "1,234" in US English.
	/// </summary>
	private void UpdateUiText(){
		string val;
		if (double.IsNaN(_displayedCredits)){
			val = "0";
		}else{
			double truncated = System.Math.Truncate(_displayedCredits);
			val = truncated.ToString("N0");
		}
		if(_textBox != null){
			_textBox.text = _preText + val;
		}
	}
	
	/// <summary>
	/// Stops any animation and clears its flags, but leaves the displayed value where the animation
	/// stopped.
	/// </summary>
	public void OnReParent(){
		StopAllCoroutines();
		_uiIsUpdating = false;
		_uiUpdateForceStop = false;
	}
}
