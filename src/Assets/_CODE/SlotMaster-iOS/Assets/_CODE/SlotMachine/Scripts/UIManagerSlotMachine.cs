/*
 * Drives the slot machine's on-screen controls. It binds the UI anchors to the UI camera, applies
 * a theme's reel backgrounds and payline timing, and forwards spin, bet, max-bet, paytable and
 * buy-credits presses to UiManager. In Start it subscribes to SlotMachine events so the payout
 * label, the spin button text and the bet/free-spin panels follow spin start, payout, reels
 * stopped and free-spin start. When auto spin is allowed, holding the spin button runs a coroutine
 * that turns auto spin on after about one second, and releasing sooner turns it off. On machine
 * load it may start a tournament and load a progressive jackpot counter, which it destroys before
 * the machine is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UiManagerSlotMachine : MonoBehaviour
{
    public bool _slotMachineButtonStatus;
    public tk2dCameraAnchor[] _anchors;
    public Transform _reels;
    public tk2dFcButtonWrapper _spinButton;
    public Canvas _spinButtonCanvas;
    public TextBoxProxy _spinButtonText;
    public TextBoxProxy _spinButtonSubText;
    public TextBoxProxy _autospinLabel;
    public TextBoxProxy _freeSpinAmountText;

    public tk2dFcButtonWrapper[] _slotMachineButtons;
    public tk2dButton[] _reelBgButtons;
    public TextBoxProxy _xPaysY;
    public TextBoxProxy _youWonX;
    public string _textHighlightColor;
    public CanvasGroup _betArea;
    public CanvasGroup _freeSpinArea;
	/// <summary>
	/// Mirrors the last status passed to SetFreeSpinUiEnabled. OnReelsStopped reads it so the
	/// free-spin count stays on the spin button even after the count has dropped to zero.
	/// </summary>
	private bool _freeSpinAreaEnabled;

    public tk2dFcButtonWrapper _betPlus;
    public tk2dFcButtonWrapper _betMinus;
    public tk2dFcButtonWrapper _betCycle;
    public tk2dFcButtonWrapper _maxBet;
    public tk2dFcButtonWrapper _buyCredits;
    public tk2dFcButtonWrapper _payTable;
    
    /// <summary>
    /// Most button handlers set this before or after forwarding, so it names the last control the
    /// player used. It is runtime state, so it is hidden from the Inspector.
    /// </summary>
    [HideInInspector]
    public tk2dFcButtonWrapper _latestButtonPressed;
    public GameObject _betPlusFX;
    public GameObject _betMaxFX;
    public GameObject[] _reelsBackgrounds;

    public Transform _rootBet;
    public Transform _bottomBackground;
    
    public Transform[] _helpScreenHighlightedAreas;
    public tk2dButton[] _helpScreenButtons;

    public tk2dBaseSprite _reelsBgColored;
  
    /// <summary>
    /// Handle of the hold-timer coroutine started on spin button down. It is kept so a new press or
    /// a release can stop that coroutine.
    /// </summary>
    public IEnumerator _spinButtonCor;
    /// <summary>
    /// Handle of the delayed max-bet coroutine. A new confirmation stops it and starts it again, so
    /// only one is pending at a time.
    /// </summary>
    public IEnumerator _maxBetButtonCor;
    
    public Transform[] _uiSlots;
    
    public MessageBoxDialog _confirmMaxBetDialogPrefab;
    
    public TextBoxProxy _debugText;
    
    /// <summary>
    /// Hold time counted by the auto-fire coroutine in 0.1 steps. It is reset to 0 on each press.
    /// </summary>
    private float _spinButtonDownTime;
    
    public Transform _jackpotPos;
    /// <summary>
    /// Progressive jackpot counter loaded at runtime and parented under _jackpotPos.
    /// OnBeforeDisable destroys it and clears this field.
    /// </summary>
    private JackpotCounter _counter;

    public GameObject _uiRoot;
	public GameObject _uiFrontRoot;
    public GameObject _uiBehindRoot;

    public RectTransform _leftSideUi;
    public RectTransform _rightSideUi;

    public TMPro.TextMeshProUGUI _payoutBoxLabel;
    public GameObject _payoutBox;

    public const float PAYLINE_WIDTH = 30f;
    /// <summary>
    /// Once the counted hold time reaches this value, which takes about ten 0.1 s ticks, auto spin
    /// is switched on.
    /// </summary>
    private const float AUTO_SPIN_REQUIRED_BUTTON_TIME = 1f;
    public const float SIDEBAR_GAME_UI_WIDTH_WIDESCREEN = 0f;
    public const float SIDEBAR_GAME_UI_WIDTH = 146f;
    public const float WIDESCREEN_BOOST_BAR_WIDTH = 0f;
    public const float WIDESCREEN_SPIN_BAR_WIDTH = 350f;
    //Payout text strings
    private const string LAST_WIN = "Last Win";
    private const string WINNER_PAID = "Winner Paid"; 
    private const string TOTAL_WIN = "Total Free Game Win";

	/// <summary>
	/// LoadTheme invokes this with the theme id before it uploads tracking and applies the skin.
	/// </summary>
	public static Action<string> _onSlotMachinePlayed;

    /// <summary>
    /// Each reel either gets the theme's scrolling background skinned, shown and built, or has its
    /// background hidden. The big-win skin always comes from the footprint, while payline animation
    /// time and pulse count come from the theme, with fallbacks when the theme leaves them at zero.
    /// </summary>
    public void ApplySkin(SlotMachineThemeConfig theme, SlotMachine machine)
    {
        int numReels = machine._reels.Count;

        for(int i = 0; i < numReels; i++)
        {
            SlotReelDistance reel = machine._reels[i];

            // Every reel takes the same branch, so with at least one reel,
            // _shouldUseScrollingReelBg ends up true exactly when the theme supplies a reel
            // background.
            if(theme._config._reelBg != null)
            {
                machine._shouldUseScrollingReelBg = true;
                reel._bg.ApplySkin(theme._config._reelBg);
                reel._bg.Show();
                reel._bg.Create();
            }
            else
            {
                machine._shouldUseScrollingReelBg = false;
                reel._bg.Hide();
            }
        }
        BigWinText.instance.SetCustomBigWinSkin(GameSettings.instance._footprint.genericBigWin);
        // A zero animation time means the theme set none, so 1.25 s is used. Any nonzero theme
        // value is copied as is.
        if(theme._paylineAnimationTime != 0f)
		{
			SlotMachine._paylineAnimTime = theme._paylineAnimationTime;
		}
		else
		{
			SlotMachine._paylineAnimTime = 1.25f;
		}

        // A pulse count of 0 is raised to 1, so paylines pulse at least once. Other values pass
        // through unchanged.
        if(theme._paylineNumPulses == 0)
        {
            PaylineController.instance._NUM_PULSES = 1;
        }
        else
        {
            PaylineController.instance._NUM_PULSES = theme._paylineNumPulses;
        }
    }

    /// <summary>
    /// Points every tk2d anchor at the UI camera so the anchored elements lay out against it. The
    /// debug text always starts hidden.
    /// </summary>
    void Awake()
    {
        for(int i = 0; i < _anchors.Length; i++)
        {
            _anchors[i].AnchorCamera = CameraLocator.instance._ui;
        }

        if(_debugText != null)
        {
            _debugText.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Makes the spin button the origin of star effects and hooks the machine's events.
	/// SlotMachine.instance must already exist at this point.
	/// </summary>
	void Start()
	{
        ExpManager.instance._starSpewOrigin = _spinButton.transform;
        SlotMachine.instance.OnStartFreeSpins += OnStartFreeSpins;
		SlotMachine.instance.OnReelsStopped += OnReelsStopped;

		// Switches instantly to the bet controls: the bet area alpha becomes 1, the free-spin area
		// alpha becomes 0, and the spin button text resets to "SPIN!".
		SetFreeSpinUiEnabled(false, true);

		if (CreditBalance.instanceFreeSpin != null)
		{
			CreditBalance.instanceFreeSpin.Reset();
		}

        SlotMachine.instance.OnLoad += OnMachineLoad;
        SlotMachine.instance.OnBeforeDisable += OnBeforeDisable;
        SlotMachine.instance.OnSpinStart += OnSpinStart;
        SlotMachine.instance.OnPayout += OnPayout;
	}

    /// <summary>
    /// Shows the payout box and picks its label. While free spins remain it shows the free-game
    /// total. Otherwise a positive payout shows "Winner Paid", and a zero payout leaves whatever
    /// OnSpinStart set.
    /// </summary>
    private void OnPayout()
    {
        if(_payoutBox != null)
        {
            _payoutBox.SetActive(true);
        }

        if(_payoutBoxLabel != null)
        {
            int freeSpinsLeft = SlotMachine.instance._model._numFreeSpins;
            if(freeSpinsLeft > 0)
            {
                _payoutBoxLabel.text = TOTAL_WIN;
            }
            else if(SlotMachine.instance._lastSpinResultSummary._totalPayout > 0)
            {
                _payoutBoxLabel.text = WINNER_PAID;
            }
        }
    }

    /// <summary>
    /// Sets the label to "Last Win" at every spin. The exception is a free-spin run already under
    /// way (previous free-spin count nonzero), where it keeps showing the running total.
    /// </summary>
    private void OnSpinStart()
    {
        if(_payoutBoxLabel != null)
        {
            string textValue = LAST_WIN;
            if(SlotMachine.instance.IsFreeSpinning() &&
                SlotMachine.instance._prevNumFreeSpins != 0)
            {
                textValue = TOTAL_WIN;
            }
            _payoutBoxLabel.text = textValue;
        }

    }

    /// <summary>
    /// A tournament start is requested before the progressive check, so a progressive tournament
    /// started here still gets its counter.
    /// </summary>
    private void OnMachineLoad()
    {
        TournamentDataManager.instance.PotentiallyStartTournament();

        if (TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            SetupProgressiveCounter();
        }

        if (GameSettings.instance._isClassic)
        {
            // On widescreen tablets in classic mode, both side panels are moved 36 units toward
            // the centre.
            if (GameLoadingManager._tabletSlotMachine && Brain._widescreen)
            {
                if (_leftSideUi != null)
                {
                    _leftSideUi.anchoredPosition = new Vector2(36f, 0f);
                }

                if (_rightSideUi != null)
                {
                    _rightSideUi.anchoredPosition = new Vector2(-36f, 0f);
                }
            }
        }

        if (_uiRoot != null)
        {
            _uiRoot.SetActive(true);
        }

        // Every load returns instantly to the bet controls, clearing any free-spin display left
        // from a previous session.
        SetFreeSpinUiEnabled(false, true);

        if (_payoutBoxLabel != null)
        {
            _payoutBoxLabel.text = LAST_WIN;
        }
    }
    /// <summary>
    /// Destroying the counter makes the next SetupProgressiveCounter load a fresh one. The UI root
    /// hidden here is shown again by OnMachineLoad.
    /// </summary>
    private void OnBeforeDisable()
    {
        if (_counter != null)
        {
            Destroy(_counter.gameObject);
            _counter = null;
        }
        if (_uiRoot != null)
        {
            _uiRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Detaches these handlers from the machine singleton so it stops calling into this destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        SlotMachine.instance.OnStartFreeSpins -= OnStartFreeSpins;
        SlotMachine.instance.OnReelsStopped -= OnReelsStopped;
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnPayout -= OnPayout;
    }

    /// <summary>
    /// Clears the free-spin credit balance, then cross-fades over one second from the bet area to
    /// the free-spin area.
    /// </summary>
    private void OnStartFreeSpins(int obj)
    {
		CreditBalance.instanceFreeSpin.Reset();
		SetFreeSpinUiEnabled(true, false);

        if (_payoutBoxLabel != null)
        {
            _payoutBoxLabel.text = TOTAL_WIN;
        }
    }

    /// <summary>
    /// Runs after each spin while the free-spin panel is on or spins remain. A count of 1 shows "1"
    /// and "Free Spin Left", and a count of 3 shows "3" and "Free Spins Left". After the last free
    /// spin, 0 is shown with the plural until the panel is switched off.
    /// </summary>
    private void OnReelsStopped()
    {
		//free spins check
		var freeSpins = SlotMachine.instance._model._numFreeSpins;
		if (_freeSpinAreaEnabled || freeSpins > 0)
		{
			_spinButtonText.text = freeSpins.ToString();
			_spinButtonSubText.text = string.Format("Free Spin{0} Left", (freeSpins == 1 ? string.Empty : "s"));
			if(_freeSpinAmountText != null)
			{
				_freeSpinAmountText.text = string.Format("{0}",freeSpins.ToString());
			}
		}
        
    }

    /// <summary>
    /// Uses the same singular/plural rule as OnReelsStopped, for callers that set the count
    /// directly.
    /// </summary>
    public void SetSpinButtonText(int freeSpins)
    {
        _spinButtonSubText.text = string.Format("Free Spin{0} Left", (freeSpins == 1 ? string.Empty : "s"));
        _spinButtonText.text = freeSpins.ToString();
    }

    /// <summary>
    /// The running cross-fade between the bet area and the free-spin area.
    /// </summary>
    private DG.Tweening.Tweener _fadeTween;
    /// <summary>
    /// Free spins
    /// </summary>
    /// <param name="status"></param>
    public void SetFreeSpinUiEnabled(bool status, bool immediate = false)
	{
		_freeSpinAreaEnabled = status;
		if (!status)
		{
			//reset text
			if (_spinButtonText != null)
			{
				_spinButtonText.text = "SPIN!";
			}
			if (_spinButtonSubText!=null)
			{
				_spinButtonSubText.text = SlotMachine.instance.GetSpinButtonSubText();
			}
		}

        // An unfinished fade is killed first so two tweens never drive the same alphas against
        // each other.
        if(_fadeTween != null && !_fadeTween.IsComplete())
        {
            _fadeTween.Kill();
        }

        CanvasGroup fadeIn = status ? _freeSpinArea : _betArea;
        CanvasGroup fadeOut = status ? _betArea : _freeSpinArea;
        if(immediate)
        {
            if(fadeIn != null)
            {
                fadeIn.alpha = 1f;
            }
            if(fadeOut != null)
            {
                fadeOut.alpha = 0f;
            }
        }
        else
        {
            // The tween starts the outgoing group at 1 whatever its current alpha is. At the
            // halfway point, 0.5 s in, both groups are at 0.5.
            _fadeTween = DOVirtual.Float(0f, 1f, 1f, a =>
            {
                if(fadeOut != null)
                {
                    fadeOut.alpha = 1f-a;
                }
                if(fadeIn != null)
                {
                    fadeIn.alpha = a;
                }
            });
        }
	}

	/// <summary>
	/// Writes to the auto-spin label, not to the spin button's subtext, and does nothing when that
	/// label is unassigned.
	/// </summary>
	public void SetSpinSubText(string subText)
	{
		if (_autospinLabel != null)
		{
			_autospinLabel.text = subText;
		}
	}

    /// <summary>
    /// Stops the hold timer on release. A hold shorter than the required time turns auto spin off,
    /// so a quick tap cancels a running auto spin. A longer hold leaves auto spin on as the
    /// coroutine set it.
    /// </summary>
    public void Handle_spinButtonButtonUpEvent(BaseEventData data)
    {
        _latestButtonPressed = _spinButton;

        if (SlotMachine.instance._allowAutoSpin)
        {
            if (_spinButtonCor != null)
            {
                StopCoroutine(_spinButtonCor);
                _spinButtonCor = null;
            }

            if (_spinButtonDownTime < AUTO_SPIN_REQUIRED_BUTTON_TIME)
            {
                SlotMachine.instance.SetAutoSpin(false);
            }
        }
    }

    /// <summary>
    /// The reels spin on press itself. Then, if auto spin is allowed, any previous timer is stopped
    /// and counting restarts from zero.
    /// </summary>
    public void Handle_spinButtonButtonDownEvent()
    {
        _latestButtonPressed = _spinButton;
        UiManager.instance.SpinReels();

        if (SlotMachine.instance._allowAutoSpin)
        {
            if (_spinButtonCor != null)
            {
                StopCoroutine(_spinButtonCor);
                _spinButtonCor = null;
            }

            _spinButtonDownTime = 0;

            _spinButtonCor = Handle_spinButtonButtonAutoFireEvent();
            StartCoroutine(_spinButtonCor);
        }
    }

    /// <summary>
    /// Adds 0.1 before each check, so time is counted in ticks rather than measured. After about
    /// ten ticks the total reaches the threshold, auto spin is enabled and the loop ends.
    /// </summary>
    private IEnumerator Handle_spinButtonButtonAutoFireEvent()
    {
        while (true)
        {
            _spinButtonDownTime += 0.1f;

            if (_spinButtonDownTime >= AUTO_SPIN_REQUIRED_BUTTON_TIME)
            {
                SlotMachine.instance.SetAutoSpin(true);
                break;
            }

            yield return new WaitForSeconds(0.1f);    
        }
    }
    
    private void ButtonSpinReels()
	{
        UiManager.instance.SpinReels();
    }

	public void ButtonBetDecrease()
	{
		_latestButtonPressed = _betMinus;
		UiManager.instance.BetDecrease();
	}

	public void ButtonBetIncrease()
    {
        _latestButtonPressed = _betPlus;
        UiManager.instance.BetIncrease();
    }

	/// <summary>
	/// In classic mode, presses are ignored while the reels spin or while big-win text blocks the
	/// flow. The button is recorded only after the cycle has been forwarded.
	/// </summary>
	public void ButtonBetCycle()
	{
        if(GameSettings.instance._isClassic)
        {
            if(SlotMachine.instance._isSpinning)
            {
                return;
            }
            if(BigWinText.instance._isBlockingFlow)
            {
                return;
            }
        }

        UiManager.instance.BetCycle();
        _latestButtonPressed = _betCycle;
    }

	/// <summary>
	/// Tournament layouts apply only when the player can play in a tournament and the game is not
	/// classic. Within that case the progressive layout wins when a progressive tournament is
	/// active; otherwise no tournament layout is used.
	/// </summary>
	public void ButtonPaytable()
	{
		_latestButtonPressed = _payTable;
		var layout = TournamentDataManager.instance.CanPlayInTournament(true) && !GameSettings.instance._isClassic
						? TournamentDataManager.instance.ProgressiveTournamentActive()
							? PaytablePage.Layout.ProgressiveTournament
							: PaytablePage.Layout.Tournament
						: PaytablePage.Layout.None;
		UiManager.instance.ShowPaytable(layout, 0, false);
	}

	public void AddCreditsButton(Transform btn)
	{
		_latestButtonPressed = _buyCredits;
		UiManager.instance.AddCreditsButton(btn, false);
	}

	/// <summary>
	/// Uses the same classic-mode guards as bet cycle. When a confirm prefab exists and
	/// confirmation is enabled, a dialog opens, and "ok" starts the delayed max-bet spin. Otherwise
	/// max bet and spin happen at once.
	/// </summary>
	public void ButtonMaxBet()
	{
        if(GameSettings.instance._isClassic)
        {
            if(SlotMachine.instance._isSpinning)
            {
                return;
            }
            if(BigWinText.instance._isBlockingFlow)
            {
                return;
            }
        }

		_latestButtonPressed = _maxBet;
		if (_confirmMaxBetDialogPrefab != null && GameSettings.instance._confirmMaxBet)
		{
			if (!SlotMachine.instance.IsSpinningOrEndOfSpin) //if user raps max bet to quickly, it will try to open another one, but this will stop it.
			{
				MessageBoxDialog dialog = Instantiate<MessageBoxDialog>(_confirmMaxBetDialogPrefab);
				dialog._expandFromPosition = _maxBet.transform;
				dialog.SetData(string.Empty, "Confirm Max Bet", (s) =>
				{
					if (s=="ok")
					{
						if (_maxBetButtonCor != null)
						{
							StopCoroutine(_maxBetButtonCor);
							_maxBetButtonCor = null;
						}

						_maxBetButtonCor = MaxBetButtonCor();
						StartCoroutine(_maxBetButtonCor);
					}
				});

			}
		}
		else
		{
			UiManager.instance.BetMax();
			UiManager.instance.SpinReels();
		}
	}

    /// <summary>
    /// Waits half a second after confirmation, then sets the maximum bet and spins.
    /// </summary>
    IEnumerator MaxBetButtonCor()
    {
        yield return new WaitForSeconds(0.5f);
        UiManager.instance.BetMax();
        UiManager.instance.SpinReels();
    }

    /// <summary>
    /// Notifies listeners and uploads an enter_game play event with count 1 for the theme id before
    /// applying the skin.
    /// </summary>
    public void LoadTheme(SlotMachineThemeConfig theme)
    {
        SlotMachine machine = SlotMachine.instance;

        if(_onSlotMachinePlayed != null)
        {
            _onSlotMachinePlayed(theme._id);
        }

        TrackingEvent enterSlot = new TrackingEvent(TrackingEventCategory.play);
        enterSlot.sub2 = TrackingEventSub2.enter_game;
        enterSlot.sub3 = theme._id;
        enterSlot.cnt = 1;
        TrackingEngine.UploadEvent(enterSlot, true);

        ApplySkin(theme, machine);
    }

    /// <summary>
    /// Null entries in the array are skipped.
    /// </summary>
    public void ShowReelsBackgrounds()
    {
        foreach(GameObject bg in _reelsBackgrounds)
        {
            if(bg != null)
            {
                bg.SetActive(true);
            }
        }
    }

    public void HideReelsBackgrounds()
    {
        foreach(GameObject bg in _reelsBackgrounds)
        {
            if(bg != null)
            {
                bg.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the bet root and bottom background. ResetUIForFreeSpins shows both again.
    /// </summary>
    public void HideUIForFreeSpins()
    {
        if(_rootBet != null)
        {
            _rootBet.gameObject.SetActive(false);
        }
        if(_bottomBackground != null)
        {
            _bottomBackground.gameObject.SetActive(false);
        }
    }

    public void ResetUIForFreeSpins()
    {
        if(_rootBet != null)
        {
            _rootBet.gameObject.SetActive(true);
        }
        if(_bottomBackground != null)
        {
            _bottomBackground.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing when the footprint has no counter asset path. With no counter yet, an
    /// asynchronous load is requested; its callback destroys any counter that appeared in the
    /// meantime, parents the new one at _jackpotPos with zero offset, and registers it under the
    /// tournament key. An existing counter is only re-registered.
    /// </summary>
    public void SetupProgressiveCounter()
    {
		if(!string.IsNullOrEmpty(GameSettings.instance._footprint.slotsProgressiveCounter))
		{
	        if (_counter == null)
	        {
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.slotsProgressiveCounter, true, (GameObject go) => 
				{
					if (_counter != null)
					{
						Destroy(_counter.gameObject);
					}
					if (go != null)
					{
						_counter = go.GetComponent<JackpotCounter>();
						_counter.transform.SetParent(_jackpotPos, false);
						_counter.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
						JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, _counter);
					}
				}, (UnityEngine.Object asset) => 
				{
					//stop load if this is destroyed
					return (this != null && this.transform != null && this.gameObject != null && _jackpotPos != null);
				});
	        }
	        else
	        {
	            JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, _counter);
	        }
		}
    }
}
