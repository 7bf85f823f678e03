/*
 * Runs a board-game bonus beside the slot machine: each bonus the machine reports banks one roll,
 * and spending a roll slides this window open, rolls two dice for the player and one value for the
 * enemy, and walks both pieces around a ring of board locations. The square the player lands on
 * picks what follows: an extra roll, a treasure pick, a cannonball wheel or a pachinko game, or a
 * jackpot pick when the player lands on the enemy. The window then collapses. Several flags are
 * shared across tweens, coroutines and button handlers: `_isPlaying` blocks a new roll while a
 * sequence is running, `_inTransition` blocks the toggle button while the window is sliding, and
 * `_expanded` records the window's side. The cannonball count persists between rounds and is spent
 * by the jackpot pick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class PeterPanMiniGame : MonoBehaviour
{
	public BoardGameMoveLocation[] _moveLocations;
	public tk2dSprite _yourCharacter;
	public tk2dSprite _enemyCharacter;
	public Transform _dice1;
	public Transform _dice2;
	public Transform _diceRoot;
	public Transform _diceStart;
	public Transform _diceEnd;
	public ProgressivePickGame _treasureChestPick;
	public WheelSpinScreen _wheelSpinGame;
	public PachinkoGame _pachinkoGame;
	public ProgressivePickGame _pickX;
	public GameObject _gameBoardLegendSection;
	public GameObject _tripleSymbolSection;
	public TextBoxProxy _cannonballsAmount;
	public TextBoxProxy _cannonballsAmountExpanded;
	public TextBoxProxy _jackpot;
	public TextBoxProxy _jackpotExpanded;
	public tk2dButton _showButton;
	public Transform _showButtonArt;
	public tk2dButton _showButtonHuge;
	public Transform _textExtraMove;
	public TripleJackpotSymbolEffect _tripleSymbolEffect;
	public Transform _cannonballsBg;
	public Transform _jackpotPanelNormal;
	public Transform _jackpotPanelExpanded;	
	public AudioPlayer.SoundType _music;

	public static PeterPanMiniGame instance;	
	public float _characterMoveTime;
	public float _characterWaitTime;
	public float _expandedDistance;
	public bool _testMode;
	public bool _testJackpotGame;

	[HideInInspector]
	public BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES _dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.NOT_SET;
	[HideInInspector]
	public bool _expanded;
	[HideInInspector]
	public bool _isPlaying;

	private int _yourLocationIndex;
	private int _enemyLocationIndex;
	
	private Vector3 _windowInitialPosition;
	private Vector3 _windowExpandedPosition;

	private float _zPosition;

	private bool _inTransition;

	private const float SPIN_MODIFIER_FOR_BONUS_SPINS = 2.0f;

	/// <summary>
	/// Remaining spins whose payout is scaled by `_totalPayoutMultiplier`. Each spin handled by
	/// `OnPostProcessSpinResults` uses up one.
	/// </summary>
	public int _numModifiedPayoutSpins = 0;
	public float _totalPayoutMultiplier = 1.0f;

	private const int MAX_CANNON_BALLS = 12;

	/// <summary>
	/// Starts at 3 and is reset to 3 after each jackpot pick. Each pick in that game uses one ball,
	/// and the wheel game can add more.
	/// </summary>
	private int _numCannonBalls = 3;

	/// <summary>
	/// Rolls banked by `OnBonus` and not yet spent by `ExpandAndRoll`.
	/// </summary>
	private int _rollsWon;

	/// <summary>
	/// The current window-slide tween. It is killed before a new slide starts so that two position
	/// tweens never fight over the transform.
	/// </summary>
	Tweener _moveTween;

	private SlotMachine _slotMachine;
	/// <summary>
	/// Subscribes to the machine's events. This needs `SlotMachine.instance` to exist before this
	/// Awake runs. `OnDestroy` removes the same two handlers.
	/// </summary>
	private void Awake()
	{
		instance = this;
		_yourLocationIndex = 0;
		_enemyLocationIndex = 3;		
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnReelStop += OnReelStop;
		_slotMachine.ShouldStartMinigame += OnBonus;
	}
    private void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
		_slotMachine.ShouldStartMinigame -= OnBonus;
	}

	void Start()
	{
		// The resting position must be captured before `ShowToInitial` moves the window, because
		// that tween returns to this value.
		_windowInitialPosition = this.transform.position;
		_windowExpandedPosition = _windowInitialPosition + new Vector3(_expandedDistance, 0f, 0f);
		ShowToInitial();	

		// Both pieces keep the depth the player sprite was placed at, so board locations at other
		// depths don't change the draw order.
		_zPosition = _yourCharacter.transform.position.z;

		Vector3 firstPos;
		firstPos = _moveLocations[_yourLocationIndex].transform.position;
		firstPos.z = _zPosition;

		Vector3 secondPos;
		secondPos = _moveLocations[_enemyLocationIndex].transform.position;
		secondPos.z = _zPosition;

		_yourCharacter.transform.position = firstPos;
		_enemyCharacter.transform.position = secondPos;

		_numCannonBalls = 3;
		SetCannoballsAmountText(_numCannonBalls.ToString());

		_showButtonHuge.gameObject.SetActive(false);

		_diceRoot.gameObject.SetActive(false);
	}

	/// <summary>
	/// When the stopped reel shows a Hi_Bonus symbol, the triple-symbol effect plays. The effect is
	/// assigned to the machine lazily on first use. A theme mismatch is only logged, and processing
	/// continues.
	/// </summary>
	void OnReelStop(int reelId)
	{
		if(_slotMachine._themeConfig._bonusGameType != SlotMachineBonusGameType.PeterPan)
		{
			FC.Debug.LogError("Bad error");
		}

		int index = _slotMachine._symbolCollectionManager._model._reelSymbols[reelId].IndexOf(SymbolValue.Hi_Bonus);
		if(index >= 0)
		{
			if(_slotMachine._tripleJackpotEffect == null)
			{
				_slotMachine._tripleJackpotEffect = instance._tripleSymbolEffect;
			}

			_slotMachine._tripleJackpotEffect.Animate();
		}
	}

	/// <summary>
	/// Scales the payout of spins while the counter is above zero. Example: with a counter of 2 and
	/// a multiplier of 2.0, a payout of 50 becomes 100 and the counter drops to 1.
	/// </summary>
	void OnPostProcessSpinResults(ref List<PaylineResult> results, ref SpinResultSummary summary)
	{
		if(_numModifiedPayoutSpins > 0)
		{
			_numModifiedPayoutSpins--;
			summary._totalPayout *= _totalPayoutMultiplier;
		}
	}

	/// <summary>
	/// Adds spins to the existing count but overwrites the multiplier, so the latest call's
	/// multiplier applies to every spin still pending.
	/// </summary>
	void SetSpinModifier(int numSpins, float modifier)
	{
		_numModifiedPayoutSpins += numSpins;	
		_totalPayoutMultiplier = modifier;
	}


	// a bonus wins the board a roll
	bool OnBonus()
	{
		_rollsWon++;
		return true;
	}

	/// <summary>
	/// This is the entry point for a roll. It does nothing without a banked roll, during a running
	/// sequence, or while the machine is in a minigame. The dice roll starts only after the 0.5 s
	/// slide completes.
	/// </summary>
	public void ExpandAndRoll()
	{
		if(_rollsWon <= 0 || _isPlaying || _slotMachine._state == SlotMachine.State.MinigGame)
		{
			return;
		}
		_rollsWon--;
		_isPlaying = true;

		_expanded = true;
		_inTransition = true;

		_gameBoardLegendSection.gameObject.SetActive(true);
		_tripleSymbolSection.gameObject.SetActive(false);

		_showButton.gameObject.SetActive(false);
		_showButtonHuge.gameObject.SetActive(false);
		
		if(_moveTween != null)
		{
			_moveTween.Kill();
			_moveTween = null;
		}

		_moveTween = HOTween.To(this.transform, 0.5f, new TweenParms().Prop("position", _windowExpandedPosition).Ease(EaseType.EaseInOutQuad).OnComplete( delegate(TweenEvent p_callbackData)
																																				 {
																																					 _inTransition = false;

																																					 RollDiceAndMove();
																																				 }
																																			   ));

		AnimateJackpotPanel(_expanded);
	}

	/// <summary>
	/// Slides the window back to its resting position. `_expanded` becomes false and the show
	/// button reappears only when the tween completes, so the toggle stays locked by
	/// `_inTransition` until then.
	/// </summary>
	public void Collapse()
	{
		_inTransition = true;

		_gameBoardLegendSection.gameObject.SetActive(false);
		_tripleSymbolSection.gameObject.SetActive(true);

		if(_moveTween != null)
		{
			_moveTween.Kill();
			_moveTween = null;
		}
		
		_moveTween = HOTween.To(this.transform, 0.5f, new TweenParms().Prop("position", _windowInitialPosition).Ease(EaseType.EaseInOutQuad).OnComplete( delegate(TweenEvent p_callbackData)
																																				{
																																					_showButton.gameObject.SetActive(true);
																																					_expanded = false;
																																					_inTransition = false;

																																					AnimateJackpotPanel(_expanded);
																																				}
																																			  ));
	}

	/// <summary>
	/// The player's two dice are summed into one step count. The enemy's value is drawn separately
	/// and is never shown on the dice.
	/// </summary>
	private void RollDiceAndMove()
	{
		int roll = (int)Brain.instance._rnd.Range(1, 6);
		int roll2 = (int)Brain.instance._rnd.Range(1, 6);

		int enemyRoll = (int)Brain.instance._rnd.Range(1, 8);

		StartCoroutine(RollDice(roll, roll2, enemyRoll));
	}

	/// <summary>
	/// The dice appear at `_diceStart`, grow from zero scale, spin with relative rotations, settle
	/// on the faces for the rolled values, and then move to `_diceEnd`. Only `_dice1`'s tweens are
	/// awaited. `_dice2` runs in parallel with the same duration, so both finish together.
	/// </summary>
	IEnumerator RollDice(int roll, int roll2, int enemyRoll)
	{
		_diceRoot.gameObject.SetActive(true);

		_diceRoot.position = _diceStart.position;
		_diceRoot.localScale = Vector3.zero;

		Tweener sTween = HOTween.To(_diceRoot, 0.5f, new TweenParms().Prop("localScale", new Vector3(10f, 10f, 10f)).Ease(EaseType.EaseOutBack));
		yield return StartCoroutine(sTween.WaitForCompletion());

		Tweener rrTween = HOTween.To(_dice1, 0.5f, new TweenParms().Prop("rotation", Quaternion.Euler(UnityEngine.Random.Range(3000,4500), 
		                                                                      								UnityEngine.Random.Range(3000,4500), 
																											UnityEngine.Random.Range(-3000,4500)), true)
			                                                           .Ease(EaseType.Linear));

		HOTween.To(_dice2, 0.5f, new TweenParms().Prop("rotation", Quaternion.Euler(UnityEngine.Random.Range(5000,4500), 
		                                                                      		UnityEngine.Random.Range(6000,4500), 
																				    UnityEngine.Random.Range(-8000,4500)), true)
			                                                           .Ease(EaseType.Linear));

		yield return StartCoroutine(rrTween.WaitForCompletion());

		Vector3 finalAngle = RotationForRoll(roll);
		Vector3 finalAngle2 = RotationForRoll(roll2);

		Tweener rTween = HOTween.To(_dice1, 0.5f, new TweenParms().Prop("rotation", Quaternion.Euler(finalAngle.x, finalAngle.y, finalAngle.z)).Ease(EaseType.EaseOutBack));
		HOTween.To(_dice2, 0.5f, new TweenParms().Prop("rotation", Quaternion.Euler(finalAngle2.x, finalAngle2.y, finalAngle2.z)).Ease(EaseType.EaseOutBack));


		yield return StartCoroutine(rTween.WaitForCompletion());

		Tweener mTween = HOTween.To(_diceRoot, 0.5f, new TweenParms().Prop("position", _diceEnd.position));
		yield return StartCoroutine(mTween.WaitForCompletion());

		StartCoroutine(MoveCharactersCor(roll + roll2, enemyRoll));
	}

	/// <summary>
	/// Positions the character at the target location but keeps `_zPosition` as its depth. The
	/// tween is fired and not awaited, and the caller paces the steps.
	/// </summary>
	void MoveCharacter(tk2dSprite character, Transform endLocation, float time)
	{
		Vector3 pos;
		pos = endLocation.transform.position;
		pos.z = _zPosition;

		HOTween.To(character.transform, time, new TweenParms().Prop("position", pos).Ease(EaseType.EaseOutSine));
	}

	/// <summary>
	/// The enemy moves all of its steps first, and then the player moves. Each step advances one
	/// location and waits `_characterMoveTime + _characterWaitTime`. Indices wrap modulo the number
	/// of locations. For example, with 16 locations, index 15 plus one step is 0. This needs at
	/// least one location.
	/// </summary>
	IEnumerator MoveCharactersCor(int playerDistance, int enemyDistance)
	{
		while(enemyDistance > 0)
		{
			if(enemyDistance > 0)
			{
				enemyDistance--;
				_enemyLocationIndex = (_enemyLocationIndex + 1) % _moveLocations.Length;
				MoveCharacter(_enemyCharacter, _moveLocations[_enemyLocationIndex].transform, _characterMoveTime);
			}

			yield return new WaitForSeconds(_characterMoveTime + _characterWaitTime);
		}

		while(playerDistance > 0)
		{
			if(playerDistance > 0)
			{
				playerDistance--;
				_yourLocationIndex = (_yourLocationIndex + 1) % _moveLocations.Length;
				MoveCharacter(_yourCharacter, _moveLocations[_yourLocationIndex].transform, _characterMoveTime);
			}

			yield return new WaitForSeconds(_characterMoveTime + _characterWaitTime);
		}

		Tweener sTween = HOTween.To(_diceRoot, 0.2f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.Linear));
		yield return StartCoroutine(sTween.WaitForCompletion());

		_diceRoot.gameObject.SetActive(false);

		// Landing on the enemy's square, or the test flag, leads to the jackpot pick branch.
		// Otherwise the square type decides the outcome.
		if(_yourLocationIndex != _enemyLocationIndex && !_testJackpotGame)
		{			
			BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES tp = _moveLocations[_yourLocationIndex]._type;

			if(_dbgForceType != BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.NOT_SET)
			{
				tp = _dbgForceType;
				_dbgForceType = BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.NOT_SET;
			}

			switch(tp)
			{
				// An extra move plays a pop-in text and then rolls again without clearing
				// `_isPlaying` or collapsing. `yield break` skips the `Hide` at the end, so the
				// new roll continues the same sequence.
				case BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.EXTRA_MOVE:
						_textExtraMove.gameObject.SetActive(true);
						_textExtraMove.localScale = Vector3.zero;

						Tweener tween = HOTween.To(_textExtraMove, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f))
								.Ease(EaseType.EaseOutBack)
								.Loops(1, LoopType.Yoyo)
								.OnComplete(
										delegate(TweenEvent p_callbackData)
											{
												_textExtraMove.gameObject.SetActive(false);
											}
								));      

                        yield return StartCoroutine(tween.WaitForCompletion());

						RollDiceAndMove();						
					yield break;
				
				case BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.TREASURE_BONUS:
				{	
					ProgressivePickGame game = Instantiate(_treasureChestPick);

					// Unity's overloaded null check turns true once the spawned game object is
					// destroyed, so this waits until the mini-game removes itself.
					while(game != null)
					{
						yield return 1;
					}
					
					_isPlaying = false;
					break;
				}
				
				case BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.COLLECT_CANNON_BALLS:
				{
					WheelSpinScreen game = Instantiate(_wheelSpinGame);

					// At 12 or more balls, the wheel is told the supply is full. The wheel's
					// result comes back through `WheelSpinFinished`.
					if(_numCannonBalls >= MAX_CANNON_BALLS)
					{
						game._fullCannonBalls = true;
					}

					game._spinFinishedCb = WheelSpinFinished;

					while(game != null)
					{
						yield return 1;
					}
                    _isPlaying = false;
					break;
				}
				
				case BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES.FREE_SPINS:
				{
					PachinkoGame game = Instantiate(_pachinkoGame);

					while(game != null)
					{
						yield return 1;
					}

                    _isPlaying = false;
					break;
				}
			}		
		}
		else
		{
			_testJackpotGame = false;

			ProgressivePickGame game = Instantiate(_pickX);
			// The pick count equals the cannonballs held. Each pick calls `PickXOnChestPick`,
			// which lowers the shown count.
			game.SetPicksNumber(_numCannonBalls);
			game.OnChestPick += PickXOnChestPick;

			Vector3 jpPos = _jackpotPanelExpanded.position;
			Vector3 jpPosNew = jpPos;
			// The expanded jackpot panel and the cannonball background are pulled 200 units closer
			// in z while the pick game is open. Their original positions are restored after it
			// closes.
			jpPosNew.z -= 200;
			_jackpotPanelExpanded.position = jpPosNew;

			Vector3 cbPos = _cannonballsBg.position;
			Vector3 cbPosNew = cbPos;
			cbPosNew.z -= 200;
			_cannonballsBg.position = cbPosNew;

			while(game != null)
			{
				yield return 1;
			}

			_numCannonBalls = 3;
			SetCannoballsAmountText(_numCannonBalls.ToString());

			_isPlaying = false;

			_jackpotPanelExpanded.position = jpPos;
			_cannonballsBg.position = cbPos;
		}

		// Every branch except extra move ends here, so the window collapses after the outcome
		// finishes.
		Hide();
	}

	void Hide()
	{
		Collapse();
	}

	/// <summary>
	/// Queues bonus spins at the fixed 2.0 payout modifier and releases the play lock.
	/// </summary>
	void TreasureChestSelected(int numBonusSpins)
	{
		SetSpinModifier(numBonusSpins, SPIN_MODIFIER_FOR_BONUS_SPINS);

		_isPlaying = false;
	}

	void PickXOnChestPick(ProgressivePickGame game, ProgressivePickChest chest, ProgressivePick.PickChestPrize prize, double winAmount)
	{
		_numCannonBalls--;
		SetCannoballsAmountText(_numCannonBalls.ToString());
	}

	/// <summary>
	/// Cannonball prizes add to the count. Other prizes pay credits: `_amount * 1000` in test mode,
	/// or otherwise the last bet times `_amount`. For example, a bet of 5 and an amount of 20 pay
	/// 100. Either way, music playback is restarted afterwards.
	/// </summary>
	void WheelSpinFinished(WheelSpinScreen.WheelSpinPrize prize)
	{
		if(prize._type == WheelSpinScreen.WheelSpinPrizeType.CANNON_BALLS)
		{
			_numCannonBalls += (int)prize._amount;
			SetCannoballsAmountText(_numCannonBalls.ToString());
		}
		else
		{			
			double credits = _testMode ? prize._amount * 1000 : SlotMachine.instance._model._lastBetAmount * prize._amount;
			Brain.instance._credits.AddCredits(credits, true);
		}

		MusicController.instance.PlayMusic(0f);
	}

	/// <summary>
	/// This is the manual toggle, ignored while a slide is running. Expanding also shows the huge
	/// button, and collapsing hides it. The button art is rotated to match after a 0.5 s delay.
	/// </summary>
	public void ShowButtonPressed()
	{
		if(_inTransition)
		{
			return;
		}

		Vector3 destinationPos;

		if(!_expanded)
		{
			destinationPos = _windowExpandedPosition;
			_expanded = true;
			_gameBoardLegendSection.gameObject.SetActive(true);
			_tripleSymbolSection.gameObject.SetActive(false);
			_showButtonHuge.gameObject.SetActive(true);
		}
		else
		{
			destinationPos = _windowInitialPosition;
			_expanded = false;
			_gameBoardLegendSection.gameObject.SetActive(false);
			_tripleSymbolSection.gameObject.SetActive(true);
			_showButtonHuge.gameObject.SetActive(false);
		}

		_inTransition = true;
		ShowButtonState(!_expanded);
		_moveTween = HOTween.To(this.transform, 0.5f, new TweenParms().Prop("position", destinationPos).Ease(EaseType.EaseOutBack).OnComplete( delegate(TweenEvent p_callbackData)
																																				 {
																																					_inTransition = false;
																																			   }
																																			   ));

		AnimateJackpotPanel(_expanded);
	}

	void ShowButtonState(bool show)
	{
		// The art is at 0 degrees when the window is collapsed and at 180 degrees when it is
		// expanded, because the caller passes `!_expanded`.
		float angle = show? 0 : 180;
		TweenParms tweenparms = new TweenParms().Prop("rotation", Quaternion.Euler(0f, 0f, angle)).Delay(0.5f).Ease(EaseType.EaseOutBack);

		HOTween.To(_showButtonArt, 0.3f,  tweenparms);
	}

	/// <summary>
	/// Moves the window 400 units left of its resting position and slides it back in after a 1 s
	/// delay. `_inTransition` keeps the toggle locked during this.
	/// </summary>
	void ShowToInitial()
	{
		this.transform.position = this.transform.position - new Vector3(400f, 0f, 0f);

		_inTransition = true;

		_moveTween = HOTween.To(this.transform, 0.5f, new TweenParms().Prop("position", _windowInitialPosition).Ease(EaseType.EaseOutCubic).Delay(1f).OnComplete( delegate(TweenEvent p_callbackData)
																																				 {
																																					_inTransition = false;
																																				 }
																																			   ));
	}

	/// <summary>
	/// Maps each rolled value to the Euler angles the die is tweened to. Values 1 to 5 have their
	/// own cases, and any other value falls through to the last vector.
	/// </summary>
	Vector3 RotationForRoll(int roll)
	{
		switch(roll)
		{
			case 1:
				return new Vector3(273f, -2f,  90f);
			case 2:	
				return new Vector3(273f, 265f, 90f);
			case 3:
				return new Vector3( 95f, -2f,  90f);
			case 4:
				return new Vector3(273f,  85f, 90f);
			case 5:
				return new Vector3(183f, -2f,  90f);					
		}

		return new Vector3( 5f, -2f,  90f);
	}

	/// <summary>
	/// The two panels trade places by scaling on x between 0 and 1. Both are activated first so
	/// both animations can be seen. When the tween completes, whichever panel ends at zero width is
	/// deactivated.
	/// </summary>
	void AnimateJackpotPanel(bool expand)
	{
		_jackpotPanelExpanded.gameObject.SetActive(true);
		_jackpotPanelNormal.gameObject.SetActive(true);

		Vector3 o;
		Vector3 t;

		if(expand)
		{
			o = new Vector3(0f, 1f, 1f);
			t = new Vector3(1f, 1f, 1f);
		}
		else
		{
			o = new Vector3(1f, 1f, 1f);
			t = new Vector3(0f, 1f, 1f);
		}	

		// The start scales are snapped before tweening so each swap starts from a full or empty
		// width, even if an earlier swap was interrupted.
		_jackpotPanelExpanded.localScale = t;
		_jackpotPanelNormal.localScale = o;
	
		HOTween.To(_jackpotPanelExpanded, 0.4f, new TweenParms().Prop("localScale", t).OnComplete(delegate(TweenEvent p)
													        {
																if(!expand)
																{
																	_jackpotPanelExpanded.gameObject.SetActive(false);
																}

																if(expand)
																{
																	_jackpotPanelNormal.gameObject.SetActive(false);
																}
																	
													        } ));

		HOTween.To(_jackpotPanelNormal, 0.4f, new TweenParms().Prop("localScale", o));
	}	

	void SetCannoballsAmountText(string val)
	{
		_cannonballsAmount.text = val;
		// The expanded label shows the same count with an "x" prefix, for example "x3".
		_cannonballsAmountExpanded.text = "x" + val;
	}
	
	void SetJackPotAmountText(string val)
	{
		_jackpot.text = val;
		_jackpotExpanded.text = val;
	}
}
