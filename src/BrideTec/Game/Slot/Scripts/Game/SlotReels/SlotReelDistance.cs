/*
 * Animates one vertical slot reel by moving a fixed ring of symbol objects and recycling whichever
 * one scrolls off an edge with fresh symbol data. Setup runs SetModel or PositionReelAndSymbols,
 * which calls CreateSymbols, then PositionSymbols, then LoadSymbols; SeedReelSymbols then gives
 * every slot its first symbol. Spin(totalSpinTime, symToPass) turns a symbol count into breath-up,
 * acceleration, mid and deceleration distances. Update then advances time each frame, reads the
 * matching curve, moves every symbol by the change in cumulative distance, and cycles symbols
 * while the model's symbolsToPass counts down. When the time runs out a bounce-back phase plays,
 * and RunReelStopCallback snaps symbols to the machine's grid and raises the stop event. StopSpin
 * can rescale a spin that is under way, and the scatter and bonus hit-sound counters are static,
 * so all reels share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FC;
using UnityEngine;
using Debug = FC.Debug;

/// <summary>
/// Reel view behind the iReel interface; its reel id and symbol counts all come from the
/// SlotReelModel, so nearly every member needs _model to be set first.
/// </summary>
public class SlotReelDistance : MonoBehaviour, iReel
{
	/// <summary>
	/// Raised by RunReelStopCallback with this reel's id, after symbols are snapped to their final
	/// grid positions and before each symbol's OnReelStop runs.
	/// </summary>
	public event Action<int> _reelHasStopped;

	/// <summary>
	/// Raised with the reel id when a spin reaches its end and the bounce-back phase begins, before
	/// any bounce movement is applied.
	/// </summary>
	public event Action<int> _reelBounceBack;

	/// <summary>
	/// Raised inside CycleSymbol after the recycled symbol has taken the new value, z offset and
	/// strip position but before its view and tall graphic are rebuilt, so handlers see the new
	/// data on the old visuals.
	/// </summary>
	public event Action<int, SlotReelSymbol, SymbolSpriteData> OnCycleSymbol;

	/// <summary>
	/// Cumulative distance reached in the current phase; Update rewrites it every frame and moves
	/// symbols only by its change since _lastDistance.
	/// </summary>
	private float _spinDistance
	{
		get
		{
			return this.__spinDistance;
		}
		set
		{
			this.__spinDistance = value;
		}
	}

	/// <summary>
	/// Full distance of the current motion: the whole spin after Spin or StopSpin, and the negative
	/// bounce distance once the bounce-back phase starts.
	/// </summary>
	private float _totalSpinDistance
	{
		get
		{
			return this.__totalSpinDistance;
		}
		set
		{
			this.__totalSpinDistance = value;
		}
	}

	/// <summary>
	/// Comes from the model, so it is only valid after SetModel or PositionReelAndSymbols has
	/// assigned _model.
	/// </summary>
	public int _reelId
	{
		get
		{
			return this._model._reelId;
		}
	}

	/// <summary>
	/// True only for the last reel index; with 5 reels only reel 4 qualifies, and Update then calls
	/// PlayFinalReelSound instead of the plain stop sound.
	/// </summary>
	public bool _finalReel
	{
		get
		{
			return this._reelId == this._model._machine._numReels - 1;
		}
	}

	/// <summary>
	/// Update does no work while this is Nothing; its end-of-phase switch reacts only to
	/// SpinningDown and BounceBack.
	/// </summary>
	private SlotReelDistance.ReelSpinState _spinState
	{
		get
		{
			return this.__spinState;
		}
		set
		{
			this.__spinState = value;
		}
	}

	/// <summary>
	/// Rebuilds the symbol pool: every previously pooled symbol is destroyed and NUM_MAX_SYMBOLS
	/// new instances are parented under _t, so _t must already point at the reel transform. A null
	/// prefab logs an error and leaves the old pool in place.
	/// </summary>
	public void CreateSymbols(SlotReelSymbol symbolPrefab)
	{
		if (symbolPrefab == null)
		{
			Debug.LogError("Symbol prefab is null. No symbols created.");
			return;
		}
		foreach (SlotReelSymbol slotReelSymbol in this._symbolsPool)
		{
			// Unity delays the actual destruction until the end of the frame, but the list is
			// cleared at once, so old symbols can no longer be reached through the pool.
			UnityEngine.Object.Destroy(slotReelSymbol.gameObject);
		}
		this._symbolsPool.Clear();
		for (int i = 0; i < SlotReelModel.NUM_MAX_SYMBOLS; i++)
		{
			SlotReelSymbol slotReelSymbol2 = UnityEngine.Object.Instantiate<SlotReelSymbol>(symbolPrefab);
			this._symbolsPool.Add(slotReelSymbol2);
			slotReelSymbol2.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
			slotReelSymbol2.name = "symbol_" + i;
			// Parenting before setting localScale makes the unit scale relative to the reel rather
			// than to the world.
			slotReelSymbol2._t.parent = this._t;
			slotReelSymbol2._t.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Rebuilds the ordering arrays at the model's current sizes, so any earlier ordering is lost,
	/// then lays out the first _numSymbols pooled symbols. It needs a SymbolsPosition entry whose
	/// _numberOfSymbols equals the visible count and whose _positions length equals _numSymbols; if
	/// there is none it logs and returns with the arrays empty and LoadSymbols not called.
	/// </summary>
	public void PositionSymbols()
	{
		this._symbolsList = new SlotReelSymbol[this._model._numSymbols];
		this._symbols = new SlotReelSymbol[this._model._numSymbols];
		this._symbolsFromTopToBottom = new SlotReelSymbol[this._model._numSymbols];
		this._finalOverlaySymbols = new SymbolValue[this._model._numSymbolsVisible];
		this._yPositions = new float[this._model._numSymbols];
		SlotReelDistance.SymbolsPosition symbolsPosition = null;
		foreach (SlotReelDistance.SymbolsPosition symbolsPosition2 in this._symbolsPositions)
		{
			if (this._model._numSymbolsVisible == symbolsPosition2._numberOfSymbols)
			{
				symbolsPosition = symbolsPosition2;
				break;
			}
		}
		if (symbolsPosition == null || symbolsPosition._positions.Length != this._model._numSymbols)
		{
			Debug.LogError("Symbols positions not set for current config " + this._model._numSymbolsVisible);
			return;
		}
		// Custom icon sizes derive the thresholds from the icon height, for example height 100
		// with 3 visible gives a remove line at -285 and a top line at 200. Only 3 or 4 visible
		// symbols set them, so any other count keeps the previous values.
		if (this._machine._themeConfig._useCustomIconsSize)
		{
			if (this._model._numSymbolsVisible == 3)
			{
				this._removeSymbolY = -this._machine._themeConfig._customIconSize.y * 2.85f;
				this._topSymbolY = this._machine._themeConfig._customIconSize.y * 2f;
			}
			else if (this._model._numSymbolsVisible == 4)
			{
				this._removeSymbolY = -this._machine._themeConfig._customIconSize.y * 3.35f;
				this._topSymbolY = this._machine._themeConfig._customIconSize.y * 2.5f;
			}
			// Stored negative, so it lies below the rest position by the bounce-back distance
			// (symbol height times the configured bounce symbol count).
			this._bounceBackY = -this.GetBounceBack;
		}
		else
		{
			this._removeSymbolY = symbolsPosition._removeSymbolY;
			this._topSymbolY = symbolsPosition._topSymbolY;
			this._bounceBackY = symbolsPosition._bounceBackY;
		}
		// Pool entries past _numSymbols are deactivated rather than destroyed, so a later layout
		// with more symbols can reuse them.
		for (int i = 0; i < this._symbolsPool.Count; i++)
		{
			SlotReelSymbol slotReelSymbol = this._symbolsPool[i];
			if (i < this._model._numSymbols)
			{
				this._symbolsList[i] = slotReelSymbol;
				slotReelSymbol.gameObject.SetActive(true);
				slotReelSymbol.name = "symbol_" + i;
				slotReelSymbol._tallPos = -1;
				if (this._machine._themeConfig._useCustomIconsSize)
				{
					// Even visible counts shift the column by half an icon so that the visible
					// rows sit centered on the reel origin.
					float num = (this._model._numSymbolsVisible % 2 != 0) ? 0f : (this._machine._themeConfig._customIconSize.y / 2f);
					// Index 0 is the lowest symbol. With icon height 100, _numSymbols 5 and 3
					// visible the offset is 0 and y runs -200, -100, 0, 100, 200; with _numSymbols
					// 6 and 4 visible it runs -250 to 250 in steps of 100.
					slotReelSymbol._t.localPosition = new Vector3(0f, -(float)Mathf.FloorToInt((float)this._model._numSymbols / 2f) * this._machine._themeConfig._customIconSize.y + (float)i * this._machine._themeConfig._customIconSize.y + num, 0f);
				}
				else
				{
					slotReelSymbol._t.localPosition = symbolsPosition._positions[i].localPosition;
				}
				this.UpdateSymbolScale(slotReelSymbol);
				// Rest heights per slot; StopSpin compares the bottom symbol with _yPositions[0]
				// to measure how far the reel is from a whole slot.
				this._yPositions[i] = slotReelSymbol._t.localPosition.y;
			}
			else
			{
				slotReelSymbol.gameObject.SetActive(false);
			}
		}
		this.LoadSymbols();
	}

	/// <summary>
	/// Delegates to the mask; the same mask object later provides the tk2dButton used for dragging
	/// and for the reel background button.
	/// </summary>
	public void CreateReelMask(float width, float height)
	{
		this._reelMask.CreateMask(width, height);
	}

	private static void Setup(SlotReelDistance reel, int reelId, SlotMachine slotMachine, Transform holder, SymbolCollectionManager symbolCollection)
	{
	}

	/// <summary>
	/// Copies the laid-out symbols into _symbols (bottom-to-top order) only when _symbols is
	/// freshly allocated, which PositionSymbols ensures, and records the two ends used by
	/// CycleSymbol.
	/// </summary>
	private void LoadSymbols()
	{
		this._t = base.transform;
		if (this._symbols[0] == null)
		{
			for (int i = 0; i < this._model._numSymbols; i++)
			{
				this._symbols[i] = this._symbolsList[i];
			}
			this._topSymbol = this._symbols[this._model._numSymbols - 1];
			this._bottomSymbol = this._symbols[0];
		}
	}

	private void CreateSymbols()
	{
	}

	private void OnEnable()
	{
	}

	/// <summary>
	/// Destroys every fly-by and tall symbol object and empties both lists, so
	/// CreateBonusSymbolAnimation and CreateTallSymbol must run again before those features work
	/// after re-enabling.
	/// </summary>
	private void OnDisable()
	{
		foreach (FlyBy flyBy in this._flyBys)
		{
			UnityEngine.Object.Destroy(flyBy._go);
		}
		this._flyBys.Clear();
		foreach (SlotReelDistance.TallSymbolEntry tallSymbolEntry in this._tallSymbols)
		{
			UnityEngine.Object.Destroy(tallSymbolEntry._go);
		}
		this._tallSymbols.Clear();
	}

	/// <summary>
	/// Snaps each symbol to the machine's grid position for its reel and row and gives it a stencil
	/// mask id. The second grid index is numSymbols - row - 1 because row 0 is the top symbol.
	/// </summary>
	private void VerifySymbolPositions()
	{
		int num = 0;
		// Even reels use mask bits 0 to 3 and odd reels bits 4 to 7, so neighbouring reels never
		// share a mask id.
		int num2 = this._reelId % 2 * 4;
		for (int i = 0; i < this._model._numSymbols; i++)
		{
			SlotReelSymbol slotReelSymbol = this._symbolsFromTopToBottom[i];
			Vector3 vector = this._machine._allSymbolPositions[slotReelSymbol._reelId, this._model._numSymbols - slotReelSymbol._row - 1];
			if (slotReelSymbol._zOffset != 0f)
			{
				// Symbols with a z offset are pushed toward the camera by 50 plus offset times
				// their top-to-bottom index, e.g. offset 2 at index 3 gives z reduced by 56.
				vector.z -= 50f + slotReelSymbol._zOffset * (float)i;
			}
			slotReelSymbol._t.localPosition = vector;
			slotReelSymbol._finalPos = vector;
			// num % 4 cycles the bit, so on reel 1 the third independent symbol (num 2) gets
			// 2^(2+4) = 64 and the fifth wraps back to 16.
			slotReelSymbol._uniqueMaskId = (int)Mathf.Pow(2f, (float)(num % 4 + num2));
			if (slotReelSymbol._symbolIcon != null && slotReelSymbol._symbolIcon._mask != null)
			{
				slotReelSymbol._symbolIcon.SetMaskId(slotReelSymbol._uniqueMaskId);
			}
			// Symbols owned by another symbol's tall graphic do not advance the counter, so they
			// share an id with the next symbol in top-to-bottom order.
			if (slotReelSymbol._attachedTallSymbolOwner == null || slotReelSymbol._attachedTallSymbolOwner == slotReelSymbol)
			{
				num++;
			}
		}
	}

	/// <summary>
	/// Returns the visible symbols with index 0 as the highest. _symbolsList is sorted in place by
	/// height, the lowest EXTRA_SYMBOLS_TOP entries are skipped, and the next ones are written from
	/// the end backward; with 3 visible and 1 skipped, sorted entries 1, 2, 3 land in result slots
	/// 2, 1, 0.
	/// </summary>
	public SlotReelSymbol[] GetVisibleSymbolHolders()
	{
		SlotReelSymbol[] array = new SlotReelSymbol[this._model._numSymbolsVisible];
		int num = this._model._numSymbolsVisible - 1;
		Array.Sort<SlotReelSymbol>(this._symbolsList, new Comparison<SlotReelSymbol>(SlotReelDistance.SlotReelSymbolBottomToTopSort));
		for (int i = 0; i < this._model._numSymbolsVisible; i++)
		{
			array[num] = this._symbolsList[i + SlotReelModel.EXTRA_SYMBOLS_TOP];
			num--;
		}
		return array;
	}

	/// <summary>
	/// Ascending by local y, so the lowest symbol sorts first.
	/// </summary>
	public static int SlotReelSymbolBottomToTopSort(SlotReelSymbol a, SlotReelSymbol b)
	{
		Vector3 localPosition = a._t.localPosition;
		return localPosition.y.CompareTo(b._t.localPosition.y);
	}

	/// <summary>
	/// Per-frame driver: picks the phase from elapsed time, converts the curve value into a
	/// cumulative distance, moves all symbols by the change, handles end-of-phase transitions, and
	/// then recycles symbols that have crossed the remove line.
	/// </summary>
	private void Update()
	{
		if (this._spinState != SlotReelDistance.ReelSpinState.Nothing)
		{
			// flag records that the reel was still short of its end before this frame; together
			// with flag2 it detects the exact frame that reaches the end.
			bool flag = false;
			if (this._spinState == SlotReelDistance.ReelSpinState.SpinningDown && this._spinTime < this._totalSpinTime && this._model.symbolsToPass > 0)
			{
				flag = true;
			}
			bool flag2 = false;
			// Caps the step at 0.05 s, so a 200 ms hitch advances the spin by only 50 ms and
			// cannot skip far along the curve.
			float num = Mathf.Min(Time.deltaTime, 0.05f);
			this._spinTime += num;
			// On the frame that reaches the end, flag2 makes the SpinningDown case skip the stop
			// sequence, so sounds and the bounce start on the next frame with time already clamped
			// and no further movement.
			if (this._spinState == SlotReelDistance.ReelSpinState.SpinningDown && this._spinTime >= this._totalSpinTime && this._model.symbolsToPass > 0 && flag)
			{
				flag2 = true;
			}
			this._spinTime = Mathf.Min(this._spinTime, this._totalSpinTime);
			float num2 = 0f;
			AnimationCurve animationCurve;
			int num3;
			// A sudden stop ignores the curves and moves linearly over the whole distance (phase
			// code 10).
			if (this._suddenStop)
			{
				if (this._totalSpinTime > 0f)
				{
					num2 = this._spinTime / this._totalSpinTime;
				}
				num3 = 10;
			}
			else
			{
				// Bounce-back progress runs over its own total time, and phase code 2 scales the
				// negative bounce distance.
				if (this._spinState == SlotReelDistance.ReelSpinState.BounceBack)
				{
					animationCurve = this._machine._spinConfig._bounceBack._curve;
					if (this._totalSpinTime > 0f)
					{
						num2 = this._spinTime / this._totalSpinTime;
					}
					num3 = 2;
				}
				else if (this._spinTime <= this._machine._spinConfig._breathUp._time)
				{
					animationCurve = this._machine._spinConfig._breathUp._curve;
					if (this._machine._spinConfig._breathUp._time > 0f)
					{
						num2 = this._spinTime / this._machine._spinConfig._breathUp._time;
					}
					num3 = -2;
				}
				else if (this._machine._spinConfig._acceleration._time > 0f && this._spinTime > this._machine._spinConfig._breathUp._time && this._spinTime <= this._machine._spinConfig._breathUp._time + this._machine._spinConfig._acceleration._time)
				{
					animationCurve = this._machine._spinConfig._acceleration._curve;
					if (this._machine._spinConfig._acceleration._time > 0f)
					{
						num2 = (this._spinTime - this._machine._spinConfig._breathUp._time) / this._machine._spinConfig._acceleration._time;
					}
					num3 = -1;
				}
				else if (this._machine._spinConfig._deceleration._time > 0f && this._spinTime > this._totalSpinTime - this._machine._spinConfig._deceleration._time && this._spinTime <= this._totalSpinTime)
				{
					animationCurve = this._machine._spinConfig._deceleration._curve;
					if (this._machine._spinConfig._deceleration._time > 0f)
					{
						num2 = (this._spinTime - (this._totalSpinTime - this._machine._spinConfig._deceleration._time)) / this._machine._spinConfig._deceleration._time;
					}
					num3 = 1;
				}
				else
				{
					animationCurve = this._machine._spinConfig._midSpin._curve;
					// Mid-spin lasts whatever time is left after the other three phases; if that
					// is zero or negative the progress stays 0.
					float num4 = this._totalSpinTime - (this._machine._spinConfig._acceleration._time + this._machine._spinConfig._deceleration._time + this._machine._spinConfig._breathUp._time);
					if (num4 > 0f)
					{
						num2 = (this._spinTime - this._machine._spinConfig._acceleration._time - this._machine._spinConfig._breathUp._time) / num4;
					}
					num3 = 0;
				}
				if (animationCurve != null)
				{
					num2 = animationCurve.Evaluate(num2);
				}
				else
				{
					Debug.LogError("!Spin curve is null!");
				}
			}
			// The clamp to [-1, 1] lets curves overshoot backward but never more than one full
			// phase distance either way.
			num2 = Mathf.Clamp(num2, -1f, 1f);
			float spinDistance = 0f;
			// Each phase except breath-up starts from the sum of the earlier phase distances, so
			// the motion stays continuous across phase changes. Breath-up is not added to later
			// phases, so a breath-up curve that ends away from zero makes the first acceleration
			// frame move by the difference.
			switch (num3)
			{
			case -2:
				spinDistance = this._breathUpSpinDistance * num2;
				break;
			case -1:
				spinDistance = this._startSpinDistance * num2;
				break;
			case 0:
				spinDistance = this._startSpinDistance + this._midSpinDistance * num2;
				break;
			case 1:
				spinDistance = this._startSpinDistance + this._midSpinDistance + this._endSpinDistance * num2;
				break;
			case 2:
				spinDistance = this._totalSpinDistance * num2;
				break;
			case 10:
				spinDistance = this._totalSpinDistance * num2;
				break;
			}
			this._spinDistance = spinDistance;
			// The delta per frame is what moves symbols; a positive delta moves them down and the
			// negative bounce delta moves them back up.
			float num5 = this._spinDistance - this._lastDistance;
			this._lastDistance = this._spinDistance;
			for (int i = 0; i < this._model._numSymbols; i++)
			{
				SlotReelSymbol slotReelSymbol = this._symbols[i];
				Vector3 localPosition = slotReelSymbol._t.localPosition;
				localPosition.y -= num5;
				slotReelSymbol._t.localPosition = localPosition;
				this.UpdateSymbolScale(slotReelSymbol);
			}
			if (this._machine._shouldUseScrollingReelBg)
			{
				// The background scrolls in step with the symbols by the same delta.
				this.MoveReelBackground(-num5);
			}
			switch (this._spinState)
			{
			case SlotReelDistance.ReelSpinState.SpinningDown:
				if (!flag2)
				{
					if (this._spinTime >= this._totalSpinTime)
					{
						// Symbol landing sounds are skipped entirely after a quick stop;
						// PlayFinalReelSound plays a single hit sound in that case.
						if (!this._machine._didQuickStop)
						{
							// With no ShouldPlayDefaultSymbolStopSounds callback on the machine,
							// the default landing sounds always play.
							bool flag3 = this._machine.ShouldPlayDefaultSymbolStopSounds == null;
							if (!this._suddenStop && this._symbolCollectionModel._reelSymbols[this._reelId].Contains(SymbolValue.Hi_Scatter) && (flag3 || this._machine.ShouldPlayDefaultSymbolStopSounds(SymbolValue.Hi_Scatter)) && SlotReelDistance._scatterSymbolSoundsPlayed < AudioPlayer.instance._globalAudio._defaultScatterSymbolHits.Length)
							{
								AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultScatterSymbolHits[SlotReelDistance._scatterSymbolSoundsPlayed], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
								// The shared counter selects an escalating clip and then stays on
								// the last one: with 3 clips, reels hitting scatters play clips 0,
								// 1, 2, 2 and so on until reel 0 starts a new spin.
								int num6 = AudioPlayer.instance._globalAudio._defaultScatterSymbolHits.Length - 1;
								if (++SlotReelDistance._scatterSymbolSoundsPlayed >= num6)
								{
									SlotReelDistance._scatterSymbolSoundsPlayed = num6;
								}
							}
							if (!this._suddenStop && this._symbolCollectionModel._reelSymbols[this._reelId].Contains(SymbolValue.Hi_Bonus) && (flag3 || this._machine.ShouldPlayDefaultSymbolStopSounds(SymbolValue.Hi_Bonus)) && SlotReelDistance._bonusSymbolSoundsPlayed < AudioPlayer.instance._globalAudio._defaultBonusSymbolHits.Length)
							{
								AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultBonusSymbolHits[SlotReelDistance._bonusSymbolSoundsPlayed], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
								int num7 = AudioPlayer.instance._globalAudio._defaultBonusSymbolHits.Length - 1;
								if (++SlotReelDistance._bonusSymbolSoundsPlayed >= num7)
								{
									SlotReelDistance._bonusSymbolSoundsPlayed = num7;
								}
							}
							if (!this._suddenStop && this._symbolCollectionModel._reelSymbols[this._reelId].Contains(SymbolValue.Hi_Wild) && (flag3 || this._machine.ShouldPlayDefaultSymbolStopSounds(SymbolValue.Hi_Wild)) && AudioPlayer.instance._globalAudio._defaultWildSymbolHit._audioClip != null)
							{
								AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultWildSymbolHit, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
							}
						}
						// Non-final reels stay silent on a sudden stop, while the final reel
						// always calls PlayFinalReelSound, which decides on its own.
						if (!this._finalReel)
						{
							if (!this._suddenStop)
							{
								this.PlayStopSound();
							}
						}
						else
						{
							this.PlayFinalReelSound();
						}
						// Starts the bounce-back from zero: time and distance restart, the total
						// becomes the negative bounce distance, and _stopping blocks StopSpin
						// while the reel settles.
						this._spinState = SlotReelDistance.ReelSpinState.BounceBack;
						this.RunReelBouncBackCallback();
						this._stopping = true;
						this._spinTime = 0f;
						this._spinDistance = 0f;
						this._lastDistance = 0f;
						this._totalSpinDistance = -this.GetBounceBack;
						// Bounce duration comes from the sudden-stop setting when the reel was cut
						// short.
						this._totalSpinTime = ((!this._suddenStop) ? this._machine._spinConfig._bounceBack._time : this._machine._spinConfig._bounceBack._timeSuddenStop);
					}
				}
				break;
			case SlotReelDistance.ReelSpinState.BounceBack:
				// When the bounce ends the reel goes idle, and only a reel flagged _firstSuspense
				// (outside a sudden stop) starts the suspense sequence before the stop callback.
				if (this._spinTime >= this._totalSpinTime)
				{
					this._spinState = SlotReelDistance.ReelSpinState.Nothing;
					if (this._machine._addSuspense && this._firstSuspense && !this._suddenStop)
					{
						if (this._machine.OnReelSuspense != null)
						{
							this._machine.OnReelSuspense(this._reelId);
						}
						if (this._machine._reelSpinSound != null)
						{
							GameSettings.SoundSettings soundSettings = GameSettings.instance._soundSettings;
							// Depending on the sound settings, the spin loop is either
							// pitch-shifted or faded before the suspense sound starts.
							if (soundSettings != null && soundSettings._pitchTransitionToSuspenseSound)
							{
								AudioPlayer.instance.ChangePitchOfLoopingClip(this._machine._reelSpinSound, 1f, 0.88f, 0.5f);
							}
							else
							{
								AudioPlayer.instance.FadeAudioSource(this._machine._reelSpinSound, 0.25f, 0f, 0f, true);
							}
						}
						// The theme's suspense sound is used when it has a clip; otherwise the
						// global default plays. The start callback keeps the resulting AudioSource
						// on the machine.
						FCSoundClip fcsoundClip = AudioPlayer.instance._globalAudio._defaultSuspenseSound;
						if (this._machine._themeConfig._suspenseSound._audioClip != null)
						{
							fcsoundClip = this._machine._themeConfig._suspenseSound;
						}
						AudioPlayer.instance.PlaySoundEffect(fcsoundClip, 0f, 1f, new Action<AudioSource>(this.SuspenseSoundStartPlayingCb), null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
					}
					this.RunReelStopCallback();
				}
				break;
			}
			// Recycles at least once per frame and keeps going for each further slot height
			// covered by this frame's delta. With a delta of 250 and slots of 100 it tries three
			// times (remaining 150, 50, then -50 stops), and each success lowers symbolsToPass by
			// one.
			float num8 = num5;
			bool flag4 = true;
			for (;;)
			{
				if (this.CycleSymbol(false))
				{
					this._model.symbolsToPass--;
				}
				else
				{
					flag4 = false;
				}
				num8 -= this.GetSymbolHeightWithPadding;
				// A failed cycle ends the loop at once, so a large delta can leave symbols below
				// the remove line until the next frame.
				if (num8 < 0f || !flag4)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// True when the bottom symbol, shifted by yMod, has reached or passed the remove line.
	/// </summary>
	public bool BottomSymbolShouldBeMovedUp(float yMod = 0f)
	{
		return this._bottomSymbol._t.localPosition.y + yMod <= this._removeSymbolY;
	}

	/// <summary>
	/// In downward mode the bottom symbol is recycled once it is at or below _removeSymbolY while
	/// symbolsToPass &gt; 0. In upward mode (moveTopToBottom) the top symbol is recycled once it is
	/// at or above REMOVE_SYMBOL_TOP_Y while symbolsToPass &lt; 0. Returns whether a symbol moved;
	/// the caller owns the symbolsToPass change.
	/// </summary>
	private bool CycleSymbol(bool moveTopToBottom = false)
	{
		if ((!moveTopToBottom && ((this._bottomSymbol._t.localPosition.y <= this._removeSymbolY && this._model.symbolsToPass > 0) || (moveTopToBottom && this._topSymbol._t.localPosition.y >= SlotReelDistance.REMOVE_SYMBOL_TOP_Y && this._model.symbolsToPass < 0))) || (moveTopToBottom && this._topSymbol._t.localPosition.y >= SlotReelDistance.REMOVE_SYMBOL_TOP_Y && this._model.symbolsToPass < 0))
		{
			SlotReelSymbol slotReelSymbol = (!moveTopToBottom) ? this._bottomSymbol : this._topSymbol;
			SymbolSpriteData symbolSpriteData = (!moveTopToBottom) ? this.GetNextSymbolSpriteId() : this.GetPreviousSymbolSpriteId();
			SymbolValue symbolValue = slotReelSymbol._symbolValue;
			slotReelSymbol.HideExpandingAnim();
			slotReelSymbol._symbolValue = symbolSpriteData._symbolValue;
			slotReelSymbol._zOffset = symbolSpriteData._zOffset;
			slotReelSymbol._offscreenCameraDepthOffset = symbolSpriteData._offscreenCameraDepthOffset;
			slotReelSymbol._wasModifiedDuringExpanding = false;
			slotReelSymbol._reelStripPosition = symbolSpriteData._reelStripPosition;
			if (this.OnCycleSymbol != null)
			{
				this.OnCycleSymbol(this._reelId, slotReelSymbol, symbolSpriteData);
			}
			slotReelSymbol.DestroyDummySymbols();
			// Without tall symbols, or for stackable short symbols, any tall-piece index left from
			// the previous data is cleared.
			if (!this._machine._themeConfig._useTallSymbols || symbolSpriteData._stackableShortSymbol)
			{
				slotReelSymbol._tallPos = -1;
			}
			// The old tall attachment must be released before UpdateSymbolView, which refuses
			// symbols still owned by another tall graphic.
			this.TryDetachTallSymbol(slotReelSymbol);
			this.UpdateSymbolView(slotReelSymbol, symbolSpriteData);
			this.UpdateTallSymbols(slotReelSymbol, symbolSpriteData);
			this.UpdateBonusSymbolAnimation(symbolValue, symbolSpriteData._symbolValue, slotReelSymbol);
			if (moveTopToBottom)
			{
				// Upward mode places the old top symbol one slot (height plus padding) below the
				// current bottom.
				Vector3 localPosition = this._bottomSymbol._t.localPosition;
				localPosition.y -= this._machine._reelSymbolPadding + this._machine._symbolHeight;
				slotReelSymbol._t.localPosition = localPosition;
				this.UpdateSymbolText(slotReelSymbol, symbolSpriteData);
				// The moving symbol should be the last entry of _symbols; a mismatch is logged but
				// the rotation still runs.
				SlotReelSymbol slotReelSymbol2 = this._symbols[this._model._numSymbols - 1];
				if (slotReelSymbol != slotReelSymbol2)
				{
					Debug.LogError(string.Format("reel {0}: when moving symbols from top to bottom, the old top symbol didnt match up with what we expected. movingSymbol({1}), oldTopSymbol({2})", this._reelId, slotReelSymbol.ToString(), slotReelSymbol2.ToString()));
				}
				// Rotates _symbols up by one so that the recycled symbol becomes index 0 and the
				// ends match the array again.
				for (int i = this._model._numSymbols - 1; i > 0; i--)
				{
					this._symbols[i] = this._symbols[i - 1];
				}
				this._symbols[0] = slotReelSymbol2;
				this._bottomSymbol = slotReelSymbol2;
				this._topSymbol = this._symbols[this._model._numSymbols - 1];
			}
			else
			{
				Vector3 localPosition2 = this._topSymbol._t.localPosition;
				localPosition2.y += this._machine._reelSymbolPadding + this._machine._symbolHeight;
				// Downward mode places the old bottom symbol one slot above the top, and its depth
				// comes from this reel's first grid position.
				Vector3 vector = this._machine._allSymbolPositions[this._reelId, 0];
				if (slotReelSymbol._zOffset != 0f)
				{
					// A larger symbolsToPass pushes z further negative, e.g. grid z 0 with offset
					// 2 gives -70 at 10 symbols to pass and -56 at 3. The value read is the one
					// before the caller decrements it.
					vector.z -= 50f + slotReelSymbol._zOffset * (float)this._model.symbolsToPass;
				}
				else
				{
					vector.z = 0f;
				}
				localPosition2.z = vector.z;
				slotReelSymbol._t.localPosition = localPosition2;
				this.UpdateSymbolText(slotReelSymbol, symbolSpriteData);
				SlotReelSymbol slotReelSymbol3 = this._symbols[0];
				if (slotReelSymbol != slotReelSymbol3)
				{
					Debug.LogError(string.Format("reel {0}: when moving symbols from bottom to top, the old bottom symbol didnt match up with what we expected. movingSymbol({1}), oldBottomSymbol({2})", this._reelId, slotReelSymbol.ToString(), slotReelSymbol3.ToString()));
				}
				// Rotates _symbols down by one so that the recycled symbol becomes the top entry.
				for (int j = 0; j < this._model._numSymbols - 1; j++)
				{
					this._symbols[j] = this._symbols[j + 1];
				}
				this._symbols[this._model._numSymbols - 1] = slotReelSymbol3;
				this._topSymbol = slotReelSymbol3;
				this._bottomSymbol = this._symbols[0];
			}
			// Rebuilds the row numbers after every rotation: with 5 symbols, _symbols[0] (bottom)
			// gets row 4 and the top gets row 0, and _symbolsFromTopToBottom is indexed by that
			// row.
			for (int k = 0; k < this._model._numSymbols; k++)
			{
				SlotReelSymbol slotReelSymbol4 = this._symbols[k];
				slotReelSymbol4._row = this._model._numSymbols - k - 1;
				slotReelSymbol4._reelId = this._reelId;
				this._symbolsFromTopToBottom[slotReelSymbol4._row] = slotReelSymbol4;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Squashes symbols vertically by distance from the reel center: y 0 keeps full height and y
	/// 550 gives half. The scale drops below zero once |y| passes 1100.
	/// </summary>
	private void UpdateSymbolScale(SlotReelSymbol symbol)
	{
		if (this._machine._themeConfig._scaleSymbolsBasedOnDistance)
		{
			float num = (1100f - Mathf.Abs(symbol._t.localPosition.y)) / 1100f;
			symbol._t.localScale = new Vector3(1f, num, 1f);
		}
	}

	/// <summary>
	/// Calls must pair with RemoveButtonEvents; C# events allow duplicates, so subscribing twice
	/// fires each handler twice.
	/// </summary>
	public void AddButtonEvents()
	{
		tk2dButton component = this._reelMask.GetComponent<tk2dButton>();
		component.ButtonAutoFireEvent += this.DraggedReel;
		component.ButtonUpEvent += this.StoppedDrag;
		component.ButtonDownEvent += this.StartedDrag;
	}

	public void RemoveButtonEvents()
	{
		tk2dButton component = this._reelMask.GetComponent<tk2dButton>();
		component.ButtonAutoFireEvent -= this.DraggedReel;
		component.ButtonUpEvent -= this.StoppedDrag;
		component.ButtonDownEvent -= this.StartedDrag;
	}

	/// <summary>
	/// Used only when cycling upward; designer tuning asks the collection for its neighbour with
	/// the reverse flag set.
	/// </summary>
	private SymbolSpriteData GetPreviousSymbolSpriteId()
	{
		if (this._machine._themeConfig._useSlotDesignerTuning)
		{
			return this._symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(this._reelId, true);
		}
		return this._symbolCollectionModel.GetNextSpinningSymbolSpriteId(this._reelId);
	}

	/// <summary>
	/// Chooses the data for the next symbol entering from the top. Without designer tuning it
	/// returns final-board symbols inside the final window and spinning-strip symbols otherwise.
	/// </summary>
	private SymbolSpriteData GetNextSymbolSpriteId()
	{
		if (!this._machine._themeConfig._useSlotDesignerTuning)
		{
			if (this.IsFinalBoardSymbol())
			{
				// Final-board index is symbolsToPass - 2, so with 3 visible, 4, 3 and 2 to pass
				// give indexes 2, 1 and 0; index 0 enters last.
				return this._symbolCollectionModel.GetSpriteIdForSymbolId(this._machine.GetFinalBoardSymbolData(this._reelId, this._model.symbolsToPass - 2)._symbolValue);
			}
			return this._symbolCollectionModel.GetNextSpinningSymbolSpriteId(this._reelId);
		}
		else
		{
			// In this branch designer tuning is always on. Dummy symbols come first, unless the
			// reel is in the final window.
			if (this._machine._themeConfig._useSlotDesignerTuning && this._dummySymbolsToPass > 0 && !this.IsFinalBoardSymbol())
			{
				SymbolSpriteData symbolSpriteData;
				// Dummy counts above zero produce blank None symbols (strip position -100, no tall
				// piece); once the ending dummies run out, real designer strip symbols fill the
				// remaining dummies.
				if (this._endingDummySymbolsToPass == 0)
				{
					symbolSpriteData = this._symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(this._reelId, false);
				}
				else
				{
					symbolSpriteData = new SymbolSpriteData(SymbolValue.None);
					symbolSpriteData._tallSymbolPosition = -1;
					symbolSpriteData._reelStripPosition = -100;
				}
				this._dummySymbolsToPass--;
				this._endingDummySymbolsToPass--;
				// Both counters drop per dummy, and the ending count is held at zero so it never
				// goes negative.
				this._endingDummySymbolsToPass = Mathf.Max(0, this._endingDummySymbolsToPass);
				return symbolSpriteData;
			}
			// The designer strip is advanced on every call past the dummy stage, even when the
			// result below is replaced by a final-board or extra symbol.
			SymbolSpriteData symbolSpriteData2 = (!this._machine._themeConfig._useSlotDesignerTuning) ? this._symbolCollectionModel.GetNextSymbolSpriteId(this._reelId) : this._symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(this._reelId, false);
			if (this.IsFinalBoardSymbol())
			{
				int num = this._model.symbolsToPass - 2;
				SymbolSpriteData finalBoardSymbolData = this._machine.GetFinalBoardSymbolData(this._reelId, num);
				// The overlay for a final-board slot comes from _finalOverlaySymbols at the same
				// index, and the data's overlay is always rewritten so that a value from an
				// earlier spin cannot linger.
				if (this._finalOverlaySymbols[num] != SymbolValue.None)
				{
					finalBoardSymbolData._overlaySymbol = this._finalOverlaySymbols[num];
				}
				else
				{
					finalBoardSymbolData._overlaySymbol = SymbolValue.None;
				}
				return finalBoardSymbolData;
			}
			// Landing order with 3 visible and one extra on top: symbolsToPass 5 gives the extra
			// bottom symbol, 4 to 2 give final-board indexes 2 to 0, and 1 gives the extra top
			// symbol.
			if (this._model.symbolsToPass == 1)
			{
				if (this._machine._themeConfig._useSlotDesignerTuning)
				{
					return this._symbolCollectionModel._extraTopSymbols[this._reelId, 0];
				}
				return this._symbolCollectionModel.GetNextSymbolSpriteId(this._reelId);
			}
			else
			{
				if (this._model.symbolsToPass != SlotReelModel.EXTRA_SYMBOLS_TOP + this._model._numSymbolsVisible + 1)
				{
					return symbolSpriteData2;
				}
				if (this._machine._themeConfig._useSlotDesignerTuning)
				{
					return this._symbolCollectionModel._extraBottomSymbols[this._reelId, 0];
				}
				return this._symbolCollectionModel.GetNextSymbolSpriteId(this._reelId);
			}
		}
	}

	/// <summary>
	/// True when symbolsToPass lies from 2 up to visible + 1; with 3 visible that is 2, 3 or 4.
	/// </summary>
	public bool IsFinalBoardSymbol()
	{
		return this._model.symbolsToPass <= this._model._numSymbolsVisible + 1 && this._model.symbolsToPass > 1;
	}

	public bool ContainsSuspenseSymbol()
	{
		return this._symbolCollectionModel._reelSymbols[this._reelId].Contains(this._machine._suspenseSymbol);
	}

	public void DragReelStop()
	{
		base.StartCoroutine(this.DragReelStopCor());
	}

	/// <summary>
	/// Eases the reel over 0.25 s so that the top symbol lands on _topSymbolY, passing the
	/// per-frame change to DragReel. Mathf.Lerp clamps the curve value to [0, 1]. It yields first,
	/// so the first move happens on the next frame; at the end it saves reel positions and
	/// decreases the machine's spin lockout.
	/// </summary>
	private IEnumerator DragReelStopCor()
	{
		// A positive difference means the top symbol sits above its rest line, and DragReel then
		// moves the reel down by that amount.
		float diff = this._topSymbol._t.localPosition.y - this._topSymbolY;
		float thisMove = 0f;
		float lastMove = 0f;
		float totalTime = 0.25f;
		float time = 0f;
		float t = 0f;
		for (;;)
		{
			yield return 1;
			time += Mathf.Min(Time.deltaTime, 0.05f);
			t = time / totalTime;
			if (t > 1f)
			{
				t = 1f;
			}
			thisMove = Mathf.Lerp(0f, diff, this._machine._spinConfig._midSpin._curve.Evaluate(t));
			float thisMoveDiff = thisMove - lastMove;
			this.DragReel(thisMoveDiff);
			lastMove = thisMove;
			if (t >= 1f)
			{
				break;
			}
		}
		this._machine._symbolCollectionManager._model.SaveReelPositions();
		this._machine._spinLockout--;
		yield break;
	}

	public void ReelHasStarted()
	{
		// Any value above the final window lets the reel cycle plain strip symbols until a stop
		// sets the real count.
		this._model.symbolsToPass = 100;
	}

	public void ReelHasStopped()
	{
		// Snaps and fires stop callbacks straight away, without bounce or sounds.
		this.RunReelStopCallback();
	}

	/// <summary>
	/// Asks the shared collection model to line up the strip so it ends after symbolsUntilEnd
	/// symbols. On success one extra symbol is counted (5 becomes 6); on failure the count is set
	/// without it.
	/// </summary>
	public bool Cut(int symbolsUntilEnd, int overridePos = -1)
	{
		if (Brain.instance._slotMachineModel._symbolCollectionManagerModel.SetOrderedReelPos(this._reelId, symbolsUntilEnd, true, overridePos))
		{
			this._model.symbolsToPass = symbolsUntilEnd + 1;
			return true;
		}
		this._model.symbolsToPass = symbolsUntilEnd;
		return false;
	}

	public void SetPosition(int position)
	{
		Brain.instance._slotMachineModel._symbolCollectionManagerModel.SetReelPos(this._reelId, position, true);
	}

	public int GetCurrentReelIndex()
	{
		return this._model._symbolCollectionModel.GetCurrentReelIndex(this._reelId);
	}

	public int GetLengthOfReel()
	{
		return this._model._symbolCollectionModel.GetReelLength(this._reelId);
	}

	public int GetFinalReelIndex()
	{
		return this._model._symbolCollectionModel._lastFinalBoardPositions[this._reelId];
	}

	public void SetReelVFX(List<ReelSpinVFXConfiguration> vfx)
	{
	}

	/// <summary>
	/// Manual step by a fraction of a symbol height (padding excluded): 0.5 with height 200 moves
	/// symbols 100 down. At most one symbol is recycled, and only downward steps count against
	/// symbolsToPass.
	/// </summary>
	public void Spin(float percentSymbolDistance)
	{
		float num = percentSymbolDistance * SlotMachine.instance._symbolHeight;
		for (int i = 0; i < this._model._numSymbols; i++)
		{
			SlotReelSymbol slotReelSymbol = this._symbols[i];
			Vector3 localPosition = slotReelSymbol._t.localPosition;
			localPosition.y -= num;
			slotReelSymbol._t.localPosition = localPosition;
		}
		if (num >= 0f)
		{
			if (this.CycleSymbol(false))
			{
				this._model.symbolsToPass--;
			}
		}
		else
		{
			// Upward recycling also needs symbolsToPass below zero, so this call moves nothing
			// unless a caller has set that.
			this.CycleSymbol(true);
		}
	}

	/// <summary>
	/// Moves the reel by a raw distance and recycles at most one symbol per call. The spin counter
	/// is overwritten: 10 for downward or non-edit drags, so strip symbols keep coming, and -1 for
	/// upward drags in edit mode, so the top symbol can wrap to the bottom.
	/// </summary>
	public void DragReel(float distance)
	{
		for (int i = 0; i < this._model._numSymbols; i++)
		{
			SlotReelSymbol slotReelSymbol = this._symbols[i];
			Vector3 localPosition = slotReelSymbol._t.localPosition;
			localPosition.y -= distance;
			slotReelSymbol._t.localPosition = localPosition;
		}
		if (this._machine._shouldUseScrollingReelBg)
		{
			this.MoveReelBackground(-distance);
		}
		if (!this._machine._editReelMode || distance >= 0f)
		{
			this._model.symbolsToPass = 10;
			this.CycleSymbol(false);
		}
		else
		{
			this._model.symbolsToPass = -1;
			this.CycleSymbol(true);
		}
	}

	/// <summary>
	/// Loads this reel's symbol collection and fills every slot bottom to top with
	/// GetNextSymbolSpriteId. The sequence therefore depends on the current symbolsToPass: a value
	/// inside the final window pulls final-board symbols.
	/// </summary>
	public void SeedReelSymbols()
	{
		SlotMachineSpinResolverModel spinResolver = this._machine._spinResolver;
		if (this._machine._themeConfig._useSlotDesignerTuning)
		{
			// REELS_WITH_HELP_SYMBOL maps reel 2 to help-symbol index 1, and a reel not in that
			// table gets -1 and no help symbol.
			int num = SlotReelDistance.ContainsHelpSymbol(this._reelId);
			SymbolValue helpScreenSymbol = SymbolValue.None;
			if (this._machine._themeConfig._helpScreenSymbols.Length > 0 && this._machine._themeConfig._helpScreenSymbols.Length > num && num != -1)
			{
				helpScreenSymbol = this._machine._themeConfig._helpScreenSymbols[num];
			}
			this._symbolCollectionModel.LoadSymbolCollectionFromSlotDesignerReelData(Brain.instance._rnd, spinResolver._reelsOrder[this._reelId], spinResolver._reelsOrderWeights[this._reelId], spinResolver._reelsOrderFreeSpins[this._reelId], spinResolver._reelsOrderFreeSpinsWeights[this._reelId], this._reelId, this._machine._themeConfig._tallSymbolHeight, helpScreenSymbol, this._machine._themeConfig._helpScreenPositions);
		}
		else
		{
			// Without designer tuning both the result reels and the spinning reels of set 0 are
			// loaded, with the flag distinguishing them.
			this._symbolCollectionModel.LoadNewSymbolCollectionFromReelsData(Brain.instance._rnd, spinResolver._reels[0], this._reelId, true);
			this._symbolCollectionModel.LoadNewSymbolCollectionFromReelsData(Brain.instance._rnd, spinResolver._spinningReels[0], this._reelId, false);
		}
		// Holds the first tall static animation created so that following tall pieces can point at
		// it as their attached graphic until a non-tall symbol resets it.
		Transform parent = null;
		for (int i = 0; i < this._model._numSymbols; i++)
		{
			SlotReelSymbol slotReelSymbol = this._symbols[i];
			if (slotReelSymbol == null)
			{
				Debug.LogError("Symbol is null in SeedReelSymbols!");
			}
			else
			{
				SymbolSpriteData nextSymbolSpriteId = this.GetNextSymbolSpriteId();
				if (nextSymbolSpriteId == null)
				{
					Debug.LogError("NewSprite is null in SeedReelSymbols!");
				}
				else
				{
					// Row is counted from the top, so the bottom slot (i = 0) gets the highest
					// row.
					int num2 = this._model._numSymbols - i - 1;
					slotReelSymbol._reelId = this._reelId;
					slotReelSymbol._row = num2;
					slotReelSymbol._symbolValue = nextSymbolSpriteId._symbolValue;
					slotReelSymbol._zOffset = nextSymbolSpriteId._zOffset;
					slotReelSymbol._offscreenCameraDepthOffset = nextSymbolSpriteId._offscreenCameraDepthOffset;
					slotReelSymbol._wasModifiedDuringExpanding = false;
					slotReelSymbol.HideText();
					if (this._machine._themeConfig._variableHeightTallSymbols)
					{
						// For variable-height tall themes the seeded data is marked as not tall,
						// which changes the shared data object rather than a copy made here.
						nextSymbolSpriteId._tallSymbolPosition = -1;
						nextSymbolSpriteId._tallSymbolHeight = -1;
					}
					this.UpdateSymbolView(slotReelSymbol, nextSymbolSpriteId);
					bool flag = false;
					if (this._machine._themeConfig._useTallSymbols)
					{
						if (nextSymbolSpriteId._tallSymbolPosition != -1 && !nextSymbolSpriteId._stackableShortSymbol)
						{
							if (nextSymbolSpriteId._useCustomAnimationForSprite)
							{
								if (nextSymbolSpriteId._dynamicHeightTallSymbols != null && nextSymbolSpriteId._dynamicHeightTallSymbols.Length > 0)
								{
									if (nextSymbolSpriteId._tallSymbolHeight > 0)
									{
										Vector3 localPos = this.LocalPositionForTallPosition(nextSymbolSpriteId._tallSymbolPosition, nextSymbolSpriteId._tallSymbolHeight);
										SymbolAnimation symbolAnimation = slotReelSymbol.AttachTallSymbolStaticAnimation(nextSymbolSpriteId, localPos);
										if (symbolAnimation != null && parent == null)
										{
											parent = symbolAnimation._t;
										}
									}
								}
								else if (nextSymbolSpriteId._tallSymbolPosition == 0 || num2 == this._model._numSymbols - 1)
								{
									Vector3 localPos2 = this.LocalPositionForTallPosition(nextSymbolSpriteId._tallSymbolPosition, this._machine._themeConfig._tallSymbolHeight);
									SymbolAnimation symbolAnimation2 = slotReelSymbol.AttachTallSymbolStaticAnimation(nextSymbolSpriteId, localPos2);
									if (symbolAnimation2 != null && parent == null)
									{
										parent = symbolAnimation2._t;
									}
								}
							}
							else if (nextSymbolSpriteId._tallSymbolHeight > 0)
							{
								// Pooled tall sprites replace the symbol's own sprite, so the base
								// symbol is hidden when one is attached.
								SlotReelDistance.TallSymbolEntry tallSymbolEntry = this.AttachTallSymbol(slotReelSymbol, nextSymbolSpriteId, null);
								flag = (tallSymbolEntry != null);
							}
						}
						else
						{
							parent = null;
						}
						if (parent != null)
						{
							slotReelSymbol._attachedTallSymbol = parent;
						}
					}
					if (flag)
					{
						slotReelSymbol.HideSymbol(0f);
					}
					else
					{
						slotReelSymbol.ShowSymbol();
					}
					Vector3 localPosition = slotReelSymbol._t.localPosition;
					if (slotReelSymbol._zOffset != 0f)
					{
						// Deeper rows sit nearer the camera: z offset 2 at row 3 gives z -56.
						localPosition.z = -(50f + slotReelSymbol._zOffset * (float)num2);
					}
					slotReelSymbol._t.localPosition = localPosition;
				}
			}
		}
	}

	/// <summary>
	/// Returns the first pooled entry not in use, or null when all of them are taken.
	/// </summary>
	private SlotReelDistance.TallSymbolEntry GetFreeTallSymbol()
	{
		foreach (SlotReelDistance.TallSymbolEntry tallSymbolEntry in this._tallSymbols)
		{
			if (!tallSymbolEntry._inUse)
			{
				return tallSymbolEntry;
			}
		}
		return null;
	}

	/// <summary>
	/// Claims a pooled tall sprite for a symbol; heights of 1 or less need none and return null.
	/// Multi-part data uses collection index height - 1, centered as piece 0 of that height;
	/// single-part data uses collection 0 placed by the symbol's own tall position and the theme
	/// height.
	/// </summary>
	private SlotReelDistance.TallSymbolEntry AttachTallSymbol(SlotReelSymbol symbol, SymbolSpriteData newSprite, SlotReelDistance.TallSymbolEntry ts = null)
	{
		if (newSprite._tallSymbolHeight <= 1)
		{
			return null;
		}
		SlotReelDistance.TallSymbolEntry tallSymbolEntry = (ts == null) ? this.GetFreeTallSymbol() : ts;
		if (tallSymbolEntry != null)
		{
			tallSymbolEntry._go.SetActive(true);
			tallSymbolEntry._inUse = true;
			tallSymbolEntry._symbol = symbol;
			tallSymbolEntry._t.parent = symbol.transform;
			int num = 0;
			if (newSprite._tallSymbolCollections.Length > 1)
			{
				num = newSprite._tallSymbolHeight - 1;
				tallSymbolEntry._t.localPosition = this.LocalPositionForTallPosition(0, newSprite._tallSymbolHeight);
				tallSymbolEntry._sprite.SetSprite(newSprite._tallSymbolCollections[num], newSprite._tallSymbolSpriteIds[num]);
			}
			else
			{
				tallSymbolEntry._t.localPosition = this.LocalPositionForTallPosition(newSprite._tallSymbolPosition, this._machine._themeConfig._tallSymbolHeight);
				tallSymbolEntry._sprite.SetSprite(newSprite._tallSymbolCollections[num], newSprite._tallSymbolSpriteIds[num]);
			}
			symbol._attachedTallSymbol = tallSymbolEntry._t;
			symbol._tallPos = newSprite._tallSymbolPosition;
			return tallSymbolEntry;
		}
		// Reached when every pooled entry is already in use, so that symbol shows no tall graphic.
		Debug.LogError("Free tall symbol not found.");
		return null;
	}

	/// <summary>
	/// When the symbol owns a tall graphic, it first tries to hand it on. It then returns the
	/// matching pooled entry to the reel, inactive, and keeps its icon only if the handover
	/// succeeded. Every call clears the attachment fields, references and tall index, even for
	/// symbols that were only followers.
	/// </summary>
	private void TryDetachTallSymbol(SlotReelSymbol symbol)
	{
		if (symbol._attachedTallSymbol != null && symbol._attachedTallSymbolOwner == symbol)
		{
			bool flag = symbol.TryReattachTallSymbol(this);
			foreach (SlotReelDistance.TallSymbolEntry tallSymbolEntry in this._tallSymbols)
			{
				if (tallSymbolEntry._t == symbol._attachedTallSymbol)
				{
					symbol._attachedTallSymbol = null;
					symbol._tallPos = -1;
					tallSymbolEntry._t.parent = base.transform;
					tallSymbolEntry._go.SetActive(false);
					tallSymbolEntry._inUse = false;
					tallSymbolEntry._symbol = null;
					break;
				}
			}
			if (!flag && symbol._symbolIcon != null)
			{
				SymbolPoolManager.ReturnToPool(symbol._symbolIcon);
				symbol._symbolIcon = null;
			}
		}
		symbol._attachedTallSymbol = null;
		symbol._attachedTallSymbolOwner = null;
		symbol._attachedTallSymbolRefs.Clear();
		symbol._tallPos = -1;
	}

	/// <summary>
	/// Offset from a tall piece's symbol to the center of the whole tall graphic, placed 5 units
	/// toward the camera. Piece 0 gets the highest offset and each later piece one step lower.
	/// Combinations not listed return zero.
	/// </summary>
	public Vector3 LocalPositionForTallPosition(int tallPos, int height)
	{
		Vector3 result = Vector3.zero;
		// With 4 visible the step is fixed at 135, and even heights use half steps: height 4 gives
		// 202.5, 67.5, -67.5 and -202.5.
		if (this._model._numSymbolsVisible == 4)
		{
			if (height == 3)
			{
				switch (tallPos)
				{
				case 0:
					result = new Vector3(0f, 135f, -5f);
					break;
				case 1:
					result = new Vector3(0f, 0f, -5f);
					break;
				case 2:
					result = new Vector3(0f, -135f, -5f);
					break;
				}
			}
			else if (height == 4)
			{
				switch (tallPos)
				{
				case 0:
					result = new Vector3(0f, 202.5f, -5f);
					break;
				case 1:
					result = new Vector3(0f, 67.5f, -5f);
					break;
				case 2:
					result = new Vector3(0f, -67.5f, -5f);
					break;
				case 3:
					result = new Vector3(0f, -202.5f, -5f);
					break;
				}
			}
			else if (height == 2)
			{
				switch (tallPos)
				{
				case 0:
					result = new Vector3(0f, 67.5f, -5f);
					break;
				case 1:
					result = new Vector3(0f, -67.5f, -5f);
					break;
				}
			}
		}
		else if (this._model._numSymbolsVisible == 3)
		{
			// With 3 visible the step is the slot height: slot 200 with height 2 gives +100 and
			// -100.
			if (height == 3)
			{
				switch (tallPos)
				{
				case 0:
					result = new Vector3(0f, this.GetSymbolHeightWithPadding, -5f);
					break;
				case 1:
					result = new Vector3(0f, 0f, -5f);
					break;
				case 2:
					result = new Vector3(0f, -this.GetSymbolHeightWithPadding, -5f);
					break;
				}
			}
			else if (height == 2)
			{
				switch (tallPos)
				{
				case 0:
					result = new Vector3(0f, this.GetSymbolHeightWithPadding * 0.5f, -5f);
					break;
				case 1:
					result = new Vector3(0f, this.GetSymbolHeightWithPadding * -0.5f, -5f);
					break;
				}
			}
			else if (height != 0 && height != 1 && height != -1 && !this._machine._model.SimulatorRunning())
			{
				Debug.LogError("Add support for this tall symbol height: " + height);
			}
		}
		return result;
	}

	/// <summary>
	/// Keeps tall graphics consistent while symbols cycle. A piece starts a new graphic and becomes
	/// _movingTallSymbol when it is piece 0 or arrives at the extra-bottom slot of the landing
	/// sequence. Later pieces register as references of that owner; with no owner, custom-animated
	/// pieces draw their own graphic.
	/// </summary>
	private void UpdateTallSymbols(SlotReelSymbol symbol, SymbolSpriteData newSprite)
	{
		if (!this._machine._themeConfig._useTallSymbols || newSprite._stackableShortSymbol)
		{
			symbol._tallPos = -1;
			this._movingTallSymbol = null;
			return;
		}
		symbol._tallPos = newSprite._tallSymbolPosition;
		if (newSprite._tallSymbolPosition == -1)
		{
			this._movingTallSymbol = null;
			return;
		}
		bool flag = false;
		int num = SlotReelModel.EXTRA_SYMBOLS_TOP + this._model._numSymbolsVisible + 1;
		// Arriving at the extra-bottom slot starts a graphic even mid-symbol, so a tall symbol
		// that is cut at the landing edge is still drawn.
		if (this._model.symbolsToPass == num)
		{
			flag = true;
			this._movingTallSymbol = symbol;
		}
		if (this._model.symbolsToPass == 1 && newSprite._tallSymbolPosition == 0)
		{
			flag = true;
		}
		if (newSprite._tallSymbolPosition == 0)
		{
			this._movingTallSymbol = symbol;
			flag = true;
		}
		if (flag)
		{
			if (newSprite._useCustomAnimationForSprite)
			{
				Vector3 localPos;
				if (newSprite._dynamicHeightTallSymbols != null && newSprite._dynamicHeightTallSymbols.Length > 0)
				{
					localPos = this.LocalPositionForTallPosition(newSprite._tallSymbolPosition, newSprite._tallSymbolHeight);
				}
				else
				{
					localPos = this.LocalPositionForTallPosition(newSprite._tallSymbolPosition, this._machine._themeConfig._tallSymbolHeight);
				}
				symbol.AttachTallSymbolStaticAnimation(newSprite, localPos);
			}
			else
			{
				// This path logs an error and still attaches a pooled tall sprite.
				Debug.LogError("Not used in FT");
				this.AttachTallSymbol(symbol, newSprite, null);
			}
		}
		else if (this._movingTallSymbol != null)
		{
			this._movingTallSymbol.AddTallSymbolReference(symbol);
		}
		else if (newSprite._useCustomAnimationForSprite)
		{
			Vector3 localPos2;
			if (newSprite._dynamicHeightTallSymbols != null && newSprite._dynamicHeightTallSymbols.Length > 0)
			{
				localPos2 = this.LocalPositionForTallPosition(newSprite._tallSymbolPosition, newSprite._tallSymbolHeight);
			}
			else
			{
				localPos2 = this.LocalPositionForTallPosition(newSprite._tallSymbolPosition, this._machine._themeConfig._tallSymbolHeight);
			}
			symbol.AttachTallSymbolStaticAnimation(newSprite, localPos2);
		}
		symbol.ShowSymbol();
	}

	/// <summary>
	/// Draws a symbol's normal sprite or static animation and clears its tall owner. Followers of
	/// another tall graphic are refused with an error. Non-stackable tall pieces give their icon
	/// back to the pool and return false, so only the tall graphic is drawn.
	/// </summary>
	private bool UpdateSymbolView(SlotReelSymbol symbol, SymbolSpriteData newSprite)
	{
		if (symbol._attachedTallSymbolOwner != null)
		{
			Debug.LogError("!!!!!!");
			return false;
		}
		if (newSprite._tallSymbolPosition != -1 && !newSprite._stackableShortSymbol)
		{
			if (symbol._symbolIcon != null)
			{
				SymbolPoolManager.ReturnToPool(symbol._symbolIcon);
				symbol._symbolIcon = null;
			}
			return false;
		}
		if (newSprite._useCustomAnimationForSprite)
		{
			symbol.CreateStaticAnimation(newSprite);
		}
		else
		{
			SlotReelDistance.SetSprite(symbol, newSprite);
		}
		symbol._attachedTallSymbolOwner = null;
		return true;
	}

	/// <summary>
	/// XP-star and tournament symbols show a value only when they land in the final window:
	/// Math.Round of the last bet times XP_STAR_BET_RATIO, which rounds halves to even (12.5 gives
	/// 12). Every other case hides the text.
	/// </summary>
	private bool UpdateSymbolText(SlotReelSymbol symbol, SymbolSpriteData newSprite)
	{
		if (newSprite._symbolValue == SymbolValue.Xp_Star || newSprite._symbolValue == SymbolValue.Tournament_Symbol)
		{
			if (this.IsFinalBoardSymbol())
			{
				symbol.SetExpText(Math.Round(this._machine._model._lastBetAmount * SlotMachineModel.XP_STAR_BET_RATIO));
				return true;
			}
			symbol.HideText();
		}
		else
		{
			symbol.HideText();
		}
		return false;
	}

	/// <summary>
	/// A None symbol leaves the previous sprite and renderer state untouched.
	/// </summary>
	public static void SetSprite(SlotReelSymbol symbol, SymbolSpriteData newSprite)
	{
		if (newSprite._symbolValue != SymbolValue.None)
		{
			symbol.SetSpriteVisible(true);
			symbol._sprite.SetSprite(newSprite._collection, newSprite._spriteId);
			symbol._spriteMeshRenderer.enabled = true;
		}
	}

	/// <summary>
	/// Aligns the reel before anyone is told it stopped: symbols snap to the grid and the
	/// background scrolls back by its remainder of a whole slot. With a 200 slot and 530 scrolled,
	/// 130 is removed; C#'s % keeps the sign, so -530 undoes -130. Then the event fires and each
	/// symbol gets OnReelStop, top to bottom.
	/// </summary>
	private void RunReelStopCallback()
	{
		this.VerifySymbolPositions();
		if (this._machine._shouldUseScrollingReelBg)
		{
			float num = (this._bg._pos - this._bg._startPos) % (this._machine._symbolHeight + this._machine._reelSymbolPadding);
			this._bg.ScrollBg(-num);
		}
		if (this._reelHasStopped != null)
		{
			this._reelHasStopped(this._reelId);
		}
		for (int i = 0; i < this._model._numSymbols; i++)
		{
			SlotReelSymbol slotReelSymbol = this._symbolsFromTopToBottom[i];
			slotReelSymbol.OnReelStop(this);
		}
	}

	private void RunReelBouncBackCallback()
	{
		if (this._reelBounceBack != null)
		{
			this._reelBounceBack(this._reelId);
		}
	}

	/// <summary>
	/// Distance between neighbouring symbol centers; every recycling step and spin distance is
	/// counted in this unit.
	/// </summary>
	public float GetSymbolHeightWithPadding
	{
		get
		{
			return this._machine._symbolHeight + this._machine._reelSymbolPadding;
		}
	}

	/// <summary>
	/// Bounce distance in symbol heights without padding.
	/// </summary>
	public float GetBounceBack
	{
		get
		{
			return this._machine._symbolHeight * this._machine._spinConfig._bounceBack._symbolsCount;
		}
	}

	/// <summary>
	/// Breath-up distance in symbol heights without padding; it is kept separate from the total
	/// spin distance.
	/// </summary>
	public float GetBreathUp
	{
		get
		{
			return this._machine._symbolHeight * this._machine._spinConfig._breathUp._symbolsCount;
		}
	}

	/// <summary>
	/// Passes the negated value on, and Update already negates its delta, so the background scrolls
	/// by the same delta as the symbols.
	/// </summary>
	private void MoveReelBackground(float distance)
	{
		this._bg.ScrollBg(-distance);
	}

	/// <summary>
	/// Starts a spin of symToPass symbols plus any dummy symbols, and sets up the phase distances
	/// that Update follows.
	/// </summary>
	public void Spin(float totalSpinTime, int symToPass, bool spinForever = false)
	{
		foreach (SlotReelSymbol slotReelSymbol in this._symbolsFromTopToBottom)
		{
			if (slotReelSymbol != null)
			{
				slotReelSymbol.ShowSymbol();
			}
		}
		// When the top symbol is part of a tall symbol, the rest of it is passed as dummies first:
		// tall height 3 with the top at piece 0 gives 2 dummies, and these are added to
		// symbolsToPass.
		if (this._symbolsFromTopToBottom.Length > 0 && this._symbolsFromTopToBottom[0] != null && this._symbolsFromTopToBottom[0]._tallPos != -1)
		{
			this._dummySymbolsToPass = this._machine._themeConfig._tallSymbolHeight - (this._symbolsFromTopToBottom[0]._tallPos + 1);
			this._endingDummySymbolsToPass = this._dummySymbolsToPass;
		}
		else
		{
			this._dummySymbolsToPass = 0;
			this._endingDummySymbolsToPass = 0;
		}
		this._totalSpinTime = totalSpinTime;
		this._model.symbolsToPass = symToPass + this._dummySymbolsToPass;
		float num = (float)(this._machine._spinConfig._acceleration._symbolsCount + this._machine._spinConfig._deceleration._symbolsCount);
		if ((float)symToPass < num)
		{
			symToPass = (int)num;
		}
		// The top symbol's distance from its rest line is added, so the spin ends aligned even if
		// it starts off a slot boundary.
		float num2 = this._topSymbol._t.localPosition.y - this._topSymbolY;
		this._breathUpSpinDistance = this.GetBreathUp;
		// The bounce distance is added so that the reel overshoots by exactly the amount the
		// bounce-back phase then pulls it back.
		float num3 = num2 + this.GetBounceBack;
		this._startSpinDistance = (float)this._machine._spinConfig._acceleration._symbolsCount * this.GetSymbolHeightWithPadding;
		// Worked example with slot 200, acceleration 2, deceleration 3, symbolsToPass 20, offset 0
		// and bounce 40: start 400, mid 15 * 200 + 40 = 3040, end 600, total 4040, which is 20
		// slots plus the bounce.
		this._midSpinDistance = ((float)this._model.symbolsToPass - num) * this.GetSymbolHeightWithPadding + num3;
		this._endSpinDistance = (float)this._machine._spinConfig._deceleration._symbolsCount * this.GetSymbolHeightWithPadding;
		this._totalSpinDistance = this._startSpinDistance + this._midSpinDistance + this._endSpinDistance;
		this._spinState = (spinForever ? SlotReelDistance.ReelSpinState.SpinningUp : SlotReelDistance.ReelSpinState.SpinningDown);
		this._spinTime = 0f;
		this._spinDistance = 0f;
		this._lastDistance = 0f;
		this._stopping = false;
		this._suddenStop = false;
		// Reel 0 is the one that resets the shared hit-sound counters and plays the start sound,
		// so reels must begin from reel 0 for the counters to reset for each spin.
		if (this._reelId == 0)
		{
			SlotReelDistance._bonusSymbolSoundsPlayed = 0;
			SlotReelDistance._scatterSymbolSoundsPlayed = 0;
			FCSoundClip fcsoundClip = this._machine._themeConfig._reelStart;
			if (fcsoundClip._audioClip == null)
			{
				fcsoundClip = AudioPlayer.instance._globalAudio._defaultReelStart;
			}
			if (fcsoundClip != null && fcsoundClip._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(fcsoundClip, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
			}
		}
		// Fly-bys from the previous result are hidden and stopped; CycleSymbol assigns them again
		// as bonus symbols appear.
		foreach (FlyBy flyBy in this._flyBys)
		{
			if (flyBy._go != null)
			{
				flyBy._go.SetActive(false);
				if (flyBy._cc != null)
				{
					flyBy._cc.StopAnimation();
				}
			}
		}
	}

	/// <summary>
	/// Plays the stop sound only while the reel is moving, and always asks for a sudden stop, which
	/// StopSpin ignores when the reel is idle.
	/// </summary>
	private void OnReelClick()
	{
		if (this._spinState != SlotReelDistance.ReelSpinState.Nothing)
		{
			FCSoundClip fcsoundClip = this._machine._themeConfig._reelStop;
			if (fcsoundClip._audioClip == null)
			{
				fcsoundClip = AudioPlayer.instance._globalAudio._defaultReelStop;
			}
			AudioPlayer.instance.PlaySoundEffect(fcsoundClip, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
		}
		this.StopSpin(true);
	}

	/// <summary>
	/// Redirects a spin that is under way toward its landing. Requests are ignored when idle,
	/// already stopping, or within the sudden-stop time of the end. The remaining fractions of time
	/// and distance are captured first, so the new totals can be stretched around the progress
	/// already made.
	/// </summary>
	public void StopSpin(bool isSuddenStop)
	{
		if (this._spinState == SlotReelDistance.ReelSpinState.Nothing)
		{
			return;
		}
		if (this._stopping)
		{
			return;
		}
		if (this._spinState == SlotReelDistance.ReelSpinState.SpinningDown && this._totalSpinTime - this._spinTime <= this._machine._spinConfig._timeForSuddenStop)
		{
			return;
		}
		this._suddenStop = isSuddenStop;
		this._stopping = true;
		float num = 1f - this._spinTime / this._totalSpinTime;
		float num2 = 1f - this._spinDistance / this._totalSpinDistance;
		this._spinState = SlotReelDistance.ReelSpinState.SpinningDown;
		int num3 = 0;
		int num4 = 0;
		// Landing length in symbols: visible plus the top and bottom extras plus the tuner.
		int num5 = this._model._numSymbolsVisible + SlotReelModel.EXTRA_SYMBOLS_TOP + SlotReelModel.EXTRA_SYMBOLS_BOT + this._machine._spinConfig._reelSpeedSuddenStopTuner;
		if (this._suddenStop)
		{
			this._totalSpinTime = this._machine._spinConfig._timeForSuddenStop;
			// A tall-symbol sudden stop keeps the current symbol count. It extends the landing by
			// the tall piece offset of the extra-bottom symbol and by the dummies still needed to
			// finish the tall symbol in view.
			if (this._machine._themeConfig._useTallSymbols)
			{
				SymbolSpriteData symbolSpriteData = this._symbolCollectionModel._extraBottomSymbols[this._reelId, 0];
				if (symbolSpriteData._tallSymbolPosition != -1 && !symbolSpriteData._stackableShortSymbol)
				{
					num4 += symbolSpriteData._tallSymbolPosition;
				}
				if (this._movingTallSymbol != null && this._endingDummySymbolsToPass == 0)
				{
					num3 = this._machine._themeConfig._tallSymbolHeight - (this._symbolsFromTopToBottom[0]._tallPos + 1);
				}
				else
				{
					num3 = this._endingDummySymbolsToPass;
				}
			}
			else
			{
				this._model.symbolsToPass = num5;
			}
		}
		else
		{
			this._model.symbolsToPass = num5;
			this._totalSpinTime = this._machine._spinConfig._firstReelSpinTime;
		}
		// The dummy extension applies only when the extended landing is no longer than what is
		// already left. Time grows proportionally: with 8 landing symbols, 0.4 s and 3 extra
		// symbols it adds 0.15 s.
		if (this._machine._themeConfig._useSlotDesignerTuning && this._machine._themeConfig._useTallSymbols)
		{
			int num6 = num5 + this._dummySymbolsToPass + num4;
			if (num6 <= this._model.symbolsToPass)
			{
				this._endingDummySymbolsToPass = num3;
				this._dummySymbolsToPass = num3;
				this._model.symbolsToPass = num6;
				this._totalSpinTime += this._machine._spinConfig._timeForSuddenStop / (float)num5 * (float)(this._dummySymbolsToPass + num4);
				// The strip is told where to land, excluding the ending dummies, which are blanks.
				this._symbolCollectionModel.SetOrderedReelPos(this._reelId, this._model.symbolsToPass - this._endingDummySymbolsToPass, false, -1);
			}
		}
		else
		{
			this._symbolCollectionModel.SetOrderedReelPos(this._reelId, this._model.symbolsToPass, false, -1);
		}
		// Includes the bottom symbol's offset from its rest slot, so the reel ends on a slot
		// boundary.
		float num7 = this._bottomSymbol._t.localPosition.y - this._yPositions[0];
		this._totalSpinDistance = (float)this._model.symbolsToPass * this.GetSymbolHeightWithPadding + this.GetBounceBack + num7;
		// Stretches the total so that the part beyond _lastDistance equals the needed distance:
		// 2000 needed at half the distance remaining gives total 4000 and _lastDistance 2000.
		this._totalSpinDistance /= num2;
		this._lastDistance = this._totalSpinDistance * (1f - num2);
		// Time is stretched the same way: 0.4 s needed with 40 % of the time left gives total 1.0
		// and _spinTime 0.6.
		this._totalSpinTime /= num;
		this._spinTime = this._totalSpinTime * (1f - num);
	}

	/// <summary>
	/// Adds 8 inactive tall sprites under the reel; each call adds another 8.
	/// </summary>
	public void CreateTallSymbol()
	{
		for (int i = 0; i < 8; i++)
		{
			SlotReelDistance.TallSymbolEntry tallSymbolEntry = new SlotReelDistance.TallSymbolEntry();
			tallSymbolEntry._go = new GameObject();
			tallSymbolEntry._go.name = "tall_symbol_" + this._reelId;
			tallSymbolEntry._go.layer = Layers.symbolsLayer;
			tallSymbolEntry._inUse = false;
			tallSymbolEntry._sprite = tallSymbolEntry._go.AddComponent<tk2dSprite>();
			tallSymbolEntry._t = tallSymbolEntry._go.transform;
			tallSymbolEntry._t.parent = base.transform;
			tallSymbolEntry._go.SetActive(false);
			this._tallSymbols.Add(tallSymbolEntry);
		}
	}

	/// <summary>
	/// Frees any fly-by the symbol held, then claims the first unused fly-by if the theme marks the
	/// new value as a fly-by symbol. It is placed 37 units along z on the symbol. With none free,
	/// the symbol simply has no fly-by.
	/// </summary>
	public void UpdateBonusSymbolAnimation(SymbolValue oldValue, SymbolValue newValue, SlotReelSymbol symbol)
	{
		if (symbol == null)
		{
			return;
		}
		if (symbol._flyBy != null)
		{
			symbol._flyBy._used = false;
			if (symbol._flyBy._cc != null && symbol._flyBy._cc.gameObject != null)
			{
				symbol._flyBy._cc.StopAnimation();
			}
			if (symbol._flyBy._go != null)
			{
				symbol._flyBy._go.SetActive(false);
			}
			symbol._flyBy = null;
		}
		if (this._machine._themeConfig != null && this._machine._themeConfig.IsFlyBySymbol(newValue) && this._flyBys != null)
		{
			foreach (FlyBy flyBy in this._flyBys)
			{
				if (flyBy != null)
				{
					if (!flyBy._used)
					{
						symbol._flyBy = flyBy;
						flyBy._used = true;
						if (flyBy._go != null)
						{
							flyBy._go.SetActive(true);
						}
						if (flyBy._t != null)
						{
							flyBy._t.parent = symbol._t;
							flyBy._t.localPosition = new Vector3(0f, 0f, 37f);
						}
						if (flyBy._cc != null)
						{
							flyBy._cc.Animate(0.3f);
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the fly-by pool from the theme prefab and skips only when exactly 5 exist; otherwise
	/// up to 5 more are added, e.g. 3 existing become 8. Instances without a CometController are
	/// left out of the pool.
	/// </summary>
	public void CreateBonusSymbolAnimation()
	{
		if (this._flyBys != null && this._flyBys.Count == 5)
		{
			return;
		}
		for (int i = 0; i < 5; i++)
		{
			GameObject fxBonusSymbolPrefab = this._machine._themeConfig._fxBonusSymbolPrefab;
			if (fxBonusSymbolPrefab != null)
			{
				FlyBy flyBy = new FlyBy();
				flyBy._go = UnityEngine.Object.Instantiate<GameObject>(fxBonusSymbolPrefab);
				if (flyBy._go != null)
				{
					flyBy._go.name = "comet_" + this._reelId;
					flyBy._cc = flyBy._go.GetComponent<CometController>();
					flyBy._t = flyBy._go.transform;
					if (flyBy._cc != null)
					{
						this._flyBys.Add(flyBy);
					}
				}
				else
				{
					Debug.LogError("Bonus animation not created.");
				}
			}
		}
	}

	/// <summary>
	/// Moves the fly-by onto the symbol's center and plays its explode effect; symbols without a
	/// fly-by are ignored.
	/// </summary>
	public void AnimateBonusSymbol(SlotReelSymbol sym)
	{
		if (sym == null || sym._flyBy == null)
		{
			return;
		}
		sym._flyBy._go.SetActive(true);
		sym._flyBy._t.parent = sym._t;
		sym._flyBy._t.localPosition = Vector3.zero;
		sym._flyBy._cc.Explode();
	}

	public void AnimateBonusSymbolIdle(SlotReelSymbol sym)
	{
		if (sym == null || sym._flyBy == null)
		{
			return;
		}
		sym._flyBy._go.SetActive(true);
		sym._flyBy._cc.AnimateIdle();
	}

	/// <summary>
	/// Only active fly-bys are touched, since inactive ones are not playing.
	/// </summary>
	public void StopBonusIdleAnimations(bool immediate = false)
	{
		foreach (FlyBy flyBy in this._flyBys)
		{
			if (flyBy._go.activeSelf)
			{
				flyBy._cc.StopAnimateIdle(immediate);
			}
		}
	}

	public void StopBonusAnimations()
	{
		foreach (FlyBy flyBy in this._flyBys)
		{
			if (flyBy._go.activeSelf)
			{
				flyBy._cc.StopAnimateIdle(true);
				flyBy._cc.StopAnimation();
			}
		}
	}

	/// <summary>
	/// Ends a drag only if StartedDrag began one, then eases the reel to a whole slot.
	/// </summary>
	private void StoppedDrag(tk2dButton source)
	{
		if (this._dragging)
		{
			this._dragging = false;
			this.DragReelStop();
		}
	}

	/// <summary>
	/// Drags begin only in reel edit mode, and starting one stops the machine's test.
	/// </summary>
	private void StartedDrag(tk2dButton source)
	{
		if (!this._dragging && this._machine._editReelMode)
		{
			this._dragging = true;
			this._machine.StopTest();
		}
	}

	private void DraggedReel(tk2dButton source)
	{
		if (this._machine._editReelMode)
		{
			// Touch movement is scaled to a 768-high screen: a 10 pixel move on a 1536 screen
			// becomes 5, and DragReel receives -11, so symbols follow the finger at 2.2 times its
			// speed.
			float num = source._touch.deltaPosition.y * (768f / Brain._realScreenHeight);
			if (num != 0f)
			{
				this.DragReel(num * -2.2f);
			}
		}
	}

	/// <summary>
	/// Stores the suspense AudioSource on the machine, but drops the reference again after the fade
	/// call if the spin was quick-stopped or has already finished.
	/// </summary>
	private void SuspenseSoundStartPlayingCb(AudioSource obj)
	{
		this._machine._suspenseAudioSource = obj;
		if (this._machine._didQuickStop || !this._machine._isSpinning)
		{
			AudioPlayer.instance.FadeAudioSource(obj, 0.25f, 0f, 0f, false);
			this._machine._suspenseAudioSource = null;
		}
		else
		{
			AudioPlayer.instance.FadeAudioSource(obj, 0.5f, 1f, 0f, false);
		}
	}

	/// <summary>
	/// Ends the spin loop and picks the final reel's stop sound. Once suspense has run 1.8 s or
	/// longer, the stop sound plays only without a suspense win or in classic mode. After a quick
	/// stop it adds the last bonus hit clip, or else the last scatter hit clip, when the result has
	/// those features.
	/// </summary>
	private void PlayFinalReelSound()
	{
		if (this._machine._reelSpinSound != null)
		{
			AudioPlayer.instance.FadeAudioSource(this._machine._reelSpinSound, 0.25f, 0f, 0f, true);
			this._machine._reelSpinSound = null;
		}
		if (this._machine._addSuspense && Time.time - this._machine._spinStartTime >= 1.8f)
		{
			if (!this._machine._suspenseWin || GameSettings.instance._isClassic)
			{
				this.PlayStopSound();
			}
		}
		else
		{
			// A per-reel value of (reelId - 2) * 0.4 is passed to the sound call, e.g. 0.8 for
			// reel 4 and 0 for reel 2.
			float num = (float)(this._reelId - 2) * 0.4f;
			if (this._machine._themeConfig._reelStop._audioClip != null)
			{
				AudioPlayer.instance.PlaySoundEffect(this._machine._themeConfig._reelStop, 0f, 1f, null, null, 0f, 1f, num, null, AudioPlayer.SoundGroup.Important, 0f);
			}
			else
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultReelStop, 0f, 1f, null, null, 0f, 1f, num, null, AudioPlayer.SoundGroup.Important, 0f);
			}
		}
		if (this._machine._didQuickStop)
		{
			FCSoundClip[] array = new FCSoundClip[0];
			bool flag = this._machine.ShouldPlayDefaultSymbolStopSounds == null;
			if (this._machine._model._currentSpinResultSummary._freeSpins > 0 && (flag || this._machine.ShouldPlayDefaultSymbolStopSounds(SymbolValue.Hi_Scatter)))
			{
				array = AudioPlayer.instance._globalAudio._defaultScatterSymbolHits;
			}
			if (this._machine._model._currentSpinResultSummary._minigamePlays > 0 && (flag || this._machine.ShouldPlayDefaultSymbolStopSounds(SymbolValue.Hi_Bonus)))
			{
				array = AudioPlayer.instance._globalAudio._defaultBonusSymbolHits;
			}
			if (array.Length > 0)
			{
				AudioPlayer.instance.PlaySoundEffect(array[array.Length - 1], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
			}
		}
	}

	/// <summary>
	/// Plays the theme's reel stop clip, or the global default when the theme has none, with the
	/// same per-reel value as PlayFinalReelSound.
	/// </summary>
	private void PlayStopSound()
	{
		float num = (float)(this._reelId - 2) * 0.4f;
		FCSoundClip fcsoundClip = this._machine._themeConfig._reelStop;
		if (fcsoundClip._audioClip == null)
		{
			fcsoundClip = AudioPlayer.instance._globalAudio._defaultReelStop;
		}
		AudioPlayer.instance.PlaySoundEffect(fcsoundClip, 0f, 1f, null, null, 0f, 1f, num, null, AudioPlayer.SoundGroup.Important, 0f);
	}

	/// <summary>
	/// Assigns the model and places the reel horizontally: x = -floor(numReels / 2) * width + id *
	/// width, so 5 reels of width 200 sit at -400 to 400. It then builds and lays out the symbols
	/// and registers the mask button with the UI manager.
	/// </summary>
	public void PositionReelAndSymbols(SlotReelModel model)
	{
		this._model = model;
		float reelWidth = this._machine.GetReelWidth();
		this._t.localPosition = new Vector3(-((float)Mathf.FloorToInt((float)this._model._machine._numReels / 2f) * reelWidth) + (float)this._reelId * reelWidth, 0f, 0f);
		this._t.rotation = Quaternion.identity;
		this.CreateSymbols(this._machine._symbolPrefab);
		this.PositionSymbols();
		this._machine._uiManagerSlotMachine._reelBgButtons[this._reelId] = this._reelMask.GetComponent<tk2dButton>();
	}

	/// <summary>
	/// Returns the reel's position in REELS_WITH_HELP_SYMBOL, e.g. 4 gives 2, or -1 when the reel
	/// is not listed.
	/// </summary>
	public static int ContainsHelpSymbol(int reelId)
	{
		for (int i = 0; i < SlotReelDistance.REELS_WITH_HELP_SYMBOL.Length; i++)
		{
			if (SlotReelDistance.REELS_WITH_HELP_SYMBOL[i] == reelId)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Takes this reel's model from the machine model's pool and links the model back to this view.
	/// </summary>
	public void SetModel(SlotMachineModel model, int reelId)
	{
		this._model = model._reelsPool[reelId];
		this._model._view = this;
	}

	private const float MAX_DELTA_TIME = 0.05f;

	public const float PERCENT_SYMBOL_TO_PASS_FOR_REMOVAL = 0.8f;

	/// <summary>
	/// Upward recycling moves the top symbol once it reaches this height.
	/// </summary>
	private const float REMOVE_SYMBOL_TOP_Y = 365f;

	/// <summary>
	/// Seconds elapsed in the current motion; it restarts at zero when the bounce-back begins.
	/// </summary>
	private float _spinTime;

	private float _totalSpinTime;

	/// <summary>
	/// Cumulative distance of the previous frame; Update moves symbols by the difference from
	/// _spinDistance.
	/// </summary>
	private float _lastDistance;

	private float __spinDistance;

	private float __totalSpinDistance;

	/// <summary>
	/// Phase distances set by Spin; Update adds them in order to get a continuous cumulative
	/// distance.
	/// </summary>
	private float _breathUpSpinDistance;

	private float _startSpinDistance;

	private float _midSpinDistance;

	private float _endSpinDistance;

	private float _resetSpinTime;

	private float _resetSpinDistance;

	private int _resetSymbolsToPass;

	private bool _dragging;

	private List<SlotReelSymbol> _symbolsPool = new List<SlotReelSymbol>();

	private SlotReelModel _model;

	public Transform _t;

	public ReelMask _reelMask;

	public ScrollingSprite _bg;

	/// <summary>
	/// One layout per visible-symbol count; PositionSymbols chooses the entry whose
	/// _numberOfSymbols matches.
	/// </summary>
	public List<SlotReelDistance.SymbolsPosition> _symbolsPositions;

	[HideInInspector]
	public SlotMachine _machine;

	[HideInInspector]
	public SymbolCollectionManager _symbolCollection;

	public SymbolCollectionManagerModel _symbolCollectionModel;

	/// <summary>
	/// Set from outside; only a reel with this flag plays the suspense sequence when it finishes
	/// bouncing.
	/// </summary>
	[HideInInspector]
	public bool _firstSuspense;

	[HideInInspector]
	public bool _isSuspense;

	/// <summary>
	/// Indexed like the final-board data (symbolsToPass - 2), giving the overlay for each landing
	/// slot.
	/// </summary>
	[HideInInspector]
	public SymbolValue[] _finalOverlaySymbols;

	/// <summary>
	/// A symbol at or below this y is recycled during downward motion.
	/// </summary>
	[HideInInspector]
	public float _removeSymbolY;

	/// <summary>
	/// Rest y of the top symbol; spins and drag settling both align to it.
	/// </summary>
	[HideInInspector]
	public float _topSymbolY;

	[HideInInspector]
	public float _bounceBackY;

	private SlotReelDistance.ReelSpinState __spinState;

	/// <summary>
	/// Ends of the ring, kept equal to _symbols[0] and the last entry by every rotation in
	/// CycleSymbol.
	/// </summary>
	private SlotReelSymbol _bottomSymbol;

	private SlotReelSymbol _topSymbol;

	/// <summary>
	/// Set once a stop has been scheduled; StopSpin ignores further requests until Spin clears it.
	/// </summary>
	private bool _stopping;

	/// <summary>
	/// Switches Update to linear motion and silences landing sounds for the rest of the spin.
	/// </summary>
	private bool _suddenStop;

	public static int[] REELS_WITH_HELP_SYMBOL = new int[]
	{
		0,
		2,
		4
	};

	/// <summary>
	/// Symbols still to pass before the strip's own symbols begin; while the ending count is above
	/// zero those symbols are blanks.
	/// </summary>
	public int _dummySymbolsToPass;

	public int _endingDummySymbolsToPass;

	[HideInInspector]
	public SlotReelSymbol[] _symbolsFromTopToBottom;

	/// <summary>
	/// Symbols ordered bottom to top by slot; CycleSymbol rotates it and rebuilds
	/// _symbolsFromTopToBottom from it.
	/// </summary>
	[HideInInspector]
	public SlotReelSymbol[] _symbols;

	public float[] _yPositions;

	/// <summary>
	/// Layout order from PositionSymbols; GetVisibleSymbolHolders re-sorts it in place by height.
	/// </summary>
	[HideInInspector]
	public SlotReelSymbol[] _symbolsList;

	/// <summary>
	/// Shared by every reel and reset only when reel 0 starts a spin, so hit sounds escalate across
	/// reels within one spin.
	/// </summary>
	private static int _bonusSymbolSoundsPlayed;

	private static int _scatterSymbolSoundsPlayed;

	/// <summary>
	/// Owner of the tall graphic currently entering; following tall pieces register with it until a
	/// non-tall symbol clears it.
	/// </summary>
	private SlotReelSymbol _movingTallSymbol;

	private List<FlyBy> _flyBys = new List<FlyBy>();

	private List<SlotReelDistance.TallSymbolEntry> _tallSymbols = new List<SlotReelDistance.TallSymbolEntry>();

	/// <summary>
	/// Inspector layout for one visible count: the recycle, rest and bounce heights plus one
	/// transform per symbol slot.
	/// </summary>
	[Serializable]
	public class SymbolsPosition
	{
		public int _numberOfSymbols;

		public float _removeSymbolY;

		public float _topSymbolY;

		public float _bounceBackY;

		public Transform[] _positions;
	}

	/// <summary>
	/// Only Nothing, SpinningUp, BounceBack and SpinningDown are assigned in this class.
	/// </summary>
	private enum ReelSpinState
	{
		Nothing,
		SpinningUp,
		Spinning,
		BounceBack,
		GoToBounceBack,
		SpinningDown
	}

	/// <summary>
	/// One pooled tall sprite; _inUse and _symbol mark which reel symbol currently carries it.
	/// </summary>
	[Serializable]
	public class TallSymbolEntry
	{
		public GameObject _go;

		public Transform _t;

		public tk2dSprite _sprite;

		public bool _inUse;

		public SlotReelSymbol _symbol;
	}
}
