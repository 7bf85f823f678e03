/*
 * Shows the big-win banner over the slot reels. A win, a free-spins summary or a literal message
 * first picks a skin label, chosen for wins by the win-to-bet ratio. One coroutine then drives the
 * banner through grow, slide, wait for a click, shrink and cleanup, while the payout counts up,
 * sound plays and coins fall. The public Show methods pick a duration, stop any running banner
 * coroutine and start ShowCustomBannerCor; clicks arrive through CustomBigWinOnClick, or after a 2
 * second delay during auto or free spins. Setting _currentBigWin to null makes the coroutine leave
 * through FinalizeCustomBannerAnimation at its next check, and SetCustomBigWinSkin must run before
 * any Show because the coroutine reads _customBigWinSkin throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class BigWinText : MonoBehaviour
{
	/// <summary>
	/// Scene references for the one configurable banner; _instantiatedObject keeps the current skin
	/// clone under _t so the next ApplyRangedLabel can destroy it first.
	/// </summary>
	[Serializable]
	public class CustomBigWin
	{
		public Transform _t;
		public TextBoxProxy _text;
		public TextBoxProxy _messageBox;
		public TextBoxProxy _extraText;
		public ParticleSystem _fxRays;
		public SpriteRenderer _fader;
		public TextMessageRotator _textRotator;

		public Transform _instantiatedObject;

		public enum MessageType
		{
			Literal,
			WinAmountCountUp,
		}

		/// <summary>
		/// One banner request: the summary constructor makes a payout count-up, the string
		/// constructor a literal text. Neither constructor sets _source, so it stays Win, the
		/// enum's zero value, unless the caller changes it.
		/// </summary>
		public class Message
		{
			public enum Source
			{
				Win,
				FreeSpinsStart,
				FreeSpinsSummary,
				BonusGame,
			}

			public MessageType _messageType;
			public float _message1Time = 3.0f;
			public float _message2Time = 3.0f;
			public SpinResultSummary _summary;
			public Source _source;
			public string _text;
			public bool _freeSpinsSummary;
			public bool _centerOnScreen;
			public string _rotatorText;

			public Message(SpinResultSummary summary, bool freeSpinsSummary = false, bool centerOnScreen = false)
			{
				_messageType = MessageType.WinAmountCountUp;
				_summary = summary;
				_freeSpinsSummary = freeSpinsSummary;
				_centerOnScreen = centerOnScreen;
			}
			public Message(string text)
			{
				_messageType = MessageType.Literal;
				_text = text;
				_freeSpinsSummary = false;
				_centerOnScreen = false;
			}
		}

		/// <summary>
		/// Installs the label for the win-to-bet ratio and switches the rotator off; only the
		/// literal path in ShowCustomBannerCor turns it back on.
		/// </summary>
		public BigWinTextSkin.RangedLabel ApplyRangedSkin(BigWinTextSkin skin, double winWager)
		{
			var rLabel = skin.GetRangedLabel(winWager);
			ApplyRangedLabel(skin, rLabel);

			if (_textRotator != null)
			{
				_textRotator.enabled = false;
			}

			return rLabel;
		}

		/// <summary>
		/// Same as ApplyRangedSkin but the label comes from the skin's free-spins ranges.
		/// </summary>
		public BigWinTextSkin.RangedLabel ApplyRangedFreeSpinsSkin(BigWinTextSkin skin, double winWager)
		{
			BigWinTextSkin.RangedLabel rLabel = skin.GetRangedFreeSpinsLabel(winWager);
			ApplyRangedLabel(skin, rLabel);

			if (_textRotator != null)
			{
				_textRotator.enabled = false;
			}

			return rLabel;
		}

		/// <summary>
		/// A null label leaves the previous clone in place. Otherwise the old clone is destroyed
		/// first, so one skin object sits under _t. A generic skin is itself cloned under _t with
		/// the label prefab cloned inside it, while a non-generic skin uses the label prefab alone
		/// as the clone.
		/// </summary>
		public void ApplyRangedLabel(BigWinTextSkin skin, BigWinTextSkin.RangedLabel rLabel)
		{
			if (rLabel != null)
			{
				if (_instantiatedObject != null)
				{
					UnityEngine.Object.Destroy(_instantiatedObject.gameObject);
				}

				if (skin._generic)
				{
					_instantiatedObject = Utils.InstantiateAsChild(skin.transform, _t);

					Transform _temp = Utils.InstantiateAsChild(rLabel._instantiatedObjectPrefab, _instantiatedObject);
					_temp.gameObject.SetActive(true);
				}
				else
				{
					_instantiatedObject = Utils.InstantiateAsChild(rLabel._instantiatedObjectPrefab, _t);
				}

				_instantiatedObject.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Subscribers can replace the computed banner duration from the win amount; with several
	/// subscribers, C# uses the last one's return value.
	/// </summary>
	public delegate float FloatDelegate(double winAmount);
	public event FloatDelegate OnDetermineAnimationTime;

	public event Action OnHide;

	public event Action<CustomBigWin.Message> OnStart;
	public event Action<float> OnBigWinSoundStarted;
	public event Action OnBigWinSoundFinished;

	/// <summary>
	/// When nobody subscribes the big win sound plays; otherwise the last subscriber's answer
	/// decides.
	/// </summary>
	public event Func<bool> ShouldPlayBigWinSound;

	public event Action OnStopScoreAnimation;
	public event Action OnUserClicked;

	public Camera _bigTextCamera;

    public int _coinsNumber = 25;

    private Vector3 _bigWinEndPos;

    public static BigWinText instance;

	public Transform _currentBigWin;
	public bool _isBlockingFlow;
    public Light _coinsLight;
	public GameObject _bigTextBigWinGlow;

    public BigWinCoin _coinPrefab;
    public Transform _coinsRoot;

    public bool _isWaitingForInput;
    public bool _userClicked;

	public CustomBigWin _customBigWin;

	/// <summary>
	/// Set when the player clicks while the payout is still counting up; the banner then needs a
	/// second click before it hides.
	/// </summary>
	public bool _interrupted { get; private set; }

	/// <summary>
	/// Coin pool built in Awake and animated by StartCoins when no coin-rain prefab was loaded; the
	/// looping tweens go into _coinsTweeners so StopCoins can kill them.
	/// </summary>
	private List<BigWinCoin> _coins = new List<BigWinCoin>();
    private List<Tweener> _coinsTweeners = new List<Tweener>();

    private List<Tweener> _currentBigWinTweens = new List<Tweener>();

	private AudioSource _bigWinSound;

	private IEnumerator _delayedUserClick;

	/// <summary>
	/// Once this is 1 (a summary shown from a minigame), UpdateTournamentPoints gives nothing in
	/// steps and FinishTournamentPoints hands out the total in one spew.
	/// </summary>
	private int _numberTournamentPointSpews = 0;

	void Awake()
    {
        instance = this;
		_bigTextCamera = CameraLocator.instance._bigText;

        // Setting parent keeps the world position, so the local position is saved and restored to
        // keep the same offset from the big-text camera.
        Vector3 localPos = this.transform.localPosition;
		this.transform.parent = _bigTextCamera.transform;
        this.transform.localPosition = localPos;

        CreateCoins();
		// The rain prefab path comes from the game footprint; if it does not load as a GameObject
		// the field is null and StartCoins uses the pooled coins.
		_coinsRainPrefab = Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;
    }

	void Start()
	{
		// The custom banner starts hidden; ShowCustomBannerCor activates it.
		_customBigWin._t.gameObject.SetActive(false);
	}

	public void NotifyBigWinSoundStarted(float soundLength)
	{
		if (OnBigWinSoundStarted != null)
		{
			OnBigWinSoundStarted(soundLength);
		}
	}

	public void NotifyBigWinSoundFinished()
	{
		if (OnBigWinSoundFinished != null)
		{
			OnBigWinSoundFinished();
		}
	}

	/// <summary>
	/// Does nothing when no banner is live.
	/// </summary>
	public void HideBigWinMessage(bool killImmediately = false)
	{
		if (_currentBigWin != null)
		{
			StartCoroutine(HideBigWinMessageCor(killImmediately));
		}
	}
	/// <summary>
	/// _currentBigWin is cleared before the first yield, so a running ShowCustomBannerCor sees null
	/// at its next check and exits through FinalizeCustomBannerAnimation.
	/// </summary>
	IEnumerator HideBigWinMessageCor(bool killImmediately = false)
	{
		Transform bigWin = _currentBigWin;
		_currentBigWin = null;

        if (killImmediately)
        {
            // Kills the tweens kept in _currentBigWinTweens, replaces the list and hides the
            // banner without any slide.
            for (int i = 0; i < _currentBigWinTweens.Count; i++)
            {
                _currentBigWinTweens[i].Kill();
            }
            _currentBigWinTweens = new List<Tweener>();

            bigWin.gameObject.SetActive(false);
        }
        else
        {
            // Moves the banner to the end position its show animation used, over 0.3s.
            Tweener hideTween = HOTween.To(bigWin, 0.3f, new TweenParms().Prop("position", _bigWinEndPos)
                .Ease(EaseType.Linear));

            // Cleanup runs before the first yield. When ShowCustomBannerCor calls
            // HideBigWinMessage at its start, this cleanup, OnHide included, happens before the
            // new banner sets its own flags.
            if (bigWin == _customBigWin._t)
            {
                FinalizeCustomBannerAnimation();
            }

            _coinsLight.enabled = false;
            float elapsed = 0f;
            // Waits up to 0.3s. The custom banner always reuses _customBigWin._t, so if a new show
            // makes that transform current again, the hide tween is killed and the banner stays
            // active for the new show.
            while (elapsed < 0.3f && bigWin != _currentBigWin)
            {
                yield return null;
                elapsed += Time.deltaTime;
            }
            if (bigWin == _currentBigWin)
            {
                hideTween.Kill();
                yield break;
            }
            bigWin.gameObject.SetActive(false);
        }
	}

	public void ShowBigWinBigWinCustom(SpinResultSummary summary)
	{
		// Duration is the count-up time for the converted amount under the "big_win" key, unless
		// OnDetermineAnimationTime overrides it.
		double amount = TournamentDataManager.instance.CheckPointsToCoinsGuam(summary._totalPayout);

		float animationTime = CreditBalance.AnimationTimeForWinAmountCountUp(amount, "big_win");

		if (OnDetermineAnimationTime != null)
		{
			animationTime = OnDetermineAnimationTime(amount);
		}

		CustomBigWin.Message msg = new CustomBigWin.Message(summary);
		msg._source = CustomBigWin.Message.Source.Win;

		// Only one banner coroutine runs at a time. The stopped one skips its own cleanup, and the
		// HideBigWinMessage call at the start of the new one handles a banner still showing.
		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}
		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(_customBigWin._t, msg, animationTime));
	}

	/// <summary>
	/// animationTime becomes the count-up length for count-up messages.
	/// </summary>
	public void ShowCustomBanner(CustomBigWin.Message msg, float animationTime = 2.5f)
	{
		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}
		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(_customBigWin._t, msg, animationTime));
	}

	public void ShowFreeSpinsSummary(SpinResultSummary summary, bool fromMinigame = false)
	{
		// Duration is chosen in order. It starts at 2.5s, then becomes the big win clip length
		// when the sound will play and a clip is set, or the count-up time when it won't.
		// OnDetermineAnimationTime then overrides any of these.
		float animationTime = 2.5f;
		bool playSound = ShouldPlayBigWinSound != null ? ShouldPlayBigWinSound() : true;
		if (playSound)
		{
			if (AudioPlayer.instance._globalAudio._bigWinSound != null &&
				AudioPlayer.instance._globalAudio._bigWinSound._audioClip != null)
			{
				animationTime = AudioPlayer.instance._globalAudio._bigWinSound._audioClip.length;
			}
		}
		else
		{
			animationTime = CreditBalance.AnimationTimeForWinAmountCountUp(summary._totalPayout, string.Empty);
		}

		if (AudioPlayer.instance._globalAudio._lights_VO_congratulations._audioClip != null)
		{
			AudioPlayer.instance.PlaySoundEffect(
				AudioPlayer.instance._globalAudio._lights_VO_congratulations, 0, 1.0f,
				null, null, 0, 1.0f, 0, null, AudioPlayer.SoundGroup.Important);
		}

		if (OnDetermineAnimationTime != null)
		{
			animationTime = OnDetermineAnimationTime(summary._totalPayout);
		}

		// Summaries are centered on screen and use the free-spins label ranges.
		CustomBigWin.Message msg = new CustomBigWin.Message(summary, true, true);
		msg._source = fromMinigame ? CustomBigWin.Message.Source.BonusGame : CustomBigWin.Message.Source.FreeSpinsSummary;

		if (fromMinigame)
		{
			_numberTournamentPointSpews = 1;
		}

		if (_showBigWinCor != null)
		{
			StopCoroutine(_showBigWinCor);
		}
		_showBigWinCor = StartCoroutine(ShowCustomBannerCor(_customBigWin._t, msg, animationTime));
	}

    private void CreateCoins()
    {
        if (_coinPrefab != null)
        {
            for (int i = 0; i < _coinsNumber; i++)
            {
                var coin = Instantiate(_coinPrefab) as BigWinCoin;
                if (coin != null)
                {
                    coin._t.parent = _coinsRoot;
                    coin._t.localPosition = Vector3.zero;
                    _coins.Add(coin);
                }
            }
        }
    }

    /// <summary>
    /// Handle of the running banner coroutine so a new Show can stop it.
    /// </summary>
    Coroutine _showBigWinCor;

	/// <summary>
	/// msg is the transform to animate and message says what it shows. The stages are a 0.2s slide
	/// in, the count-up length, a 0.5s pause after the first click and a 0.5s shrink. After each
	/// yield, a null _currentBigWin means a hide happened, and the coroutine ends through
	/// FinalizeCustomBannerAnimation.
	/// </summary>
	IEnumerator ShowCustomBannerCor(Transform msg, CustomBigWin.Message message, float animTime)
	{
		// Clears a banner still showing before this one takes over.
		HideBigWinMessage(false);

		_isBlockingFlow = true;
		_isWaitingForInput = false;
		_userClicked = false;
		_currentBigWin = msg;
		_interrupted = false;

		_customBigWin._extraText.gameObject.SetActive(false);
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			double amount = TournamentDataManager.instance.CheckPointsToCoinsGuam(message._summary._totalPayout);
			// Win-to-bet ratio picks the label range; e.g. a 500 payout on a 10 bet gives 50. A
			// zero bet makes the double division infinity, or NaN for a zero payout.
			double winWager = amount / SlotMachine.instance._model._lastBetAmount;

			if (message._freeSpinsSummary)
			{
				_customBigWin.ApplyRangedFreeSpinsSkin(_customBigWinSkin, winWager);
			}
			else
			{
				_customBigWin.ApplyRangedSkin(_customBigWinSkin, winWager);
			}
		}
		else if (message._messageType == CustomBigWin.MessageType.Literal)
		{
			// Literal messages use the skin's fixed label with no ratio lookup.
			_customBigWin.ApplyRangedLabel(_customBigWinSkin, _customBigWinSkin._specificLabel);
		}

		if (OnStart != null)
		{
			OnStart(message);
		}

		// Sound
		bool playSound = ShouldPlayBigWinSound != null ? ShouldPlayBigWinSound() : true;
		// The first callback keeps the playing source in _bigWinSound. The other plays the coin
		// accent end only while that field is still set, and FinalizeCustomBannerAnimation clears
		// the field when it fades a sound that is still playing.
		if (playSound)
		{
			AudioPlayer.instance.PlaySoundEffect(
				AudioPlayer.instance._globalAudio._bigWinSound, 0, 1.0f,
				delegate (AudioSource aSrc)
				{
					_bigWinSound = aSrc;
				},
				null,
				0, 1.0f, 0,
				delegate (AudioSource _audioSource)
				{
					if (_bigWinSound != null)
					{
						AudioPlayer.instance.PlaySoundEffect(
							AudioPlayer.instance._globalAudio._coinAccentEnd, 0, 1, 
							null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
					}
				},
				AudioPlayer.SoundGroup.Important);
		}

		// Animation
		float stage1Time = 0.2f;
		float stage2Time = animTime;
		float stage3Time = 0.5f;
		float stage4Time = 0.5f;

		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;
		// Centered banners travel along the camera's center ray from depth 1100 toward -100.
		// Otherwise the banner is placed over the reels' viewport position at z -2150 with start
		// equal to end.
		if (message._centerOnScreen)
		{
			startPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1100));
			endPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -100));
		}
		else
		{
			Vector3 pos = (Reel3dManager.instance != null) ? 
				CameraLocator.instance._reels.ScreenCamera.WorldToViewportPoint(Reel3dManager.instance.transform.position) : 
				CameraLocator.instance._reels.ScreenCamera.WorldToViewportPoint(SlotMachine.instance._reelsHolder.position);
			pos = CameraLocator.instance._bigText.ViewportToWorldPoint(pos);

			startPos = pos;
			startPos.z = -2150;
			endPos = startPos;
			endPos.z = -2150;
		}
		// Point where the first slide stops. For a centered banner it is depth 1100 - 0.62 * 1200
		// = 356 on the center ray; for a reel-anchored banner it equals startPos.
		Vector3 slowStartPos = Vector3.Lerp(startPos, endPos, 0.62f);

		_currentBigWin.gameObject.SetActive(true);
		_currentBigWin.position = startPos;
		if (Brain._widescreen)
		{
			_currentBigWin.localScale = new Vector3(1.4f, 1.4f, 1);
		}
		else
		{
			_currentBigWin.localScale = new Vector3(1.2f, 1.2f, 1);
		}

		// Kept so HideBigWinMessageCor moves the banner to the same end point.
		_bigWinEndPos = endPos;

		if (_customBigWin._fxRays != null)
		{
			_customBigWin._fxRays.gameObject.SetActive(true);
			_customBigWin._fxRays.Play();
		}

		if (GameSettings.instance._isLights)
		{
			_bigTextBigWinGlow.SetActive(false);
		}

		// A From tween: the fader gets its 0.2 alpha target and fades in from transparent over
		// 0.5s.
		if (_customBigWinSkin._useFader)
		{
			_customBigWin._fader.color = new Color(0, 0, 0, 0.2f);
			HOTween.From(_customBigWin._fader, 0.5f, new TweenParms().Prop("color", new Color(0, 0, 0, 0)).Ease(EaseType.Linear));
		}
		else
		{
			_customBigWin._fader.color = new Color(0, 0, 0, 0);
		}

		_customBigWin._text.text = string.Empty;
		_customBigWin._messageBox.text = string.Empty;
		// In the generic case the clone copies the skin object, so it carries a BigWinTextSkin;
		// the null checks below fall back to the built-in text boxes when none is found.
		BigWinTextSkin skin = _customBigWin._instantiatedObject.GetComponent<BigWinTextSkin>();
		string preText = string.Empty;
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			// During auto spin, or free spins with spins left, the banner dismisses itself 2s
			// after the count-up ends. The condition is checked again at completion, so stopping
			// auto spin during the count-up leaves the banner waiting for a click.
			Action onCountup = null;
			if (SlotMachine.instance._isAutoSpinning || (SlotMachine.instance._model._isFreeSpinning && SlotMachine.instance._model._freeSpinCnt != 0))
			{
				onCountup = () =>
				{
					if (SlotMachine.instance._isAutoSpinning || (SlotMachine.instance._model._isFreeSpinning && SlotMachine.instance._model._freeSpinCnt != 0))
					{
						_delayedUserClick = DelayedUserClick();
						StartCoroutine(_delayedUserClick);
					}
				};
			}

			TextBoxProxy textBox = _customBigWin._text;
			double amount = message._summary._totalPayout;
			if (skin != null && skin._creditText != null)
			{
				textBox.text = string.Empty;
				textBox = skin._creditText;
				// Amounts get sprite tag 0 as a prefix; in bonus games or free spins they go to
				// the gem credit text.
				if (TournamentDataManager.instance.GuamStyleTournamentPoints())
				{
					preText = "<sprite=0>";
					if(message._source == CustomBigWin.Message.Source.BonusGame || SlotMachine.instance._model._isFreeSpinning)
					{
						textBox = skin._gemCreditText;
					}

					// For a normal win, the bonus gems for the last bet are shown and spewed. In
					// free spins they go to the free-spin balance, and onCountup gets a second
					// spew of the whole amount.
					if (message._source == CustomBigWin.Message.Source.Win)
					{
						double gems = TournamentDataManagerModel.GetBigWinPointsForBet(SlotMachine.instance._model._lastBetAmount);
						skin.ShowBonusGems("<sprite=0>" + gems.ToString("N0") + " Bonus Diamonds");
						if (SlotMachine.instance._model._isFreeSpinning)
						{
							SpewManager.instance.SpewTournamentPoints(gems, 0.3f, skin._gemPanel.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0, false, "<sprite=0>");
							
							// Start the point spewing when both the points credit and the coins credit animation complete.
							onCountup += () =>
							{
								SpewManager.instance.SpewTournamentPoints(amount, 0.3f, skin._gemPanel.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0, false, "<sprite=0>");
							};
						}
						else
						{
							SpewManager.instance.SpewTournamentPoints(gems, 0.3f, skin._gemPanel.transform);
						}
					}
				}
			}

			textBox.gameObject.SetActive(true);
			// Counts from 0 to the unconverted _totalPayout over stage2Time, not the converted
			// amount used for the ratio.
			AnimateScore(textBox, amount, stage2Time, 0, onCountup, preText);
		}
		else if (message._messageType == CustomBigWin.MessageType.Literal)
		{
			TextBoxProxy textBox = _customBigWin._messageBox;
			if (skin != null && skin._creditText != null)
			{
				textBox.text = string.Empty;
				textBox = skin._messageBox;
				textBox.gameObject.SetActive(true);
			}

			ShowMessage(textBox, message._text);
			
			// With rotator text set, the rotator is pointed at the skin's text boxes and started
			// with both texts and their display times (3s each by default).
			if (!string.IsNullOrEmpty(message._rotatorText) && _customBigWin._textRotator != null)
			{
				if (skin != null)
				{
					_customBigWin._textRotator._digitsOnly = skin._creditText;
					_customBigWin._textRotator._letters = skin._messageBox;
				}

				_customBigWin._textRotator.enabled = true;
				_customBigWin._textRotator.StartRotation(message._text, message._message1Time, message._rotatorText, message._message2Time);
			}
		}

		// The banner grows from a tenth to full size over 0.8s; outside lights mode the coroutine
		// waits for this.
		_currentBigWin.localScale = new Vector3(0.1f, 0.1f, 1);
		var expandTween = HOTween.To(_currentBigWin, 0.8f, new TweenParms().Prop("localScale", Vector3.one)
			.Ease(EaseType.Linear));

		if (!GameSettings.instance._isLights)
		{
			yield return StartCoroutine(expandTween.WaitForCompletion());
		}

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		// Win banners drop 342 units from where they are after a 1s delay. They then hide their
		// ornaments, title and rays, unless the banner was cleared meanwhile.
		if (message._source == CustomBigWin.Message.Source.Win && !GameSettings.instance._isLights)
		{
			HOTween.To(_currentBigWin, 0.5f, new TweenParms().Prop("position", new Vector3(0, -342, 0), true)
				.Ease(EaseType.EaseOutCirc).Delay(1)
				.OnComplete(delegate ()
				{
					if (_currentBigWin == null)
					{
						return;
					}

					BigWinTextOrnamentAnimator[] anims = _currentBigWin.GetComponentsInChildren<BigWinTextOrnamentAnimator>();
					for (int i = 0; i < anims.Length; i++)
					{
						anims[i].Hide();
					}

					BigWinTextTitle title = _currentBigWin.GetComponentInChildren<BigWinTextTitle>();
					if (title != null)
					{
						title.Hide();
					}

					if (_customBigWin._fxRays != null)
					{
						_customBigWin._fxRays.Stop();
					}
				}));
		}

        // Coins
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp &&
			!(TournamentDataManager.instance.GuamStyleTournamentPoints() && (SlotMachine.instance._model._isFreeSpinning || SlotMachine.instance._inBonusGame)))
		{
			// Coins fall only for count-up messages, and not when Guam-style points are on during
			// free spins or a bonus game.
			StartCoins(SlotMachine.instance._inBonusGame);
        }

		// Slide down in front of reels.
		var slideDownTween = HOTween.To(_currentBigWin, stage1Time, new TweenParms().Prop("position", slowStartPos)
			.Ease(EaseType.Linear));
		// Clicks are accepted only after this 0.2s slide.
		yield return StartCoroutine(slideDownTween.WaitForCompletion());

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		// CustomBigWinOnClick or DelayedUserClick sets _userClicked; yield return 1 waits one
		// frame, as null would.
		_isWaitingForInput = true;
		while (!_userClicked)
		{
			if (_currentBigWin == null)
			{
				FinalizeCustomBannerAnimation();
				yield break;
			}
			yield return 1;
		}

		// OnComplete clears _animatedTextTweener, so it is non-null only while the count-up runs.
		// A click during the count-up jumps it to the end, stops the credit meters' animations and
		// marks the banner interrupted.
		if (_animatedTextTweener != null)
		{
			_interrupted = true;

			CompleteScoreAnimation();

            CreditBalance.instanceLastWin.StopCreditsAnimation();
            CreditBalance.instanceTotalCredits.StopCreditsAnimation();
            CreditBalance.instanceFreeSpin.StopCreditsAnimation();
		}

		if (OnUserClicked != null)
		{
			OnUserClicked();
		}
		// Reset so the first click cannot also satisfy the second wait.
		_userClicked = false;

		_isWaitingForInput = false;
		// Clicks during this pause are dropped because _isWaitingForInput is false.
		yield return new WaitForSeconds(stage3Time);

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		_isWaitingForInput = true;
		// Only an interrupted banner needs a second click; one whose count-up already finished
		// hides after the pause.
		if (_interrupted)
		{
			while (!_userClicked)
			{
				if (_currentBigWin == null)
				{
					FinalizeCustomBannerAnimation();
					yield break;
				}
				yield return 1;
			}
		}

		if (_customBigWin._fxRays != null)
		{
			_customBigWin._fxRays.Stop();
		}

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		// Hide
		var scaleDownTween = HOTween.To(_currentBigWin, stage4Time, new TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f))
			.Ease(EaseType.Linear));

		if (_customBigWinSkin._useFader)
		{
			HOTween.To(_customBigWin._fader, stage4Time, new TweenParms().Prop("color", new Color(0, 0, 0, 0))
				.Ease(EaseType.Linear));
		}

		// Shrinks to a tenth while the fader goes transparent.
		yield return StartCoroutine(scaleDownTween.WaitForCompletion());

		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		// Normal end: the banner is hidden and released before the shared cleanup.
		_userClicked = false;
		_currentBigWin.gameObject.SetActive(false);
		_currentBigWin = null;

		FinalizeCustomBannerAnimation();
	}

	/// <summary>
	/// Shared exit for every path out of a banner: resets light, rays, sound, coins and flow flags,
	/// settles tournament points and raises OnHide. It can run twice for one banner when
	/// HideBigWinMessageCor already called it. The given-points check in FinishTournamentPoints
	/// keeps the second call from giving points again.
	/// </summary>
	private void FinalizeCustomBannerAnimation()
	{
		if (_coinsLight != null)
		{
			_coinsLight.enabled = false;
		}
		if (_customBigWin._fxRays != null)
		{
			_customBigWin._fxRays.gameObject.SetActive(false);
		}
		if (_bigWinSound != null && _bigWinSound.isPlaying)
		{
			AudioPlayer.instance.FadeAudioSource(_bigWinSound, 0.5f);
			_bigWinSound = null;
		}
		StopCoins();
		foreach (BigWinCoin coin in _coins)
		{
			coin.gameObject.SetActive(false);
		}
		foreach (Tweener t in _coinsTweeners)
		{
			t.Kill();
		}
		_coinsTweeners.Clear();
		_isBlockingFlow = false;
		_isWaitingForInput = false;
		_userClicked = false;

		FinishTournamentPoints();

		if (OnHide != null)
		{
			OnHide();
		}
	}

	/// <summary>
	/// A click counts only while the coroutine waits for one, and clearing the flag at once makes
	/// each click count once.
	/// </summary>
	public void CustomBigWinOnClick()
	{
		if (_isWaitingForInput)
		{
			_isWaitingForInput = false;
			_userClicked = true;
		}
	}

	/// <summary>
	/// Acts as a click 2s after the count-up ends; it does not check _isWaitingForInput.
	/// </summary>
	private IEnumerator DelayedUserClick()
	{
		yield return new WaitForSeconds(2);
		
		_userClicked = true;
		_delayedUserClick = null;
	}

	/// <summary>
	/// Supplies label lookup, fader use and the generic clone; it must be set before a banner is
	/// shown.
	/// </summary>
	public BigWinTextSkin _customBigWinSkin;
	public void SetCustomBigWinSkin(BigWinTextSkin skin)
	{
		_customBigWinSkin = skin;
	}

	//
	// Coins
	//
	public GameObject _coinsRainPrefab;
	public Transform _coinsRain;
	/// <summary>
	/// With a loaded rain prefab, one rain object is spawned at the banner's x and, in bonus games
	/// or classic mode, put on the FSW sorting layer. Otherwise the pooled coins are used.
	/// </summary>
	private void StartCoins(bool inBonusGame)
	{
		if (_coinsRainPrefab)
        {
            _coinsRain = (Instantiate(_coinsRainPrefab) as GameObject).transform;
			_coinsRain.position = new Vector3(_currentBigWin.position.x, 0f, 0f);
			if (inBonusGame || GameSettings.instance._isClassic)
			{
				UITools.SetSortingLayer("FSW", _coinsRain.gameObject);
			}
        }
        else
        {
            if (_coinsLight != null)
            {
                _coinsLight.enabled = true;
            }

			// Left, above the screen in coins camera space.
			Vector3 p1 = _bigTextCamera.ViewportToWorldPoint(new Vector3(-0.2f, 1.5f, 620));

			// Right, above the screen in coins camera space. z receives the same value as above because it's the only way it works.
			Vector3 p2 = _bigTextCamera.ViewportToWorldPoint(new Vector3(1.2f, 1.5f, 620));

			foreach (BigWinCoin coin in _coins)
			{
				coin.gameObject.SetActive(true);

				// Each coin starts at a random x between the two points; both points use viewport
				// height 1.5, half a screen above the top.
				coin._t.position = new Vector3(UnityEngine.Random.Range(p1.x, p2.x), UnityEngine.Random.Range(p1.y, p2.y), p1.z);

				// Each coin falls 2000 units relative to its start over 1s while spinning, after a
				// random 0 to 1s delay, and repeats forever until killed.
				Tweener t = HOTween.To(coin._t, 1.0f, new TweenParms().Prop("position", new Vector3(0, -2000, 0), true)
					.Prop("localRotation", new PlugQuaternion(new Vector3(1000, UnityEngine.Random.Range(-720f, 720f), 90), EaseType.Linear, true))
					.Delay(UnityEngine.Random.Range(0, 1.0f))
					.Ease(EaseType.Linear).Loops(-1));
				_coinsTweeners.Add(t);

				// Random.Range with int bounds excludes 4 and yields 0 to 3, so values 2 and 3,
				// about half the coins, play their animation.
				if (UnityEngine.Random.Range(0, 4) > 1)
				{
					coin.PlayAnimation(UnityEngine.Random.Range(0, 4.0f));
				}
			}
		}
	}

	/// <summary>
	/// Destroys the rain object if there is one; otherwise hides the pooled coins and kills their
	/// loops.
	/// </summary>
	private void StopCoins()
	{
		if (_coinsRain != null)
		{
			Destroy(_coinsRain.gameObject);
		}
		else
		{
			foreach (BigWinCoin coin in _coins)
			{
				coin.gameObject.SetActive(false);
			}
			foreach (Tweener t in _coinsTweeners)
			{
				t.Kill();
			}
			_coinsTweeners.Clear();
		}
	}

	/// <summary>
	/// HOTween finds this property through its name string in AnimateScore, so renaming it breaks
	/// the count-up.
	/// </summary>
	public float _currentTextAmount { get; set; }

	private void ShowMessage(TextBoxProxy label, String val)
	{
		label.text = val;
	}

	TextBoxProxy _animatedText;
	string _preText;
	Tweener _animatedTextTweener;
	/// <summary>
	/// Sets the label to "0", resets points given and kills an unfinished earlier count-up. It then
	/// tweens _currentTextAmount to winAmount with EaseInQuad, so the count starts slow and speeds
	/// up. On completion the tweener field is cleared before onComplete and OnStopScoreAnimation
	/// run.
	/// </summary>
	void AnimateScore(TextBoxProxy label, double winAmount, float animationTime, float delay, Action onComplete = null, string preText = "")
	{
		_animatedText = label;
		if (_animatedText != null)
		{
			_animatedText.text = "0";
		}

		if (_animatedTextTweener != null && !_animatedTextTweener.isComplete)
		{
			_animatedTextTweener.Kill();
		}
		_currentTextAmount = 0;
		_preText = preText;
		_tournamentPointsGiven = 0;

		_animatedTextTweener = HOTween.To(this, animationTime, new TweenParms().Prop("_currentTextAmount", winAmount)
			.Delay(delay).Ease(EaseType.EaseInQuad)
			.OnUpdate(CurrentTextUpdate)
			.OnComplete(delegate ()
			{
				_animatedTextTweener = null;

				if (onComplete != null)
				{
					onComplete();
				}

				if (OnStopScoreAnimation != null)
				{
					OnStopScoreAnimation();
				}
			}));
	}

	private void CompleteScoreAnimation()
	{
		if (_animatedTextTweener != null)
		{
			_animatedTextTweener.Complete();
		}
	}

	double _tournamentPointsGiven;
	double _tournamentPointsTotal;
	/// <summary>
	/// Redraws on each tween update with N0 formatting after the prefix; e.g. 12345.6 shows as
	/// 12,346 where the culture groups with commas.
	/// </summary>
	void CurrentTextUpdate()
	{
		if (_animatedText != null)
		{
			_animatedText.text = _preText + _currentTextAmount.ToString("N0");
		}

		if (_tournamentPointsTotal > 0.0)
		{
			UpdateTournamentPoints();
		}
	}

	/// <summary>
	/// Gives the whole total at once, but only when nothing was given during the count-up. Free
	/// spins send it to the free-spin balance; otherwise it is added to the model and spewed from
	/// the amount text.
	/// </summary>
	void FinishTournamentPoints()
	{
		// Give the player the remainder of the bonus points if there are any
		if (_tournamentPointsGiven == 0 && _tournamentPointsTotal > 0.0)
		{
			_tournamentPointsGiven = _tournamentPointsTotal;
			if (SlotMachine.instance._model._isFreeSpinning)
			{
				SpewManager.instance.SpewTournamentPoints(_tournamentPointsTotal, 0.3f, _animatedText.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0, false, "<sprite=0>");
			}
			else
			{
				TournamentDataManager.instance.AddPointsToModel(_tournamentPointsTotal, false);
				SpewManager.instance.SpewTournamentPoints(_tournamentPointsTotal, 0.6f, _animatedText.transform, null, null, null, 0, false, string.Empty);
			}
		}
	}

	/// <summary>
	/// Gives points in quarters as the count-up advances; a step is due once the elapsed fraction
	/// reaches the fraction already given. With a total of 100, the first update (0 &gt;= 0) gives
	/// 25, then 25 more at 25%, 50% and 75%. At the exact end any remainder is given, and each step
	/// is capped so the sum never exceeds the total.
	/// </summary>
	void UpdateTournamentPoints()
	{
		if(_numberTournamentPointSpews == 1)
		{
			// We want to spew once at free spins summary
			return;
		}
		int numberSpews = 4;

		if (_animatedTextTweener.position / _animatedTextTweener.fullDuration >= _tournamentPointsGiven/_tournamentPointsTotal)
		{
			double amtToGiveNow = 0;
			if(_animatedTextTweener.position == _animatedTextTweener.fullDuration)
			{
				amtToGiveNow = _tournamentPointsTotal - _tournamentPointsGiven;
			}
			else
			{
				amtToGiveNow = _tournamentPointsTotal / numberSpews;
			}

			if (_tournamentPointsGiven + amtToGiveNow > _tournamentPointsTotal)
			{
				amtToGiveNow = _tournamentPointsTotal - _tournamentPointsGiven;
			}
			if (amtToGiveNow > 0)
			{
				_tournamentPointsGiven += amtToGiveNow;
				if (SlotMachine.instance._model._isFreeSpinning)
				{
					SpewManager.instance.SpewTournamentPoints(amtToGiveNow, 0.3f, _animatedText.transform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0, false, "<sprite=0>");
				}
				else
				{
					TournamentDataManager.instance.AddPointsToModel(amtToGiveNow, false);
					SpewManager.instance.SpewTournamentPoints(amtToGiveNow, 0.3f, _animatedText.transform, null, null, null, 0, false, string.Empty);
				}
			}
		}
	}
}
