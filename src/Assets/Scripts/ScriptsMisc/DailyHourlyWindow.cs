/*
 * Shows the daily or hourly bonus breakdown (base, return, VIP and total) and collects it when
 * dismissed. Awake plays the trigger sound and the bonus music. SetValues fills in the texts,
 * marks missing return or VIP bonuses, and either runs staggered slide-in tweens or shows
 * everything at once. The tweens start counters that tick up each amount. A first advance or tap
 * fast-forwards the tweens and asks DailyGiftController or Bonus to pay out. CloseDHWindow, passed
 * as the finish callback, restores music and the credit balance and then hides the window.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using TMPro;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyHourlyWindow : FullScreenWindow
{
	// Editable
	[SerializeField] private TextMeshProUGUI _dailyHourlyHeadingText;
	[SerializeField] private TextMeshProUGUI _returnHeadingText;
	[SerializeField] private TextMeshProUGUI _returnDetails;
	[SerializeField] private TextMeshProUGUI _vipDetails;
	[SerializeField] private TextMeshProUGUI _baseAmtText;
	[SerializeField] private TextMeshProUGUI _returnAmtText;
	[SerializeField] private TextMeshProUGUI _bonusAmtText;
	[SerializeField] private TextMeshProUGUI _totalText;
	[SerializeField] private TextMeshProUGUI _bonusTypeText;
	[SerializeField] private TextMeshProUGUI _vipText;
	
	[SerializeField] private Image _vipCrownImage;
	[SerializeField] private GameObject _returnCheckMark;
	[SerializeField] private GameObject _returnXMark;
	[SerializeField] private GameObject _hiddenReturn;
	[SerializeField] private GameObject _returnVFX;
	[SerializeField] private GameObject _hiddenBonus;
	[SerializeField] private GameObject _vipVFX;
	[SerializeField] private GameObject _collectButton;
	
	[SerializeField] private GameObject _dailyBonusBar;
	[SerializeField] private GameObject _playedYesterdayBar;
	[SerializeField] private GameObject _vipLevelBar;
	[SerializeField] private GameObject _totalBar;
	
	[SerializeField] private Transform _coinSpew;
	
	[SerializeField] private Transform _rightContainer;
	[SerializeField] private Transform _leftContainter;
	
	[SerializeField] FCSoundClip _showSound;
	
	[SerializeField] bool _repositionTinkerbell = true;
	
	// Non Editable
	private float _baseAmt;
	private float _bonusAmt;
	private float _returnAmt;
	private float _totalAmt;
	
	[SerializeField] private GameObject _tinkerBellContainer;
	
	/// <summary>
	/// Either a format string with {0} or text with a %MULTIPLIER% token; SetValues handles both
	/// forms, and either may contain &lt;highlight&gt; tags.
	/// </summary>
	public string _returnText = "Play tomorrow to %MULTIPLIER% your Bonus!";
	public string _vipBonusText = "Level up VIP to MULTIPLY your Bonus!";
	
	private bool _isHourly;
	private bool _isClosing;
	/// <summary>
	/// Set once the tweens are fast-forwarded, so their start callbacks stop playing woosh sounds.
	/// </summary>
	private bool _isFastComplete;

	AudioPlayerGlobalAudio _globalAudio;
	
	/// <summary>
	/// Only filled when the animated path runs; CompleteAnimations treats null as nothing to skip.
	/// </summary>
	private List<Tweener> _tweens;
	
	/// <summary>
	/// Active only while the intro animates, letting a tap reach the window before the collect
	/// button arrives.
	/// </summary>
	[SerializeField] private Button _clickListener;

	public Material _highlightMaterial;
	
	public static DailyHourlyWindow instance = null;

	public override void Awake()
	{
		// The static instance is set before base.Awake, so it is available to anything base.Awake
		// reaches.
		instance = this;
		base.Awake();

		_globalAudio = AudioPlayer.instance._globalAudio;

 		AudioPlayer.instance.PlaySoundEffect(
			 _globalAudio._dailyBonusTrigger);

		UiManager.instance.StopLobbyAmbience ();
		MusicController.instance.Play (_globalAudio._dailyBonusMusic);
		
	}
	
	public override void Start()
	{
		base.Start();

		DoneLoading();
	}
	
	public void SetValues(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
	{

		_baseAmt = baseAmt;
		_bonusAmt = bonusAmt;
		_returnAmt = returnAmt;
		// The total is the plain sum of the three parts, matching how DailyGiftController builds
		// its payout.
		_totalAmt = baseAmt + bonusAmt + returnAmt;
		
		transform.localPosition = new Vector3 (512.8f, 267, 0);
		transform.localScale = Vector3.one;
		
		if( isHourly )
		{
			_isHourly = true;
			
			_dailyHourlyHeadingText.text = "HOURLY BONUS!";
			_bonusTypeText.text = "Hourly Bonus";
		}
			
		
		//VIP
		if( Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
		{
			_vipText.text = "VIP " + Brain.instance._vipManagerModel.GetCurrentVipLevelName();
			_vipCrownImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(Brain.instance._vipManagerModel.GetCurrentLevel());
			if(GameSettings.instance._isLights)
			{
				Color color = VipManagerView.instance.GetTextColorForLevel(Brain.instance._vipManagerModel.GetCurrentLevel());
				_vipText.color = color;
			}
		}
		else
		{
			if (_vipDetails != null) {
				_vipDetails.text = SetHighlightColors (_vipBonusText);
			}
			_hiddenBonus.SetActive(true);
			if (_vipVFX != null)
				_vipVFX.SetActive (false);
		}
		
		//Return
		if( Mathf.Approximately(returnAmt, 0f) )
		{
			if (_returnDetails != null && TuningDataManager._data != null) {
				ObscuredFloat returnVal = TuningDataManager._data.dailyReturningMultiplier;

				string returnString = string.Empty;
				// With a multiplier of 3, "{0}" text gets "3x". %MULTIPLIER% text reads "Play
				// tomorrow to 3x your Bonus!", or uses "DOUBLE" when the multiplier is 2.
				if(_returnText.Contains("{0}"))
				{
					returnString = string.Format(_returnText, returnVal.ToString("N0") + "x");
				}
				else if(_returnText.Contains("%MULTIPLIER"))
				{
					if(Mathf.Approximately((float)returnVal, 2f))
					{
						returnString = _returnText.Replace("%MULTIPLIER%", "DOUBLE");
					}
					else
					{
						returnString = _returnText.Replace("%MULTIPLIER%", returnVal.ToString("N0") + "x");
					}
				}

				_returnDetails.text = SetHighlightColors (returnString);
			}

            _hiddenReturn.SetActive(true);

            if (_returnHeadingText != null) {
                _returnHeadingText.text = string.Empty;
            }

            if (_returnXMark != null) {
				_returnXMark.SetActive(true);
			}
			if (_returnVFX != null)
				_returnVFX.SetActive (false);
		}
		else if (_returnCheckMark!=null){
			_returnCheckMark.SetActive(true);
		}	

		// Pins the character container 140 units in from the left screen edge; for example, a
		// width of 1024 gives x = -372.
		if( _repositionTinkerbell )
        {
            RectTransform tinkerBellTransform = _tinkerBellContainer.GetComponent<RectTransform>();
            tinkerBellTransform.anchoredPosition = new Vector2(-Brain._screenWidth * 0.5f + 140f, tinkerBellTransform.anchoredPosition.y);
        }
		
		if( GameSettings.instance._dailyBonusAnimate )
		{
			StartAnimations();
		}
		else
		{
			StartCountingCoins(_baseAmtText, _baseAmt, 0f);
			StartCountingCoins(_bonusAmtText, bonusAmt, 0f);
			StartCountingCoins(_returnAmtText, returnAmt, 0f);
			StartCountingCoins(_totalText, _totalAmt, 0f);
			 
			if( _rightContainer != null )
				_rightContainer.position = 
					new Vector3(_rightContainer.position.x, _rightContainer.position.y - 117.0f, _rightContainer.position.z);
			
			if( _leftContainter != null )
				_leftContainter.position = 
					new Vector3(_leftContainter.position.x, _leftContainter.position.y - 117.0f, _leftContainter.position.z);
			
			_clickListener.gameObject.SetActive(false);
		}

		if (_showSound != null) {
			if (_showSound._audioClip != null) {
				AudioPlayer.instance.PlaySoundEffect (_showSound);
			}
		}
	}

	/// <summary>
	/// Turns the highlight material's face colour into RRGGBB hex and swaps &lt;highlight&gt; tags
	/// for TextMeshPro colour tags. For example, the colour (1, 0.2, 0) gives "FF3300", so
	/// "&lt;highlight&gt;x&lt;/highlight&gt;" becomes "&lt;#FF3300&gt;x&lt;/color&gt;". Without a
	/// material the text is returned unchanged.
	/// </summary>
	string SetHighlightColors(string rawText) {
		if (_highlightMaterial != null) {
			Color highlightColor = _highlightMaterial.GetColor (TMPro.ShaderUtilities.ID_FaceColor);
			string hex = Mathf.RoundToInt (255 * highlightColor.r).ToString ("X2") + Mathf.RoundToInt (255 * highlightColor.g).ToString ("X2") + Mathf.RoundToInt (255 * highlightColor.b).ToString ("X2");
			return rawText.Replace ("<highlight>", "<#" + hex + ">").Replace ("</highlight>", "</color>");
		}
		return rawText;
	}
	
	private void StartAnimations()
	{
		// The click listener stays on until the collect button's tween completes, after its 1.25 s
		// delay plus 1 s of travel.
		_clickListener.gameObject.SetActive(true);
		_collectButton.SetActive(false);
		
		_tweens = new List<Tweener>();
		
		// HOTween.From animates from the given offset back to each object's current position. Here
		// the collect button rises 300 units and only becomes visible when its tween starts.
		_tweens.Add(
			HOTween.From( 
				_collectButton.transform, 1.0f, new TweenParms().
				Prop(
					"position", new Vector3(
						_collectButton.transform.position.x,
						_collectButton.transform.position.y - 300f,
						_collectButton.transform.position.z)).
				Delay(1.25f).
					OnComplete(() => {
						_clickListener.gameObject.SetActive(false); }).
					OnStart(() => { 
					// Guards against the window or button being destroyed before the delayed tween
					// begins.
					if(this == null || _collectButton == null)
						return;
					
					_collectButton.SetActive(true);
				})));
		
		_tweens.Add(
			HOTween.From(
				_dailyHourlyHeadingText.transform, 1.0f,  new TweenParms().
				Prop(
					"position", new Vector3(
						_dailyHourlyHeadingText.transform.position.x,
						_dailyHourlyHeadingText.transform.position.y + 450f,
						_dailyHourlyHeadingText.transform.position.z)).
				Ease(EaseType.EaseOutBack, 0.8f)));
		
		// Objects are hidden before their delayed tweens, so they do not sit in their final place
		// while waiting; each OnStart shows its object again.
		_tinkerBellContainer.SetActive(false);
		
		_tweens.Add(
			HOTween.From(
				_tinkerBellContainer.transform, 1.0f,  new TweenParms().
				Prop(
					"position", new Vector3(_tinkerBellContainer.transform.position.x - 500f,
						_tinkerBellContainer.transform.position.y,
						_tinkerBellContainer.transform.position.z)).
				Delay(0.5f).
					Ease(EaseType.EaseOutQuad).
				OnStart(() => { 
					if(this == null || _tinkerBellContainer == null)
						return;
					
					_tinkerBellContainer.SetActive(true);
				})));
		
		// The bars slide in from beyond the right screen edge at staggered delays of 0.5, 0.75,
		// 1.0 and 1.25 s. Each bar's counter starts when its slide ends.
		_dailyBonusBar.SetActive(false);
		_tweens.Add(
			HOTween.From(
				_dailyBonusBar.transform, 1.0f,  new TweenParms().
				Prop(
					"position", new Vector3(
						Screen.width + 800.0f,
						_dailyBonusBar.transform.position.y,
						_dailyBonusBar.transform.position.z)).
				Delay(0.5f).
				Ease(EaseType.EaseOutBack, 1.0f).
				OnStart(() => { 
					if(this == null || _dailyBonusBar == null)
						return;
					
					_dailyBonusBar.SetActive(true);
				
					if( !_isFastComplete )
					{
						AudioPlayer.instance.PlaySoundEffect(
							_globalAudio._dailyBonusWooshWins[0]);
					}
					
				}).
				OnComplete(() => {
				
					StartCountingCoins(_baseAmtText, _baseAmt, 0.0f);
					
				})));
		
		_playedYesterdayBar.SetActive(false);
		_tweens.Add(
			HOTween.From(
				_playedYesterdayBar.transform, 1.0f,  new TweenParms().
				Prop(
					"position", new Vector3(
						Screen.width + 800.0f,
						_playedYesterdayBar.transform.position.y,
						_playedYesterdayBar.transform.position.z)).
				Delay(0.75f).
				Ease(EaseType.EaseOutBack, 1.0f).
				OnStart(() => { 
					if(this == null || _playedYesterdayBar == null)
						return;
					
					_playedYesterdayBar.SetActive(true);
				
					if( !_isFastComplete )
					{
						// The fail woosh plays when there was no return bonus, and the second win
						// woosh plays otherwise.
						if( _returnAmt == 0.0f )
						{
							AudioPlayer.instance.PlaySoundEffect(
								_globalAudio._dailyBonusWooshFail);
						}
						else
						{
							AudioPlayer.instance.PlaySoundEffect(
								_globalAudio._dailyBonusWooshWins[1]);
						}
					}
				}).
				OnComplete(() => {
				
					StartCountingCoins(_returnAmtText, _returnAmt, 0.0f);
					
				})));
		
		_vipLevelBar.SetActive(false);
		_tweens.Add(
			HOTween.From(
				_vipLevelBar.transform, 1.0f,  new TweenParms().
				Prop(
					"position", new Vector3(
						Screen.width + 800.0f,
						_vipLevelBar.transform.position.y,
						_vipLevelBar.transform.position.z)).
				Delay(1.0f).
				Ease(EaseType.EaseOutBack, 1.0f).
				OnStart(() => { 
					if(this == null || _vipLevelBar == null)
						return;
					
					_vipLevelBar.SetActive(true);
				
					if( !_isFastComplete )
					{
						// Non-VIP players hear the fail woosh, and VIP players hear the third win
						// woosh.
						if( Brain.instance._vipManagerModel.GetCurrentLevel() == 0 )
						{
							AudioPlayer.instance.PlaySoundEffect(
								_globalAudio._dailyBonusWooshFail);
						}
						else
						{
							AudioPlayer.instance.PlaySoundEffect(
								_globalAudio._dailyBonusWooshWins[2]);
						}
					}
				}).
				OnComplete(() => {
				
					StartCountingCoins(_bonusAmtText, _bonusAmt, 0.0f);
					
				})));
		
		_totalBar.SetActive(false);
		_tweens.Add(
			HOTween.From(
				_totalBar.transform, 1.0f,  new TweenParms().
				Prop(
					"position", new Vector3(
						Screen.width + 800.0f,
						_totalBar.transform.position.y,
						_totalBar.transform.position.z)).
				Delay(1.25f).
				Ease(EaseType.EaseOutBack, 1.0f).
				OnStart(() => { 
					if(this == null || _totalBar == null)
						return;
					
					_totalBar.SetActive(true);
				
					if( !_isFastComplete )
					{
						AudioPlayer.instance.PlaySoundEffect(
							_globalAudio._dailyBonusWooshTotal);
					}
				}).
				OnComplete(() => {
				
					StartCountingCoins(_totalText, _totalAmt, 0.0f);
					
				})));
	}
	
	public void CompleteAnimations()
	{
		if(_tweens != null)
		{
			_tweens.ForEach( tween => 
						{ 
							// Every pending tween is played at 1.5x speed; clearing the list
							// afterwards makes a second call do nothing.
							tween.timeScale = 1.5f;	
							tween.Play(true); 
						}
			);
			
			_tweens.Clear();
			
			_isFastComplete = true;
		}
	}
	
	public void CloseDailyHourlyWindow()
	{
		if(!_isClosing)
		{
			bool openedSlotMachine = false;
			
			// The gift or bonus call returns false when nothing was paid out. In that case
			// _isClosing stays false, so a later advance can try again.
			if(_isHourly)
				openedSlotMachine = Bonus.instance.GetBonus(_coinSpew, CoinSpewType.Normal, CloseDHWindow);
			else
				openedSlotMachine = DailyGiftController.instance.GetGift(_coinSpew, CoinSpewType.Normal, CloseDHWindow);

			if(openedSlotMachine)
			{
				// Outside classic-without-lights mode, the credit balance is brought to the top so
				// the coin spew lands on it; CloseDHWindow restores it.
				if(!GameSettings.instance._isClassic || GameSettings.instance._isLights)
				{
					LobbyTopBar.instance.MoveCreditBalanceToTop();
				}
				
				_isClosing = true;
				
				AudioPlayer.instance.PlaySoundEffect(
					_globalAudio._dailyBonusCollect);
			}
		}
		else
		{
			FC.Debug.Log ("DailyHourlyWindow: Already closing!");
		}
	}
	
	/// <summary>
	/// Runs as the payout's finish callback, after the coin effect, so the window hides only once
	/// the coins have landed.
	/// </summary>
	void CloseDHWindow ()
	{
		AudioPlayer.instance.PlaySoundEffect (
			AudioPlayer.instance._globalAudio._menuSlideClosedOut);
		UiManager.instance.PlayFirstMusic ();
		
		if(!GameSettings.instance._isClassic || GameSettings.instance._isLights)
		{
			LobbyTopBar.instance.RestoreCreditBalance();
		}
		
		Hide ();
	}
	
	private void StartCountingCoins(TextMeshProUGUI text, float maxAmt, float delay = 0f)
	{
		bool instantStart = false;
		if(GameSettings.instance._isClassic)
		{
			instantStart = true;
		}
		
		// Each call adds a new counter component to the text's object. In classic mode the count
		// starts instantly.
		BonusAmountCounter counter = text.gameObject.AddComponent<BonusAmountCounter>();
		counter.StartCounting(maxAmt, delay, instantStart);
	}
	
	/// <summary>
	/// The first advance fast-forwards the intro and tries to collect; later advances fall through
	/// to the base window behaviour.
	/// </summary>
	protected override bool Advance()
	{
		if(!_isClosing)
		{
			CompleteAnimations();
			CloseDailyHourlyWindow();
			
			return true;
		}
		
		return base.Advance();
	}
}
