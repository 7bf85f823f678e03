/*
 * Drives one cell of a slot reel: it stores the cell's reel, row, symbol value and strip position,
 * and it moves the cell out of the reel and back again with HOTween tweens. It also plays payline
 * win animations and the symbol-expanding effects. A static set of animating symbols is shared by
 * every instance: StartSymbolAnim, EndSymbolAnim and the expanding coroutine add cells to it and
 * remove them, and StopAllAnimations walks it to force every running highlight to finish. Each
 * cell shows either a pooled SymbolAnimation icon, created by CreateStaticAnimation, or its own
 * _sprite as a fallback. Tall symbols span several cells: one owner cell holds the icon, and the
 * other cells it covers are recorded as references so that TryReattachTallSymbol can hand
 * ownership on. MoveToPosition records the home position that the RestorePosition variants return
 * to, so each move should be followed by a restore before the next move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = FC.Debug;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Represents a symbol within a SlotReel game object
/// </summary>
public class SlotReelSymbol : MonoBehaviour
{
	#region fields
	/// <summary>
	/// Fallback visual, used only when no pooled _symbolIcon is attached; HideSymbolCor and
	/// ShowSymbol switch its alpha between 0 and 1 in that case.
	/// </summary>
	public tk2dSprite _sprite;
	public SpriteRenderer _spriteArt;
	public MeshRenderer _spriteMeshRenderer;
	public tk2dSprite _animationSprite;
	public Transform _animationHolder;
	public TextBoxProxy _text;

	/// <summary>
	/// Reel index and row; PlaySymbolAnim uses them to find the owning cell of a tall symbol, and
	/// CreateStaticAnimation uses the reel index to choose the icon's mask.
	/// </summary>
	public int _reelId;
	public int _row;
	/// <summary>
	/// Key for looking up the Symbol and SymbolSpriteData in the symbol collection model.
	/// </summary>
	public SymbolValue _symbolValue;
	public int _reelStripPosition;

	[HideInInspector] public float _zOffset;
	[HideInInspector] public float _offscreenCameraDepthOffset;
	[HideInInspector] public bool _symbolTagChanged;
	/// <summary>
	/// Set by both MoveToPosition overloads from the current world position, and read by the
	/// RestorePosition variants as the target to return to.
	/// </summary>
	[HideInInspector] public Vector3 _originalPos;
	[HideInInspector] public Vector3 _finalPos;
	/// <summary>
	/// Cached in Awake; nearly every method uses it, so none of them should run before Awake.
	/// </summary>
	[HideInInspector] public Transform _t;
	[HideInInspector] public bool _wasModifiedDuringExpanding = false; // symbol became custom animation during expanding
	[HideInInspector] public bool _playSymbolAnimations = true;

	/// <summary>
	/// Transform of the tall icon. It is parented under the owner cell and moved to the new owner
	/// by TryReattachTallSymbol.
	/// </summary>
	public Transform _attachedTallSymbol;
	/// <summary>
	/// The cell that holds the tall icon (this cell itself when it is the owner);
	/// PlayCustomAnimationCor hides and restores that owner's icon.
	/// </summary>
	public SlotReelSymbol _attachedTallSymbolOwner;
	/// <summary>
	/// Other cells covered by this owner's tall symbol; the first non-null entry becomes the next
	/// owner in TryReattachTallSymbol.
	/// </summary>
	public List<SlotReelSymbol> _attachedTallSymbolRefs = new List<SlotReelSymbol>();
	public SymbolAnimation _symbolIcon;
	public FlyBy _flyBy;
	/// <summary>
	/// Copies made by the dynamic expansion path: one slot per row offset -1, 0 and +1, with the
	/// slot for the symbol's own row left null.
	/// </summary>
	private SymbolAnimation[] _dummyExpandedSymbols;
	/// <summary>
	/// True between StartSymbolAnim and EndSymbolAnim, and also while a layered move or an
	/// expansion is running; StopAllAnimations only resets cells where it is set.
	/// </summary>
	private bool _isAnimating = false;
	/// <summary>
	/// Set by the expanding coroutine and cleared by HideExpandingAnim; while it is set, moves and
	/// restores also scale _animationSprite, and PlaySymbolAnim plays the expanding animation.
	/// </summary>
	private bool _isExpanded = false;

	/// <summary>
	/// Shared by all instances. The set makes repeated adds harmless, and Unity's null check skips
	/// cells that have since been destroyed.
	/// </summary>
	private static HashSet<SlotReelSymbol> _animatingSymbols = new HashSet<SlotReelSymbol>();
	private SymbolAnimation _symbolAnimation;
	public SymbolAnimation _expandingSymbolAnimation;
	private SymbolHighlight _symbolHighlight;
	/// <summary>
	/// Current highlight tween from the high, low or mid coroutines; it is kept so that ShowSymbol
	/// and StopAllAnimations can jump it to its end.
	/// </summary>
	private Tweener _tweener;
	/// <summary>
	/// Move tween from the callback overload of MoveToPosition; the instant path of
	/// RestorePositionNoBlink kills it before snapping back.
	/// </summary>
	private Tweener _tweenPosition;
	public int _uniqueMaskId;

	/// <summary>
	/// -1 means the cell is not part of a tall symbol. A positive value is the row offset to the
	/// cell whose value is 0, which PlaySymbolAnim treats as the owner.
	/// </summary>
	private int __tallPos = -1;
	
	public int _tallPos
	{
		get { return __tallPos; }
		set { __tallPos = value; }
	}

	/// <summary>
	/// Read in PlayMidSymbolAnimCor: a cell with _tallPos 0 keeps its sprite visible only when this
	/// value is at most 1.
	/// </summary>
	public int _tallSymbolHeight = -1;

	/// <summary>
	/// Holds the running custom animation so that HideCustomAnim can stop it; the coroutine clears
	/// it itself when it ends normally.
	/// </summary>
	private IEnumerator customAnimationCorIEnumerator;

	#endregion //fields

	#region public_interface

	/// <summary>
	/// Prints, for example, "row(2) value(X)", where X is the SymbolValue's own string form.
	/// </summary>
	public override string ToString()
	{
		return string.Format("row({0}) value({1})", _row, _symbolValue);
	}

	/// <summary>
	/// _text must be assigned, because Awake dereferences it. Only the text's local z is changed,
	/// to -9; its x and y stay as they were.
	/// </summary>
	private void Awake()
	{
		_t = transform;

		var t = _text.gameObject.transform;
		var pos = t.localPosition;
		pos.z = -9.0f;
		t.localPosition = pos;
	}

	/// <summary>
	/// Completing a tween jumps it to its end values, so a tinted, scaled or rotated symbol ends up
	/// back in its rest pose before its layer and z are reset.
	/// </summary>
	public static void StopAllAnimations()
	{
		foreach (var symbol in _animatingSymbols)
		{
			if( symbol == null )
				continue;
			
			if (symbol._isAnimating)
			{
				if (symbol._tweener != null)
				{
					symbol._tweener.Complete();
					symbol._tweener = null;
				}

				SlotMachine.instance.ResetSymbolLayerAndZ(symbol, Layers.symbolsLayer);

				if (symbol._symbolHighlight != null)
				{
					symbol._symbolHighlight._animSprite.Stop();
					symbol._symbolHighlight._animGo.SetActive(false);
					symbol._symbolHighlight = null;
				}
			}
		}
	}

	/// <summary>
	/// With animated false, the layer, position and scale of 1 are applied at once. With animated
	/// true, they are tweened over duration, and the layer change and the _isAnimating reset happen
	/// when the scale tween completes, and only if newLayer was given.
	/// </summary>
	public void RestorePosition(bool animated = false, float duration = 0.25f, string newLayer = "")
	{
		if (!animated)
		{
			if (!string.IsNullOrEmpty(newLayer))
			{
				HelperMethods.ChangeLayer(gameObject, newLayer);
				HelperMethods.ChangeLayer(_sprite.gameObject, newLayer);
			}
			_t.position = _originalPos;
			_sprite.scale = new Vector3(1.0f, 1.0f, 1.0f);
		}
		else
		{
			HOTween.To(_t, duration, new TweenParms().Prop("position", _originalPos));
			var scaleTweenParms = new TweenParms().Prop("scale", new Vector3(1.0f, 1.0f, 1.0f));
			if (!string.IsNullOrEmpty(newLayer))
			{
				// Because the layer switch waits for the scale tween to finish, the symbol keeps
				// its current layer while it travels home.
				scaleTweenParms.OnComplete(() =>
					{
						HelperMethods.ChangeLayer(gameObject, newLayer);
						HelperMethods.ChangeLayer(_sprite.gameObject, newLayer);
						_isAnimating = false;
					});
			}
			HOTween.To(_sprite, duration, scaleTweenParms);
			// An expanded symbol also has its animation sprite scaled back to 1, mirroring the 1.5
			// scale that MoveToPosition applied.
			if (_isExpanded)
			{
				if (_animationSprite != null)
				{
					HOTween.To(_animationSprite, duration, new TweenParms().Prop("scale", new Vector3(1.0f, 1.0f, 1.0f)));
				}
				else
				{
					FC.Debug.LogError("Animaiton sprite is null");
				}
			}
		}
	}

	/// <summary>
	/// Differs from RestorePosition in three ways: the layer change goes to the tall icon when one
	/// is attached, the instant path kills _tweenPosition, and the tween keeps the current z and
	/// only snaps to the full _originalPos, z included, in the completion handler.
	/// </summary>
	public void RestorePositionNoBlink(bool animated = false, float duration = 0.25f, string newLayer = "")
	{
		if (!animated)
		{
			if (!string.IsNullOrEmpty(newLayer))
			{
				HelperMethods.ChangeLayer(gameObject, newLayer);
				if (_attachedTallSymbol != null)
				{
					HelperMethods.ChangeLayer(_attachedTallSymbol.gameObject, newLayer);
				}
				else
				{
					HelperMethods.ChangeLayer(_sprite.gameObject, newLayer);
				}
			}

			if (_tweenPosition != null)
				_tweenPosition.Kill();
			_t.position = _originalPos;
			_sprite.scale = new Vector3(1.0f, 1.0f, 1.0f);
		}
		else
		{
			// Only x and y are tweened here; z is restored in the completion handler, and that
			// handler exists only when newLayer is non-empty.
			HOTween.To(_t, duration, new TweenParms().Prop("position", new Vector3(_originalPos.x, _originalPos.y, _t.position.z)));
			var scaleTweenParms = new TweenParms().Prop("scale", new Vector3(1.0f, 1.0f, 1.0f));
			
			if (!string.IsNullOrEmpty(newLayer))
			{
				scaleTweenParms.OnComplete(() =>
					{
						HelperMethods.ChangeLayer(gameObject, newLayer);
						if (_attachedTallSymbol != null)
						{
							HelperMethods.ChangeLayer(_attachedTallSymbol.gameObject, newLayer);
						}
						else
						{
							HelperMethods.ChangeLayer(_sprite.gameObject, newLayer);
						}
						_isAnimating = false;
						_t.position = _originalPos;
					});
			}
			HOTween.To(_sprite, duration, scaleTweenParms);

			if (_isExpanded)
			{
				if (_animationSprite != null)
				{
					HOTween.To(_animationSprite, duration, new TweenParms().Prop("scale", new Vector3(1.0f, 1.0f, 1.0f)));
				}
				else
				{
					FC.Debug.LogError("Animaiton sprite is null");
				}
			}
		}
	}

	/// <summary>
	/// Overwrites _originalPos with the current position, so a second call without a restore in
	/// between loses the earlier home position.
	/// </summary>
	public void MoveToPosition(float zMod, Vector3 finalPos, float duration, string newLayer = "")
	{
		if (!string.IsNullOrEmpty(newLayer))
		{
			HelperMethods.ChangeLayer(gameObject, newLayer);
			HelperMethods.ChangeLayer(_sprite.gameObject, newLayer);
			_isAnimating = true;
		}

		_originalPos = _t.position;
		var newPos = _originalPos;
		// The z offset is applied at once, and finalPos takes the same z, so the tween moves the
		// cell only in x and y. For example, a position of (1, 2, 5) with zMod -3 jumps to z 2 and
		// then tweens to (finalPos.x, finalPos.y, 2).
		newPos.z += zMod;

		finalPos.z = newPos.z;

		if (!_isExpanded)
			finalPos.z = newPos.z;

		_t.position = newPos;

		HOTween.To(_t, duration, new TweenParms().Prop("position", finalPos));
		HOTween.To(_sprite, duration, new TweenParms().Prop("scale", new Vector3(1.5f, 1.5f, 1.0f)));
		// An expanded symbol hides its static sprite and enlarges the expanding sprite in its
		// place.
		if (_isExpanded)
		{
			_sprite.enabled = false;
			if (_animationSprite != null)
			{
				HOTween.To(_animationSprite, duration, new TweenParms().Prop("scale", new Vector3(1.5f, 1.5f, 1.0f)));
			}
			else
			{
				FC.Debug.LogError("Animaiton sprite is null");
			}
		}
	}

	/// <summary>
	/// Same z handling as the other overload, but this one scales the pooled icon transform to the
	/// given scale instead of the sprite, and calls back when the move finishes.
	/// </summary>
	public void MoveToPosition(float zMod, Vector3 finalPos, float duration, Vector3 scale, System.Action callback, string newLayer = "")
	{
		if (!string.IsNullOrEmpty(newLayer))
		{
			HelperMethods.ChangeLayer(gameObject, newLayer);
			HelperMethods.ChangeLayer(_sprite.gameObject, newLayer);
			_isAnimating = true;
		}

		_originalPos = _t.position;
		var newPos = _originalPos;
		newPos.z += zMod;

		finalPos.z = newPos.z;

		if (!_isExpanded)
			finalPos.z = newPos.z;

		_t.position = newPos;

		_tweenPosition = HOTween.To(_t,
			duration,
			new TweenParms().Prop("position", finalPos)
			.OnComplete(() =>
				{
					if (callback != null)
						callback();
				}));


		if (_symbolIcon != null)
		{
			HOTween.To(_symbolIcon._t, duration, new TweenParms().Prop("localScale", scale));
		}
	}

	public void SetSpriteVisible(bool visible)
	{
		_sprite.gameObject.SetActive(visible);
	}

	public void PlaySymbolAnim(SymbolHighlight symbolHighlight, PaylineController.PaylineAnimationState state)
	{
		// Unity cannot start a coroutine on an inactive object, so inactive cells return early.
		if( !gameObject.activeInHierarchy )
			return;

		if (!_playSymbolAnimations)
			return;
	
		var symbol = SlotMachine.instance._symbolCollectionManager._model.GetSymbolForSymbolId(_symbolValue);

		// An expanded cell plays only the symbol's expanding animation; if the symbol has none,
		// nothing plays.
		if (_isExpanded || _wasModifiedDuringExpanding)
		{
			if (symbol._expandingSymbolAnimation != null)
			{
				customAnimationCorIEnumerator = PlayCustomAnimationCor(symbol, OffScreenCameras.AnimationSource.Expanding, state);
				StartCoroutine(customAnimationCorIEnumerator);
			}
		}
		else
		{
			if (symbol._symbolAnimation != null)
			{
				// When the theme uses tall symbols, a cell that has a tall position but no owner
				// is not animated.
				if (_tallPos != -1 && _attachedTallSymbolOwner == null &&
					SlotMachine.instance._themeConfig._useTallSymbols)
				{
					// do not animate illogic tall symbol
					return;
				}

				// A covered cell passes the request to its owner. For example, with _row 1 and
				// _tallPos 2, the cell at row 3 of the same reel is asked to play, and it must
				// have _tallPos 0.
				if (_tallPos > 0 &&
					symbol._dynamicHeightStaticSymbols != null &&
					symbol._dynamicHeightStaticSymbols.Length > 0)
				{
					var ownerSS = SlotMachine.instance.GetSymbolForPosition(_reelId, _row + _tallPos);
					if (ownerSS._tallPos == 0)
					{
						ownerSS.PlaySymbolAnim(symbolHighlight, state);
					}
					else
					{
						FC.Debug.LogError("TALL POS IS NOT 0 FOR SYMBOL IN SLOTREELSYMBOL.CS WTFWTFWTF");
					}
					return;
				}

				customAnimationCorIEnumerator = PlayCustomAnimationCor(symbol, OffScreenCameras.AnimationSource.Normal, state);
				StartCoroutine(customAnimationCorIEnumerator);
			}
			else
			{
				// we can still play animation on static anim works

				StartCoroutine(DummyAnimationCor(state));
			}
		}
	}

	/// <summary>
	/// Ends at once when the symbol has no clips; otherwise it shows the first clip on the
	/// highlight object for one payline period.
	/// </summary>
	private IEnumerator PlaySymbolSpritesheetAnimCor(SymbolHighlight symbolHighlight, Symbol s)
	{
        if( s._anim == null || s._anim.clips == null || s._anim.clips.Length == 0 )
            yield break;
        
		StartSymbolAnim();
        
		if (symbolHighlight != null)
		{
            var animClip = s._anim.clips[0];
			// The fps is chosen so the clip loops _numAnimLoops times in one payline period. For
			// example, 20 frames, 2 s and 3 loops give 30 fps, so each pass takes about 0.67 s.
			// The value is written onto the library's clip itself.
			animClip.fps = animClip.frames.Length / SlotMachine._paylineAnimTime * s._numAnimLoops;

			symbolHighlight._animSprite.Library = s._anim;
			symbolHighlight._animGo.SetActive(true);

			symbolHighlight._animSprite.Play(animClip, 0.0f, animClip.fps);
			symbolHighlight._animSprite.transform.localPosition = new Vector3(0.0f, 0.0f, -150.0f);
			symbolHighlight._animSprite.transform.localScale = Vector3.one;
			_symbolHighlight = symbolHighlight;
		}

		yield return new WaitForSeconds(SlotMachine._paylineAnimTime);

		if (symbolHighlight != null)
		{
			symbolHighlight._animSprite.Stop();
			symbolHighlight._animGo.SetActive(false);
		}
		EndSymbolAnim();
	}
	
	private IEnumerator PlayHighSymbolAnimCor()
	{
		StartSymbolAnim();

		// The local position is saved before z is raised to _baseUiZ, so restoring it afterwards
		// also undoes the z change.
		Vector3 localPos = _t.localPosition;
		Vector3 pos = _t.position;
		pos.z = SlotMachine.instance._baseUiZ;
		_t.position = pos;

		Color color = _sprite.color;
		color += new Color(0.0f, -0.5f, -0.5f, 0.0f);

        // Green and blue are lowered by 0.5. Two yoyo loops of half the payline time each tint the
        // sprite and return it, filling the whole period.
        _tweener = HOTween.To(_sprite, SlotMachine._paylineAnimTime / 2, new TweenParms().Prop("color", color).Ease(EaseType.Linear).Loops(2, LoopType.Yoyo));
		yield return StartCoroutine(_tweener.WaitForCompletion());

		_t.localPosition = localPos;

		EndSymbolAnim();
	}

	private IEnumerator PlayLowSymbolAnimCor()
	{
		StartSymbolAnim();

		Vector3 localPos = _t.localPosition;
		Vector3 pos = _t.position;
		pos.z = SlotMachine.instance._baseUiZ;
		_t.position = pos;

		// Grows the cell to 1.13 with an overshoot ease and back again, in two half-period yoyo
		// loops.
		_tweener = HOTween.To(_t, SlotMachine._paylineAnimTime / 2, new TweenParms().Prop("localScale",
			new Vector3(1.13f, 1.13f, 1.13f)).Ease(EaseType.EaseOutBack).Loops(2, LoopType.Yoyo));
		yield return StartCoroutine(_tweener.WaitForCompletion());

		_t.localPosition = localPos;

		EndSymbolAnim();
	}

	private IEnumerator PlayMidSymbolAnimCor()
	{
		StartSymbolAnim();

		// The sprite is shown only for a plain cell, or for an owner cell at most one cell high;
		// other tall cells hide it while they flip.
		if (_tallPos == -1 || (_tallPos == 0 && _tallSymbolHeight <= 1))
		{
			SetSpriteVisible(true);
		}
		else
		{
			SetSpriteVisible(false);
		}

		Vector3 localPos = _t.localPosition;
		Vector3 pos = _t.position;
		pos.z = SlotMachine.instance._baseUiZ;
		_t.position = pos;

		// Four yoyo loops of a quarter period each turn the cell to 180 degrees about Y and back
		// twice.
		_tweener = HOTween.To(_t, SlotMachine._paylineAnimTime / 4, new TweenParms().Prop("localRotation", Quaternion.Euler(0.0f, 180.0f, 0.0f)).Ease(EaseType.Linear).Loops(4, LoopType.Yoyo));

		// to avoold visual artefacts
		var scaleTweener = HOTween.To(_sprite, SlotMachine._paylineAnimTime/2, new TweenParms().Prop("scale", new Vector3(1.25f, 1.25f, 1.0f)).Ease(EaseType.Linear).Loops(2, LoopType.Yoyo));
		
		// Only the rotation tween is awaited; the scale tween is forced to complete so the sprite
		// cannot be left enlarged.
		yield return StartCoroutine(_tweener.WaitForCompletion());
		if( !scaleTweener.isComplete )
			scaleTweener.Complete();
		
		_t.localPosition = localPos;
		EndSymbolAnim();
	}

	private IEnumerator PlayCustomAnimationCor(Symbol symbol, OffScreenCameras.AnimationSource source, PaylineController.PaylineAnimationState state)
	{
		// With a delay of 0, HideSymbolCor never yields, so the static visual is hidden before
		// StartCoroutine returns.
		HideSymbol(0.0f);

		StartSymbolAnim();

		// A covered cell hides its owner's icon so the static tall image does not show through
		// while the win animation plays.
		if(_attachedTallSymbolOwner != null && 
			_attachedTallSymbolOwner != this && 
			_attachedTallSymbolOwner._symbolIcon != null)
		{
			_attachedTallSymbolOwner._symbolIcon.gameObject.SetActive(false);
		}

		if (OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.PlayAnimation(this, symbol, source, state);
		}

		yield return new WaitForSeconds(SlotMachine._paylineAnimTime);

		if (OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.PauseAnimation(this);
		}

		if(_attachedTallSymbolOwner != null && 
			_attachedTallSymbolOwner != this && 
			_attachedTallSymbolOwner._symbolIcon != null)
		{
			_attachedTallSymbolOwner._symbolIcon.gameObject.SetActive(true);
		}

		// EndSymbolAnim runs before ShowSymbol, so the layer and z are reset before the static
		// visual is shown again.
		EndSymbolAnim();
		ShowSymbol();
		customAnimationCorIEnumerator = null;
	}

	/// <summary>
	/// Used when the symbol has no custom animation. It only calls the icon's OnPlay and OnPause
	/// handlers one payline period apart, and changes no layer or animation state.
	/// </summary>
	private IEnumerator DummyAnimationCor(PaylineController.PaylineAnimationState state)
	{
		if(_symbolIcon != null && _symbolIcon.OnPlay != null)
		{
			_symbolIcon.OnPlay(_symbolIcon, state);
		}

		yield return new WaitForSeconds(SlotMachine._paylineAnimTime);

		if(_symbolIcon != null && _symbolIcon.OnPause != null)
		{
			_symbolIcon.OnPause(_symbolIcon);
		}
	}

	/// <summary>
	/// Stopping the coroutine part way skips its tail (PauseAnimation, EndSymbolAnim and
	/// ShowSymbol), so only the icon reactivation below brings the visual back.
	/// </summary>
	public void HideCustomAnim()
	{
		if (customAnimationCorIEnumerator != null)
		{
			StopCoroutine(customAnimationCorIEnumerator);
			customAnimationCorIEnumerator = null;
		}

		if (_symbolAnimation != null)
		{
			Destroy(_symbolAnimation.gameObject);
			_symbolAnimation = null;
		}

		if (_symbolIcon != null)
		{
			_symbolIcon.gameObject.SetActive(true);
		}
	}

	public void PlayExpandableSymbolAnim(Symbol symbol, Vector3 midPosition, int expSymbolPos, float animTime)
	{
		StartCoroutine(PlayExpandableSymbolAnimCor(symbol, midPosition, expSymbolPos, animTime));
	}

	/// <summary>
	/// Null slots, such as the one left for the symbol's own row, are skipped.
	/// </summary>
	public void DestroyDummySymbols()
	{
		if (_dummyExpandedSymbols != null)
		{
			if (_dummyExpandedSymbols.Length > 0)
			{
				for (int i = 0; i < _dummyExpandedSymbols.Length; i++)
				{
					if (_dummyExpandedSymbols[i] != null)
					{
						GameObject.Destroy(_dummyExpandedSymbols[i].gameObject);
						_dummyExpandedSymbols[i] = null;
					}
				}
			}
			_dummyExpandedSymbols = null;
		}
	}

	/// <summary>
	/// Does nothing unless _isExpanded is set. The dynamic expansion path never sets it, so its
	/// copies are removed only by DestroyDummySymbols.
	/// </summary>
	public void HideExpandingAnim()
	{
		if (_isExpanded)
		{
			if (_animationSprite != null)
			{
				_animationSprite.gameObject.SetActive(false);
			}

			if (_expandingSymbolAnimation != null)
			{
				Destroy(_expandingSymbolAnimation.gameObject);
				_expandingSymbolAnimation = null;
			}
			_wasModifiedDuringExpanding = false;
			_isExpanded = false;
		}
	}

	/// <summary>
	/// The old icon goes back to the pool first, so even a call that returns null (when neither
	/// prefab is set) leaves the cell without an icon.
	/// </summary>
	public SymbolAnimation CreateStaticAnimation(SymbolSpriteData newSprite)
	{
		if (_symbolIcon != null)
		{
			SymbolPoolManager.ReturnToPool(_symbolIcon);
			_symbolIcon = null;
		}

		if (newSprite._symbolAnimationPrefab == null &&
			newSprite._symbolStaticPrefab == null)
		{
			FC.Debug.LogError("Symbol static animation not assigned " + newSprite._symbolValue);
			return null;
		}

		// data for regular symbol animation
		var staticAnim = (newSprite._symbolStaticPrefab != null) ?
		  newSprite._symbolStaticPrefab : newSprite._symbolAnimationPrefab;

		// data for tall symbol static
		if (newSprite._tallSymbolHeight > 0 &&
			newSprite._dynamicHeightTallSymbols != null &&
			newSprite._dynamicHeightTallSymbols.Length > 0)
		{
			// Tall data chooses its prefab by height; for example, a height of 3 uses element 2.
			staticAnim = newSprite._dynamicHeightTallSymbols[newSprite._tallSymbolHeight - 1];
		}

		var poolAnim = SymbolPoolManager.GetFromPool(staticAnim);
		poolAnim.SetMaskIdToReel(_reelId);

		HelperMethods.ChangeLayer(poolAnim.gameObject,
			Layers.symbolsLayer,
			true);
		
		poolAnim._t.parent = _t;
		poolAnim._t.localPosition = Vector3.zero;
		poolAnim._t.localScale = Vector3.one;
		_symbolIcon = poolAnim;
		// Stackable short symbols are treated as non-tall (-1) even when the data holds a tall
		// position.
		_tallPos = (newSprite._stackableShortSymbol) ? -1 : newSprite._tallSymbolPosition;
		SetSpriteVisible(false);
		_symbolIcon.Attached(this);
		return poolAnim;
	}

	/// <summary>
	/// Makes this cell the owner with an empty reference list. It sets _tallPos to the data's tall
	/// position even when CreateStaticAnimation chose -1.
	/// </summary>
	public SymbolAnimation AttachTallSymbolStaticAnimation(SymbolSpriteData newSprite, Vector3 localPosition)
	{
		SymbolAnimation symbolAnim = CreateStaticAnimation(newSprite);
		if (symbolAnim != null)
		{
			symbolAnim._t.localPosition = localPosition;
			_attachedTallSymbol = symbolAnim._t;
			_attachedTallSymbolOwner = this;
			_attachedTallSymbolRefs.Clear();
			_tallPos = newSprite._tallSymbolPosition;
		}
		return symbolAnim;
	}

	/// <summary>
	/// Returns false, with nothing changed, when no live reference remains. Otherwise the first
	/// live reference receives the icon, its transform and the same list object, minus itself.
	/// </summary>
	public bool TryReattachTallSymbol(SlotReelDistance reel)
	{
		SlotReelSymbol reattachTo = null;
		foreach (var symbol in _attachedTallSymbolRefs)
		{
			if (symbol != null)
			{
				reattachTo = symbol;
				break;
			}
		}

		if (reattachTo != null)
		{
			Transform tmpAttachedSymbol = _attachedTallSymbol;

			reattachTo._attachedTallSymbol = tmpAttachedSymbol;
			reattachTo._attachedTallSymbolOwner = reattachTo;
			reattachTo._attachedTallSymbolRefs = _attachedTallSymbolRefs;
			reattachTo._attachedTallSymbolRefs.Remove(reattachTo);
			reattachTo._symbolIcon = _symbolIcon;

			_attachedTallSymbol.parent = reattachTo._t;
			// The new owner's own _tallPos decides where the icon is placed under it.
			_attachedTallSymbol.localPosition = reel.LocalPositionForTallPosition(reattachTo._tallPos, SlotMachine.instance._themeConfig._tallSymbolHeight);

			// The remaining covered cells are pointed at the new owner, so forwarding in
			// PlaySymbolAnim keeps working.
			foreach (var r in reattachTo._attachedTallSymbolRefs)
			{
				r._attachedTallSymbolOwner = reattachTo;
			}

			_attachedTallSymbol = null;
			_attachedTallSymbolOwner = null;
			// This cell gets a new empty list because the old list object now belongs to the new
			// owner.
			_attachedTallSymbolRefs = new List<SlotReelSymbol>();
			_symbolIcon = null;
			_tallPos = -1;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Should be called on the owner. List.Add does not check for duplicates, so adding the same
	/// cell twice records it twice.
	/// </summary>
	public void AddTallSymbolReference(SlotReelSymbol r)
	{
		_attachedTallSymbolRefs.Add(r);
		r._attachedTallSymbolOwner = this;
	}

	public void OnReelStop(SlotReelDistance reel)
	{
		// Call pool animation stopped.
		if (_symbolIcon != null)
		{
			_symbolIcon.ReelStopped();
		}
	}
	#endregion //public_interface

	#region private_methods

	/// <summary>
	/// The yOffset counts whole symbol heights from the middle: expSymbolPos 0, 1 and 2 give -h, 0
	/// and +h.
	/// </summary>
	private IEnumerator PlayExpandableSymbolAnimCor(Symbol s, Vector3 midPosition, int expSymbolPos, float expandingTime)
	{
		float symbolHalfHeight = SlotMachine.instance._symbolHeight;
		float yOffset = (expSymbolPos - 1) * symbolHalfHeight;

		// The coroutine only starts tweens and never waits for them, so it registers and
		// unregisters within the frame it starts.
		_animatingSymbols.Add(this);
		_isAnimating = true;

		// custom animation
		if (s._expandingSymbolAnimation != null)
		{
			// new
			if (_animationHolder != null)
			{
				// New path: it needs _animationHolder, and it grows from a zero vertical scale
				// under that holder.
				_expandingSymbolAnimation = GameObject.Instantiate(s._expandingSymbolAnimation) as SymbolAnimation;
				if (_expandingSymbolAnimation._mask != null)
				{
					_expandingSymbolAnimation.SetMaskId(_uniqueMaskId);
				}
				HelperMethods.ChangeLayer(_expandingSymbolAnimation.gameObject,
					Layers.symbolsLayer, true);
				
				_expandingSymbolAnimation._t.parent = _animationHolder;
				_expandingSymbolAnimation._t.localPosition = new Vector3(0.0f, yOffset, 0.0f);

				_animationHolder.localScale = new Vector3(1.0f, 0.0f, 1.0f);

				_isExpanded = true;
			}
			if (_animationSprite != null)
			{
				_animationSprite.gameObject.SetActive(false);
			}
		}
		// legacy custom animation
		else if (s._expandingAnimation != null)
		{
			// check we have reference to animation sprite
			if (_animationSprite == null)
			{
				_animatingSymbols.Remove(this);
				_isAnimating = false;
				yield break;
			}

			_isExpanded = true;

			_animationSprite.gameObject.SetActive(true);
		 	Vector3 asPos = _animationSprite.transform.localPosition;
			asPos.y = yOffset;
			_animationSprite.transform.localPosition = asPos;

			tk2dSpriteAnimator animator = _animationSprite.GetComponent<tk2dSpriteAnimator>();

			if (animator != null)
			{
				animator.Library = s._expandingAnimation;
				animator.Play("expanding");
			}
		}
		// dynamic
		else
		{
			// Dynamic path: a copy is placed at each row offset -1, 0 and +1 except the symbol's
			// own row.
			_dummyExpandedSymbols = new SymbolAnimation[3];

			for (int i = 0; i < 3; i++)
			{
				// For example, with expSymbolPos 0, -yOffset is h, so i = 2 is skipped. The copies
				// for i = 0 and i = 1 start at local y +h, from the Translate below, and slide to
				// -h and 0.
				if (symbolHalfHeight * (i - 1) == -yOffset)
				{
					continue;
				}
				
				SymbolAnimation dummy = Instantiate(s._symbolAnimation) as SymbolAnimation;

				HelperMethods.ChangeLayersRecursively(dummy._t, Layers.symbols);
				dummy.transform.parent = transform;
				dummy.transform.localScale = Vector3.one;
				dummy.transform.localPosition = Vector3.zero;

				var endPos = dummy.transform.localPosition;
				endPos.y += symbolHalfHeight * (i - 1);
				endPos.z -= 1.0f;

				dummy.transform.Translate(0.0f, -yOffset, -1.0f);

				_dummyExpandedSymbols[i] = dummy;

				HOTween.To(dummy.transform, expandingTime, new TweenParms().Prop("localPosition", endPos).Ease(EaseType.EaseOutQuad));
			}
		}

		if (_animationSprite != null)
		{
			_animationSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			// The fade-in takes 90% of the expanding time, so the sprite is fully opaque before
			// the expansion ends.
			HOTween.To(_animationSprite, expandingTime * 0.9f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)));
		}

		// animate animation object by scaling it vertically only
		if (_animationHolder != null)
		{
			_animationHolder.localScale = new Vector3(1.0f, 0.0f, 1.0f);

			Vector3 ahPos = _animationHolder.localPosition;
			ahPos.y = 0.0f;
			_animationHolder.localPosition = ahPos;

			HOTween.To(_animationHolder, expandingTime, new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)));
		}

		// add expanding effect
		GameObject fxPrefab = SlotMachine.instance._themeConfig._fxExpandPrefab;

		
		if (fxPrefab != null && _animationSprite != null)
		{
			var expandingFx = GameObject.Instantiate(fxPrefab) as GameObject;
			if (expandingFx != null)
			{
				var pos = _animationSprite.transform.position;
				// Only the dynamic path moves the effect by yOffset.
				if (s._expandingAnimation == null && s._expandingSymbolAnimation == null)
				{
					pos -= new Vector3(0.0f, yOffset, 0.0f);
				}
				// The effect's world z is set to -80; the object is destroyed after 2 s in every
				// case.
				pos.z = -80.0f;

				expandingFx.transform.position = pos;

				var expController = expandingFx.GetComponent<ExpandController>();
				if (expController != null)
				{
					expController.Animate(expandingTime, yOffset);
				}
			}
			Destroy(expandingFx, 2.0f);
		}

		_animatingSymbols.Remove(this);
		_isAnimating = false;

		yield return null;
	}


	/// <summary>
	/// Completing before killing applies the tween's end values, so a symbol interrupted mid-effect
	/// returns to its rest pose.
	/// </summary>
	public void ShowSymbol()
	{
		if (_tweener != null)
		{
			_tweener.Complete();
            _tweener.Kill();
			_tweener = null;
		}
		StopCoroutine("HideSymbolCor");
		StopCoroutine("PlayCustomAnimationCor");
		if (_symbolIcon != null)
		{
			_symbolIcon.gameObject.SetActive(true);
		}
		else
		{
			_sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
	}

	public void HideSymbol(float delay)
	{
		StartCoroutine(HideSymbolCor(delay));
	}

	private IEnumerator HideSymbolCor(float delay)
	{
		if (delay != 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		if (_symbolIcon != null)
		{
			_symbolIcon.gameObject.SetActive(false);
		}
		else
		{
			_sprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f); // alpha 0%
		}
	}

	public void HideText()
	{
		_text.gameObject.SetActive(false);
	}

	/// <summary>
	/// Uses "N0" with the current culture, so in an English culture 1234.5 is shown as "1,235".
	/// </summary>
	public void SetExpText(double xp)
	{
		_text.gameObject.SetActive(true);
		_text.text = string.Format("{0:N0}", xp);
	}

	/// <summary>
	/// Shows the rounded points with the word "points" on a second line.
	/// </summary>
	public void SetTournamentText(double points)
	{
		_text.gameObject.SetActive(true);
		_text.text = string.Format("{0:N0}\npoints", points);
	}

	public void PaylineHighlight(float delay)
	{
		StartCoroutine(PaylineHighlightCor(delay));
	}

	/// <summary>
	/// Spawns the theme's payline effect at the symbol's position after the delay; the effect is
	/// not destroyed here.
	/// </summary>
	private IEnumerator PaylineHighlightCor(float delay)
	{
		yield return new WaitForSeconds(delay);

		GameObject fxPrefab = SlotMachine.instance._themeConfig._fxPaylinePrefab;

		if (fxPrefab != null)
		{
			GameObject fx = GameObject.Instantiate(fxPrefab) as GameObject;
			if (fx != null)
			{
				fx.transform.position = transform.position;
			}
		}
	}

	private void SetupEffectMaterial(SymbolHighlight symbolHighlight, Symbol symbol)
	{
		SymbolSpriteData spriteData = SlotMachine.instance._symbolCollectionManager._model.GetSpriteIdForSymbolId(_symbolValue);

		Shader effectShaderOverride = null;
		Texture maskOverride = null;

		// Slow devices replace the shader and mask with PaylineController's defaults; on other
		// devices nulls are passed, so no override is made.
		if (Brain._slowDevice)
		{
            effectShaderOverride = PaylineController.instance._defaultSymbolAnimShaderSlow;
			maskOverride = PaylineController.instance._defaultSymbolAnimData._mask;
		}

		symbolHighlight.SetupEffectMaterial(
			_symbolValue,
			spriteData,
			effectShaderOverride,
			maskOverride
		);
	}

	/// <summary>
	/// The layer and z are changed only on the first start, so nested starts do not apply them
	/// again.
	/// </summary>
	private void StartSymbolAnim()
	{
		_animatingSymbols.Add(this);

		if (!_isAnimating)
		{
			_isAnimating = true;
			SlotMachine.instance.SetSymbolLayerAndZ(this, Layers.reelsLayer, 0.0f);
		}
	}
	private void EndSymbolAnim()
	{
		_animatingSymbols.Remove(this);

		_isAnimating = false;

		// The fallback sprite is shown again only for a non-tall cell that has no pooled icon.
		if (_tallPos == -1 &&
			_symbolIcon == null)
		{
			SetSpriteVisible(true);
		}

		SlotMachine.instance.ResetSymbolLayerAndZ(this, Layers.symbolsLayer);
	}
	#endregion //private_methods
}
