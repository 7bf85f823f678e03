/*
 * Runs the winning-payline presentation for the slot machine. ShowPaylineResults switches the
 * controller on, shuffles a copy of the color palette and starts ShowPaylineResultsCor. That
 * coroutine can first pulse every result together, then steps through results one at a time, and
 * restarts itself while looping is on and the object stays active. Each step goes through
 * ShowPayline, which takes the next color, calls virtual hooks that subclasses use to draw the
 * line, and plays symbol animations on the matched reel symbols. Hide stops every coroutine and
 * animation, and StopAfterNextAnimFinishes ends the sequence at its next check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PaylineController : MonoBehaviour
{
	public enum PaylineAnimationStyle
	{
		TweenFromPreviousPayline,
		TweenFromLeftToRight,
	}
	public enum Phase
	{
		All,
		Single,
	}
	
	/*
	 * Helper class for editing payline state
	 */
	public class PaylineAnimationState
	{
		/// <summary>
		/// The coroutine sets this and _firstItem only for the first payline of the first pass, and
		/// ShowPayline needs both to start the staggered PaylineHighlight.
		/// </summary>
		public bool _firstLoop;
		public bool _firstItem;
		public int _pulseNumber;
		public Phase _phase;
		public PaylineResult _paylineResult;
		/// <summary>
		/// When false, ShowPayline still picks a color and draws the line but plays no symbol
		/// animations.
		/// </summary>
		public bool _animateIcons = true;
	}
	
	private const float _musicFadeVolume = 0.2f;
	
	/// <summary>
	/// PaylineMesh assigns this in Awake when its component is enabled, and HighlightSymbol
	/// activates the game object through it.
	/// </summary>
	public static PaylineController instance;
	public PaylineAnimationStyle _ANIMATION_STYLE = PaylineAnimationStyle.TweenFromPreviousPayline;
	public float _PAYLINE_CHANGE_ANIMATION_TIME = 0.15f;
	
	public int _NUM_REELS = 5;
	public int _NUM_SYMBOLS = 3;
	public float _PAYLINE_WIDTH = 10f;
	public int _NUM_PULSES = 1;
	
	public PaylineColors _colorsPrefab;
	public GameObject _go;
	public Transform _t;

	public List<SymbolHighlight> _symbolHighlights;
	
	/// <summary>
	/// Set once an in-a-row line is visible and cleared for scatters; PaylineMesh uses it to tween
	/// to the next line instead of snapping.
	/// </summary>
	protected bool _isPaylineShown;
	
	protected bool _arePaylinesShown;
	
	protected Color _lastColor;
	protected Color _targetColor;
	
	/// <summary>
	/// Cleared on scatter so a running vertex tween in a subclass stops updating.
	/// </summary>
	protected bool _animatingVertChange;
	
	/// <summary>
	/// Value the parameterless SetZ restores the transform's z to.
	/// </summary>
	protected float _originalZ;
	
	
	public SpriteMaskHelper _defaultSymbolAnimData;
	public Shader _defaultSymbolAnimShaderSlow;
	protected Material _symbolHighlightMat;
	bool _loop;
	bool _skipFirstPaylineText;
	/// <summary>
	/// Checked before each single payline and before relooping, so the sequence stops at the next
	/// such point, not at once.
	/// </summary>
	bool _stopAfterNextAnimFinishes = false;
	/// <summary>
	/// True only during the first coroutine pass after ShowPaylineResults.
	/// </summary>
	bool _firstAnimLoop;
	/// <summary>
	/// Makes DoneShowingResultsCallback fire at most once per ShowPaylineResults call, however many
	/// passes loop.
	/// </summary>
	bool _resultsCallbackOneTimeTrigger;

	
	event System.Action _doneShowingResultsCallback;
	System.Action _oneTimeResultsCallback;

	List<Color> _currentColors;
	int _currentColorIdx;
	
	protected virtual void Awake()
	{
		// Copies the palette so ShuffleColors reorders this list and not the prefab's.
		_currentColors = new List<Color>(_colorsPrefab._colors8);
	}
	
	void OnDestroy()
	{
		if (_symbolHighlightMat != null)
		{
			Destroy(_symbolHighlightMat);
			_symbolHighlightMat = null;
		}
	}
	
	public void SetZ()
	{
		SetZ(_originalZ);
	}
	
	public void SetZ(float z)
	{
		Vector3 pos = _t.localPosition;
		pos.z = z;
		_t.localPosition = pos;
	}
	
	public void ShuffleColors()
	{
		HelperMethods.Shuffle(_currentColors);
		_currentColorIdx = 0;
	}
	
	public void RestartColors()
	{
		_currentColorIdx = 0;
	}
	
	public Color GetNextColor()
	{
		// The index wraps with modulo: with 8 colors, the tenth call returns color 1 again. The
		// list needs at least one color.
		return _currentColors[_currentColorIdx++ % _currentColors.Count];
	}
	
	/// <summary>
	/// Shows a random payline over five reels, each row 0 to 2, every 2 seconds, and restarts
	/// itself without end.
	/// </summary>
	protected IEnumerator Test()
	{
		yield return new WaitForSeconds(2f);
		
		int[] positions = new int[]{
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3)
		};
		
		ShowPayline(new PaylineSymbolPositions(positions), new PaylineAnimationState(), 0);
		StartCoroutine(Test());
	}
	
	/// <summary>
	/// A one-time callback replaces any earlier one-time callback, while persistent ones accumulate
	/// on the event.
	/// </summary>
	public void AddDoneShowingResultsCallback(System.Action cb, bool oneTime = false)
	{
		if (oneTime)
		{
			_oneTimeResultsCallback = cb;	
		}
		else {
			_doneShowingResultsCallback += cb;
		}
	}
	
	public void RemoveDoneShowingResultsCallback(System.Action cb)
	{
		_doneShowingResultsCallback -= cb;
	}
	
	/// <summary>
	/// The one-time callback takes precedence. While it is set, persistent callbacks are skipped
	/// for that call and run on later calls.
	/// </summary>
	protected void DoneShowingResultsCallback()
	{
		if (_oneTimeResultsCallback != null)
		{
			_oneTimeResultsCallback();
			_oneTimeResultsCallback = null;
		}
		else if (_doneShowingResultsCallback != null)
		{
			_doneShowingResultsCallback();
		}
	}

	public void ShowPaylineResults(List<PaylineResult> results,
	                               bool skipFirstPaylineText = true,
	                               bool loop = true,
	                               bool showAllWins = true,
	                               bool playFirstSound = true)
	{
		if (results.Count == 0)
			return;
		
		// Clears an earlier stop request so a new run is not cut short.
		_stopAfterNextAnimFinishes = false;
		
		Show(true);
		
		_skipFirstPaylineText = skipFirstPaylineText;
		_loop = loop;
		_firstAnimLoop = true;
		_resultsCallbackOneTimeTrigger = true;
		
		ShuffleColors();

		// The flags above must be set first, because the coroutine reads them synchronously up to
		// its first yield.
		StartCoroutine(ShowPaylineResultsCor(results, false, showAllWins, true));
	}
	
	void ShowPaylineResult(PaylineResult result,
	                       PaylineAnimationState state,
	                       bool showMessage = true,
	                       int index = 0)
	{
		ShowPayline(new PaylineSymbolPositions(result), state, index);
		if (showMessage && InformationMessages.instance != null)
		{
			InformationMessages.instance.ShowPayline(result);
		}
	}
	
	IEnumerator ShowPaylineResultsCor(List<PaylineResult> results,
	                                  bool skipFirstPayline = false,
	                                  bool showAllWins = true,
	                                  bool playFirstSound = true)
	{
		if (results.Count == 0)
			yield break;
		
		bool firstItemFirstLoop = _firstAnimLoop;
		bool skippedFirstPayline = false;
		bool firstItem = true;
		
		bool playWinAccents = false;
		// Win accents play only when showAllWins is set and the machine is not free spinning.
		bool noFreeSpins = !SlotMachine.instance._model._isFreeSpinning;
		if (showAllWins && results.Count > 0 && noFreeSpins)
		{
			playWinAccents = true;
		}
		
		if (playWinAccents && playFirstSound && firstItemFirstLoop)
		{
			bool winLineWhooshDefault = false;
			// With no delegate assigned, the whoosh is not played.
			bool playSound = (SlotMachine.instance.ShouldPlayWinLineWhooshSound != null) ? SlotMachine.instance.ShouldPlayWinLineWhooshSound.Invoke() : winLineWhooshDefault;
			if (playSound)
				AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._winLineWoosh);
		}
		
		//Show all highlights
		if (showAllWins)
		{
			// All results are shown in the same frame, with index telling them apart, and there is
			// one wait per pulse. For example, with 3 results and _NUM_PULSES 1 there are three
			// ShowPaylineResult calls, then one wait.
			for (int pulseNum = 0; pulseNum < _NUM_PULSES; pulseNum++)
			{
				int index = 0;
				foreach (var result in results)
				{
					var state = new PaylineAnimationState();
					state._firstLoop = false;
					state._firstItem = false;
					state._pulseNumber = pulseNum;
					state._phase = Phase.All;
					
					ShowPaylineResult(result, state, true, index);
					index++;
				}
				yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			}

		}

		//Highlight first, highlight + message second, etc.
		for (int i = 0; i < results.Count; i++)
		{
			PaylineResult result = results[i];

			if (_stopAfterNextAnimFinishes)
				yield break;
			
			var state = new PaylineAnimationState();
			state._phase = Phase.Single;
			state._paylineResult = result;
			
			for (int pulseNum = 0; pulseNum < _NUM_PULSES; pulseNum++)
			{
				state._pulseNumber = pulseNum;
				
				// Only the first pulse of the first result in the first pass takes this branch,
				// since the flag is cleared here. Later pulses use the else branch with _firstItem
				// false.
				if (firstItemFirstLoop)
				{
					state._firstLoop = _firstAnimLoop;
					state._firstItem = firstItemFirstLoop;
					firstItemFirstLoop = false;
					// The text is suppressed here and recorded, so this payline is replayed with
					// its message after the pass.
					if (_skipFirstPaylineText)
					{
						skippedFirstPayline = true;
						ShowPaylineResult(result, state, false, i);
					}
					else
					{
						ShowPaylineResult(result, state, true, i);
					}
				}
				else
				{
					// On the pass after a skipped first payline, the first pulse of result 0 is
					// skipped without waiting, because that payline was just replayed at the end
					// of the previous pass. With _NUM_PULSES 2, its second pulse still shows.
					if (firstItem && skipFirstPayline)
					{
						firstItem = false;
						continue;
					}
					state._firstLoop = _firstAnimLoop;
					state._firstItem = firstItemFirstLoop;
					ShowPaylineResult(result, state, true, i);
				}
				
				yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			}
			
			//Need to make sure scatters are shown first when they are on a payline...
			if (result._symbol == SymbolValue.Hi_Scatter)
				break;
		}
		
		//Show skipsped first on payline
		if (skippedFirstPayline)
		{
			// Replays results[0] with its message, one wait per pulse.
			for (int pulseNum = 0; pulseNum < _NUM_PULSES; pulseNum++)
			{
				var state = new PaylineAnimationState();
				state._firstLoop = false;
				state._firstItem = false;
				state._pulseNumber = pulseNum;
				state._paylineResult = results[0];
				state._phase = Phase.Single;

				ShowPaylineResult(results[0], state, true, 0);
				yield return new WaitForSeconds(SlotMachine._paylineAnimTime);
			}
		}
		
		if (_firstAnimLoop)
			_firstAnimLoop = false;
		
		if (_resultsCallbackOneTimeTrigger)
		{
			_resultsCallbackOneTimeTrigger = false;
			
			DoneShowingResultsCallback();
		}
		
		// Hide deactivates _go and stops coroutines, so an inactive object ends the loop here.
		if (_go.activeInHierarchy)
		{
			if (_stopAfterNextAnimFinishes)
				yield break;
				
			if (_loop)
			{
				RestartColors();
				// Later passes skip the all-wins phase. Only the pass right after a replay skips
				// result 0, because skippedFirstPayline cannot be set once _firstAnimLoop is
				// false.
				StartCoroutine(ShowPaylineResultsCor(results, skippedFirstPayline, false));
			}
		}
		else
		{
			FC.Debug.Log("not looping because we are disabled");
		}
	}
	
	/// <summary>
	/// Empty hooks; subclasses draw the line and the scatter display here.
	/// </summary>
	protected virtual void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstLoop, int index)
	{
		
	}
	
	protected virtual void ShowScatterMatchPayline(PaylineSymbolPositions payline)
	{
		
	}
	
	protected virtual void CreatePayline(PaylineSymbolPositions payline)
	{
		
	}
	
	/// <summary>
	/// symbolHighlightCounter must index an existing entry of _symbolHighlights. Setup receives
	/// symbolId minus one, and the highlight sits at the symbol's position with z set to 0.
	/// </summary>
	public void HighlightSymbol(int reelId, int symbolId, int symbolHighlightCounter)
	{
		var reelSymbol = SlotMachine.instance.GetSymbolForPosition(reelId, symbolId);
		
		instance.gameObject.SetActive(true);
		Vector3 highlightPos = reelSymbol._t.position;
		highlightPos.z = 0;
		
		_symbolHighlights[symbolHighlightCounter].gameObject.SetActive(true);
		_symbolHighlights[symbolHighlightCounter].Setup(highlightPos, reelId, symbolId - 1);
		
		//Need to setup highlight controller
		SymbolHighlight._gotHighlightController = false;
		reelSymbol.PlaySymbolAnim(_symbolHighlights[symbolHighlightCounter], new PaylineAnimationState());
		
	}
	
	/// <summary>
	/// Chooses the display by match type, then animates the symbols that count toward the win.
	/// </summary>
	private void ShowPayline(PaylineSymbolPositions payline, PaylineAnimationState state, int index)
	{
		SymbolHighlight._gotHighlightController = false;
		int[] symbolPositions = payline._paylineResult._symbolPositions;
		int[] reelPositions = payline._paylineResult._reelPositions;
		
		switch (payline._paylineResult._match)
		{
			case PaylineResultMatchType.InARow:
			
				// In 1024-payline mode no line is drawn, but the color sequence still advances.
				if (!SlotMachine.instance._themeConfig._use1024Paylines)
				{
					CreatePayline(payline);
					_targetColor = GetNextColor();
					ShowInARowMatchPayline(payline, state._firstItem, index);
				}
				else
				{
					_targetColor = GetNextColor();
				}
			
				// Highlights each position with a delay of i * 0.1 (0, 0.1, 0.2, ...), shifting
				// the row by EXTRA_SYMBOLS_TOP to reach the reel's symbol list.
				if (state._firstLoop && state._firstItem)
				{
					for (int i = 0; i < symbolPositions.Length; ++i)
					{
						SlotReelSymbol reelSymbol = SlotMachine.instance.GetSymbolForPosition(reelPositions[i], symbolPositions[i] + SlotReelModel.EXTRA_SYMBOLS_TOP);
						reelSymbol.PaylineHighlight(i * 0.1f);
					}
				}
			
				_isPaylineShown = true;
				break;

			case PaylineResultMatchType.Scatter:
				// A scatter hides the line and sets the target to the last color with zero alpha.
				HidePayline();
				_targetColor = _lastColor;
				_targetColor.a = 0;
				_isPaylineShown = false;
				_animatingVertChange = false;
				ShowScatterMatchPayline(payline);
				break;

			case PaylineResultMatchType.None:
				break;
		}
		
		int prevReel = -1;
		if (state._animateIcons && symbolPositions != null && SlotMachine.instance._reels.Count > 0)
		{
			for (int i = 0; i < symbolPositions.Length; ++i)
			{
				bool animateIcon = false;
				bool isTallIcon = false;
				
				// In 1024 mode every position animates and is treated as possibly tall.
				if (SlotMachine.instance._themeConfig._use1024Paylines)
				{
					animateIcon = true;
					isTallIcon = true;
				}
				else
				{
					// Otherwise the first _count positions animate: _count 3 on five reels
					// animates positions 0 to 2.
					if (i < payline._paylineResult._count)
					{
						//Highlight all, payline result count takes into account symbols like scatter
						animateIcon = true;
					}
				}

				// A non-empty real-position list overrides the rules above: only positions found
				// in it animate.
				if (payline._paylineResult._realSymbolPositions.Count > 0)
				{
					SymbolPosition symPos = payline._paylineResult._realSymbolPositions.Find(a => a._position == symbolPositions[i] && a._reel == reelPositions[i]);
					if (symPos != null)
					{
						animateIcon = true;
					}
					else
					{
						animateIcon = false;
					}
				}

				// Positions with their own highlight object use it; positions beyond that share
				// highlight 0, or null if there are none.
				if (i < _symbolHighlights.Count)
				{
					if (animateIcon)
					{
						//Highlight icons per reel
						SlotReelSymbol reelSymbol = payline.GetSymbolForIdx(i);
						reelSymbol.PlaySymbolAnim(_symbolHighlights[i], state);
					}
				}
				else if (animateIcon) {
					//Highlight overall payline
					
					SlotReelSymbol reelSymbol = payline.GetSymbolForIdx(i);
					// prevReel makes consecutive parts of a tall symbol on one reel animate once.
					if (isTallIcon && reelSymbol._attachedTallSymbol != null)
					{
						//Skip all parts of a single tall symbol
						if (reelSymbol._reelId == prevReel)
						{
							animateIcon = false;	
						}
						else
						{
							prevReel = reelSymbol._reelId;
						}
					}
					
					if (animateIcon)
					{
						reelSymbol.PlaySymbolAnim(_symbolHighlights.Count > 0 ? _symbolHighlights[0] : null, state);
					}
				}
			}
		}
	}
	
	public virtual void SetupSymbolHighlightSprites()
	{
		//Nothing by default
	}

	public void StopAfterNextAnimFinishes()
	{
		_stopAfterNextAnimFinishes = true;
	}

	public void Hide()
	{
		// Animations and coroutines stop before the object is deactivated, so no pass can reloop
		// or reactivate it.
		SlotReelSymbol.StopAllAnimations();

		StopAllCoroutines();

		foreach (var highlight in _symbolHighlights)
		{
			if (highlight != null)
			{
				highlight.Hide();
			}
		}
		
		_go.SetActive(false);
		enabled = false;
		
		HidePayline();
	}
	
	public void Show(bool turnPaylineOn)
	{
		_go.SetActive(true);
		enabled = true;
		
		if (turnPaylineOn)
		{
			ShowPayline();
		}
	}
	
	protected virtual void HidePayline()
	{
		// revert all masked symbols
		int numReels = SlotMachine.instance._model._numReels;
		
		// Resets sprite offsets only when the scene has at least as many reels as the model,
		// visiting the model's symbol count per reel.
		if (SlotMachine.instance != null && SlotMachine.instance._reels.Count > 0
		    && SlotMachine.instance._reels.Count >= numReels )
		{
			for (int i = 0; i < numReels; ++i)
			{
				int numSymbols = SlotMachine.instance._model._reels[i]._numSymbols;
				
				for (int j = 0; j < numSymbols; ++j)
				{
					if(SlotMachine.instance._reels[i] != null && SlotMachine.instance._reels[i]._symbolsList != null)
					{
						SlotReelSymbol s = SlotMachine.instance._reels[i]._symbolsList[j];
						s._sprite.transform.localPosition = Vector3.zero;
					}
				}
			}
		}
	}
	
	//Override in derived class
	protected virtual void ShowPayline()
	{
		
	}
	
	protected virtual void CreateHighlight()
	{
		
	}
	
	public float GetPaylineChangeAnimationTime()
	{
		return _PAYLINE_CHANGE_ANIMATION_TIME;
	}
	
}
