/*
 * Runs the lobby's top bar. It places the credit balance for lobby, game or tournament views,
 * slides the top section between shown and hidden, and forwards button presses to UiManager. Awake
 * hides the debug buttons, removes the dev-mode text and starts DelayedStart, which destroys the
 * debug buttons once DataPersister has loaded. Awake also waits for the canvas auto-scaler before
 * recording the shown position. Start wires the support badge and the buy-button animations: slot
 * 0 is the idle animation, and later slots play at random after a spin that pays nothing. Canvases
 * can be raised to a top sorting layer and later restored from saved values.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using System.Collections;

public class LobbyTopBar : MonoBehaviour
{
	public UIComponent _mainScreenTop;
	public tk2dFcButtonWrapper[] _buttons;
	public tk2dFcButtonWrapper _backButton;
	public tk2dFcButtonWrapper _quitButton;
	
	public Transform _coinBankFlyTarget;
	public Transform _addCreditsButton;
	public Transform _optionsButton;
	public Transform _infoButton;
	public Transform _paytableButton;
	public Transform _collectionButton;
	public Transform _vipButton;
	public NotificationBadge _notifBadge;
	public tk2dSlicedSprite _background;
	public RelativePosition _bgRP;
	public SizedObject _bgSO;
	
	public Transform _creditBalanceLobbyPos;
	public Transform _creditBalanceGamePos;
	public Transform _creditBalanceTournamentPos;
	public CreditBalance _creditBalance;

	public Canvas _creditBalanceCanvas;
	
	public Transform _coinHitFxPos;
	
	public Canvas _keyManagerCanvas;
	
	public GameObject _debugPrizeWheelButton;
	public GameObject _debugTournamentButton;

	public tk2dTextMesh _devModeText;

	public Transform[] 		_uiSlots;

	public KeyManager 		_keyManager;
	public KeyManagerUI 	_keyManagerUI;

	/// <summary>
	/// Index 0 is the idle animation shown by default; indices 1 and up are alternates that
	/// StartNextAnimationCor picks from.
	/// </summary>
	public SkeletonAnimation[] _buyButtonAnimations;
	bool _buyButtonAnimationIsPlaying = false;
	/// <summary>
	/// Time the last alternate began, used by OnMachinePayout to allow at most one start per
	/// second.
	/// </summary>
	float _buyButtonAnimationLastPlayTime;
	public float _animDelay;
	int _animIndex;

	public static LobbyTopBar instance;

	private void Awake()
	{
		instance = this;
		if (_debugPrizeWheelButton != null)
			_debugPrizeWheelButton.SetActive(false);

		if (_debugTournamentButton != null)
			_debugTournamentButton.SetActive(false);

		if (_bgSO != null)
		{
			_bgSO._customModifiers = new Vector2(1F, 0.0F);
		}

		if (_bgRP != null)
		{
			_bgRP.UpdateValues();
		}
		// Deactivated, destroyed and nulled here, so _devModeText must not be used after Awake.
		_devModeText.gameObject.SetActive(false);
		Destroy (_devModeText.gameObject);
		_devModeText = null;

		StartCoroutine(DelayedStart());

		// _shownPos is only valid after the scaler reports initialization; Show or Hide before
		// then work from a zero position.
		GetComponent<uGUICanvasAutoScaler> ()._onInitialized += OnInitialize;
		// _canvasList is created here, so MoveCanvasToTop and RestoreCanvas need Awake to have run
		// first.
		_canvasList = new Dictionary<Canvas, CanvasValues> ();
	}

	Vector3 _shownPos;

	void OnInitialize () {
		_shownPos = _mainScreenTop.transform.position;
		GetComponent<uGUICanvasAutoScaler> ()._onInitialized -= OnInitialize;
	}

	IEnumerator DelayedStart()
	{
		// Polls every frame until persisted data has loaded.
		while (DataPersister.instance == null || !DataPersister.instance._loadedData)
		{
			yield return 1;
		}

		// Once these are destroyed they compare equal to null, so later EnableDebugButtons calls
		// skip them.
		Destroy (_debugPrizeWheelButton);
		Destroy (_debugTournamentButton);

		if (_keyManager != null) {

			_keyManager.DelayedStart();
		}
	}

	private void Start()
	{
		_backButton.Show(false, 0.0f);
		if ( _quitButton != null )
			_quitButton.Show(false, 0.0f);

		MoveCreditBalanceToLobbyPos();

		if(_notifBadge != null)
		{
			_notifBadge.gameObject.SetActive(true);
			// Later notification counts from FCHelpshift update the badge directly through this
			// subscription.
			FCHelpshift.instance._onGetNotificationCount += _notifBadge.SetBadgeNumber;
			UpdateCustomerSupportBadgeCount();
		}

		InitBuyButtonAnimations();
	}
	
	private void InitBuyButtonAnimations()
	{
		int numOfAnimations = _buyButtonAnimations.Length;
		if (numOfAnimations > 0)
		{
			// Starts at 1, leaving the idle animation alone. Each alternate is hidden and its
			// Complete event sends control back to StopButtonAnimation.
			for (int i = 1; i < numOfAnimations; ++i)
			{
				var animation = _buyButtonAnimations[i];
				if (animation.rendered)
				{
					animation.gameObject.SetActive(false);
					animation.state.Complete += StopButtonAnimation;
				}
				else
				{
					// If the skeleton has not rendered yet, the same setup waits for its
					// OnRendered callback.
					animation.OnRendered += delegate(SkeletonRenderer skeletonRenderer)
					{
						skeletonRenderer.gameObject.SetActive(false);
						((SkeletonAnimation)skeletonRenderer).state.Complete += StopButtonAnimation;
					};
				}
			}
		}
	}

	public void AddSlotMachineCallbacks()
	{
		SlotMachine slotMachine = SlotMachine.instance;
		slotMachine.OnPayout += OnMachinePayout;
	}

	private void OnMachinePayout()
	{
		SlotMachine slotMachine = SlotMachine.instance;
		SpinResultSummary model = slotMachine._model._currentSpinResultSummary;
		// Only a spin with zero total payout can trigger an alternate animation.
		if (Mathf.Approximately((float)model._totalPayout, 0))
		{
			double balance = CreditBalance.instanceTotalCredits._actualCredits;
			// Balance expressed in bets; the more bets the player can afford, the lower the
			// chance. A balance of 2,000 at a bet of 100 gives 20, which falls in the >= 10 band
			// for a 25% chance.
			double multiplier = balance/slotMachine._model.GetBetAmount();
			float percent = 0;
			if (multiplier >= 100)
				percent = 0.05f;
			else if (multiplier >= 50)
				percent = 0.1f;
			else if (multiplier >= 10)
				percent = 0.25f;
			else
				percent = 0.5f;

			float rand = UnityEngine.Random.value;
			// Besides the random roll, more than 1 s must have passed since the last alternate
			// started.
			if (rand <= percent && (Time.time - _buyButtonAnimationLastPlayTime) > 1.0f)
				StartNextAnimation();
		}
	}
	
	private void StartNextAnimation()
	{
		StartCoroutine(StartNextAnimationCor());	
	}

	private IEnumerator StartNextAnimationCor()
	{
		if (!_buyButtonAnimationIsPlaying)
		{
			// Waits 1 s after the non-paying spin before swapping in the alternate.
			yield return new WaitForSeconds(1.0F);
			if (_buyButtonAnimations.Length > 0)
			{
				// The int overload excludes the maximum, so the idle index 0 is never picked; with
				// 4 animations the result is 1, 2 or 3.
				_animIndex = UnityEngine.Random.Range(1, _buyButtonAnimations.Length);
				_buyButtonAnimations[_animIndex].gameObject.SetActive(true);
				_buyButtonAnimations[0].gameObject.SetActive(false);
				_buyButtonAnimationIsPlaying = true;
				_buyButtonAnimationLastPlayTime = Time.time;
			}
		}
	}
	
	/// <summary>
	/// Hooked to each alternate's Complete event. It leaves only the idle animation at index 0
	/// active and clears the playing flag so another alternate can start.
	/// </summary>
	private void StopButtonAnimation(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		for (int i = 0; i < _buyButtonAnimations.Length; ++i)
		{
			_buyButtonAnimations[i].gameObject.SetActive(i == 0);
		}
		_buyButtonAnimationIsPlaying = false;
	}
	
	public void UpdateCustomerSupportBadgeCount()
	{
		if (_notifBadge != null)
		{
			// Shows the count returned by the call with false, then makes a second call with true
			// whose return value is discarded.
			_notifBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(false));
			FCHelpshift.instance._support.getNotificationCount(true);
		}
	}
	
	/// <summary>
	/// immediately is forwarded to the credit balance move; SetupForLobby does not pass its
	/// parameter on and always moves at once.
	/// </summary>
	public void SetupForSlots(bool immediately = true)
	{
		_backButton.Show(false, 0.0f);
		MoveCreditBalanceToGamePos(immediately);
	}
	
	public void SetupForLobby(bool immediately = true)
	{
		_backButton.Show(false, 0.0f);
		MoveCreditBalanceToLobbyPos ();
	}

	public void Show(bool immediately = false)
	{
		MoveGameObjectToPos(_mainScreenTop.transform, _shownPos, immediately, _showOrHideAnimTime);
	}

	public float _hideOffset = 100.0F;
	public float _showOrHideAnimTime = 0.7F;

	public void Hide(bool immediately = false)
	{
		// The hidden position is _hideOffset above the shown one in world y; shown y 5 with offset
		// 100 gives 105.
		Vector3 desiredPos = new Vector3(_shownPos.x, _shownPos.y + _hideOffset, _shownPos.z);
		MoveGameObjectToPos(_mainScreenTop.transform, desiredPos, immediately, _showOrHideAnimTime);
	}
	
	public void SetupTournamentMode()
	{
		// Tweens only the scale, toward the tournament anchor's scale; the position is unchanged.
		HOTween.To(_creditBalance.transform, 0.4f, new TweenParms()
		           .Prop("localScale", _creditBalanceTournamentPos.localScale)
		           .Ease(EaseType.Linear));

		if (_collectionButton != null)
		{
			_collectionButton.gameObject.SetActive(false);
		}
	}

	public void EndTournamentMode()
	{
		HOTween.To(_creditBalance.transform, 0.2F, new TweenParms()
		           .Prop("localScale", new Vector3(1, 1, 1))
		           .Ease(EaseType.Linear));

		if (_infoButton != null)
		{
			_infoButton.gameObject.SetActive(false);
		}
	}

	public bool _aboveBlack;

	/// <summary>
	/// The flag check makes repeated calls with the same value no-ops, so the z shifts of -950 and
	/// +950 always come in pairs and cancel out. Moving above also hides the options button and
	/// moving back shows it.
	/// </summary>
	public void MoveAboveBlack(bool aboveBlack, bool moveXp = true)
	{
		if (aboveBlack != _aboveBlack)
		{
			_aboveBlack = aboveBlack;
			transform.Translate(0, 0, aboveBlack ? -950F : 950F);

			_optionsButton.gameObject.SetActive(!_aboveBlack);

			// moveXp must match across a paired up/down call, or ExpManager is left 950 units off
			// on z.
			if (moveXp)
			{
				ExpManager.instance.transform.Translate(0, 0, aboveBlack ? -950F : 950F);
			}
			// Shifts _bgRP's stored position by the same z so it stays in step with the translated
			// transform.
			_bgRP._position += new Vector3(0, 0, aboveBlack ? -950F : 950F);
		}
	}
	
	public void MoveCreditBalanceToGamePos(bool immediately = true)
	{
		if (_creditBalanceGamePos != null)
		{
			MoveGameObjectToPos(_creditBalance.transform, _creditBalanceGamePos.position, immediately, 0.4F);
		}
	}
	
	public void MoveCreditBalanceToLobbyPos(bool immediately = true)
	{
		// In classic mode the credit balance is left where it is.
		if (GameSettings.instance._isClassic)
			return;
		MoveGameObjectToPos(_creditBalance.transform, _creditBalanceLobbyPos.position, immediately, 0.4f);
	}
	
	public void MoveCreditBalanceToTop()
	{
		MoveCanvasToTop(_creditBalanceCanvas);
	}
	
	public void RestoreCreditBalance()
	{
		RestoreCanvas(_creditBalanceCanvas);
	}

	public void MoveKeyManagerToTop()
	{
		MoveCanvasToTop(_keyManagerCanvas);
	}

	public void RestoreKeyManager()
	{
		RestoreCanvas (_keyManagerCanvas);
	}

	/// <summary>
	/// Original sorting settings of each canvas currently raised, keyed by canvas; an entry exists
	/// only between MoveCanvasToTop and RestoreCanvas.
	/// </summary>
	private Dictionary<Canvas, CanvasValues> _canvasList;

	public class CanvasValues
	{
		public CanvasValues(Canvas c)
		{
			_overrideSorting = c.overrideSorting;
			_sortingLayerName = c.sortingLayerName;
			_sortingOrder = c.sortingOrder;
		}

		public void RestoreCanvas(ref Canvas c)
		{
			c.overrideSorting = _overrideSorting;
			c.sortingLayerName = _sortingLayerName;
			c.sortingOrder = _sortingOrder;
		}

		private bool _overrideSorting;
		private string _sortingLayerName;
		private int _sortingOrder;
	}

	public void MoveCanvasToTop(Canvas c)
	{
		if (c != null)
		{
			// Saves values only on the first raise, so raising twice still restores the settings
			// from before the first.
			if (!_canvasList.ContainsKey(c))
			{
				_canvasList.Add(c, new CanvasValues(c));
			}
			c.overrideSorting = true;
			c.sortingLayerName = "FSW";
			c.sortingOrder = 200;
		}
	}

	public void RestoreCanvas(Canvas c)
	{
		if (c != null)
		{
			// A canvas that was never raised just has override sorting turned off.
			if (_canvasList.ContainsKey(c))
			{
				_canvasList[c].RestoreCanvas(ref c);
				_canvasList.Remove(c);
			}
			else
				c.overrideSorting = false;
		}
	}
	
	/// <summary>
	/// Sets the world position at once, or tweens it linearly over animationTime.
	/// </summary>
	private void MoveGameObjectToPos(Transform gameObject, Vector3 desiredPos, bool immediately = true, float animationTime = 0.4f)
	{
		if (immediately)
		{
			gameObject.position = desiredPos;
		}
		else
		{
			HOTween.To(gameObject, animationTime, new TweenParms()
				.Prop("position", desiredPos)
				.Ease(EaseType.Linear));
		}
	}
	
	private void ShowPaytable()
	{
		// Sets the static expand origin before showing, so the paytable window is told to expand
		// from the paytable button.
		FullScreenWindow._sExpandFromPosition = _paytableButton;
		UiManager.instance.ShowPaytable(PaytablePage.Layout.None, numPageSkips: 0, themeStart: false);
	}
	
	private void ShowVIPMainWindow()
	{
		UiManager.instance.ShowVIPMainWindow(null, FullScreenWindow.TransitionType.scale);
	}
	
	public void BackButtonPressed()
	{
		UiManager.instance.BackButtonPressed();
	}
	
	public void AddCreditsButton()
	{
		if (UiManager.instance != null)
			UiManager.instance.AddCreditsButton( _addCreditsButton, false ); 
	}
	
	public void OptionsButtonPressed()
	{
		UiManager.instance.OptionsButtonPressed();
	}
	
	public void VipButtonPressed(UnityEngine.UI.Button button)
	{
		UiManager.instance.ShowVIPMainWindow(button.transform);
	}
	
	public void QuitButtonPressed()
	{
		UiManager.instance.QuitButtonPressed();
	}
	
	public void EnableDebugButtons(bool status)
	{
		// Non-admins always get false, so the debug buttons are hidden whatever status was passed.
		if (!DataPersister.IsAdmin)
			status = false;

		if (_debugPrizeWheelButton != null)
		{
			_debugPrizeWheelButton.SetActive(status);
		}
		
		if (_debugTournamentButton != null)
		{
			_debugTournamentButton.SetActive(status);
		}

		ToggleDevModeText (status);
	}

	public void ToggleDevModeText (bool status)
	{

	}

	public void DebugTournamentButtonPressed()
	{
		TournamentDataManager.instance.LoadTournaments(false);
	}
	
	public void RunExpandAnimation(float duration = 0.5f)
	{
	}

	public void RunCollapseAnimation(float duration = 0.5f)
	{
	}
}
