/*
 * When the special symbol shows on the third reel, copies of each visible symbol of the listed
 * values fly into it and then into a progress bar. The originals stay hidden until a delayed
 * reveal. The collected count adds to _value; at 25 the bar fills, setting _barFilled and holding
 * _blockFlow for four seconds. OnResetForSpin, hooked in Awake, stops the special animation, shows
 * symbols still hidden and empties a filled bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class MidReelAnimation : MonoBehaviour {
	
	const int _maxValue = 25;
		
	public static MidReelAnimation instance;
	
	public MidReelAnimationSymbol _symbolViewPrefab;
	
	public tk2dSpriteAnimator     _animation;
	
	public MidReelAnimationBar    _barPrefab;
	
	[HideInInspector]
	public bool _barFilled = false;
	
	[HideInInspector]
	public bool _blockFlow = false;
	
	List<SlotReelSymbol> _hiddenSymbols = new List<SlotReelSymbol>();
	
	SymbolValue[] _suckedSymbols = new SymbolValue[] {
		SymbolValue.Low4, SymbolValue.Low5, SymbolValue.Low6, SymbolValue.Low7, SymbolValue.Mid6
	};

	int _value = 0;
	
	bool _revealingHiddenSymbols = false;
	
	Transform _t;
	
	float _animationZ = 0;
	float _symbolZ    = 0;
	
	MidReelAnimationBar _bar;
	
	void Awake() {
		instance   = this;
		_t         = transform;
		// The special animation sits 5 units and the symbol copies 10 units lower in z than this
		// object, so they layer apart.
		_animationZ = _t.position.z - 5f;
		_symbolZ    = _t.position.z - 10f;
		CreateBar();
		
		// Subscribe to the OnResetForSpin event
		SlotMachine.instance.OnResetForSpin += OnResetForSpin;
	}
	
	void OnDestroy()
	{
		// Unsubscribe from the OnResetForSpin event
		SlotMachine.instance.OnResetForSpin -= OnResetForSpin;
	}
	
	/// <summary>
	/// Yields for the whole Play sequence, including the 4-second hold when the bar fills, but only
	/// when the special symbol is found.
	/// </summary>
	public IEnumerator CheckBoard(SlotMachine machine) {
		SlotReelSymbol special;
		
		if (BonusSymbolOnBoard(machine, out special)) {
			yield return StartCoroutine(Play(machine, special));
		}
	}
	
	void OnResetForSpin()
	{
		StopSpecialSymbolAnimation();
		if (_revealingHiddenSymbols) {
			// The reveal coroutine is started by name, which is what lets it be stopped by name
			// here.
			StopCoroutine("RevealHiddenSymbolsCor");
			for (int i=0; i<_hiddenSymbols.Count; i++) {
				_hiddenSymbols[i].ShowSymbol();
			}
			_revealingHiddenSymbols = false;
		}
		
		// reset bar
		if (_barFilled) {
			_barFilled = false;
			_bar.Play(0f, 0f);
			_value = 0;
		}
	}
	
	bool BonusSymbolOnBoard(SlotMachine machine, out SlotReelSymbol special) {
		special = null;
		if (machine._reels.Count < 3) {
			return false;
		}
		
		SlotReelDistance reel = machine._reels[2];
		int        reelSymbols = machine._model._reels[2]._numSymbolsVisible;
		for (int s=0; s<reelSymbols; s++) {
			// Adding EXTRA_SYMBOLS_TOP skips rows above the visible window. Only the first special
			// symbol found is used.
			SlotReelSymbol sym = reel._symbolsFromTopToBottom[s + SlotReelModel.EXTRA_SYMBOLS_TOP];
			if (sym._symbolValue == SymbolValue.Hi_Special1) {
				special = sym;
				PlaySpecialSymbolAniamtion(special);
				return true;
			}
		}
		
		return false;
	}
	
	IEnumerator Play(SlotMachine machine, SlotReelSymbol special) {
		List<SlotReelSymbol> symbolsToAnimate = new List<SlotReelSymbol>();
		
		for (int reelId=0; reelId<machine._reels.Count; reelId++) {
			SlotReelDistance reel = machine._reels[reelId];
			int        reelSymbols = machine._model._reels[reelId]._numSymbolsVisible;
			for (int s=0; s<reelSymbols; s++) {
				SlotReelSymbol sym = reel._symbolsFromTopToBottom[s + SlotReelModel.EXTRA_SYMBOLS_TOP];
				for (int i=0; i<_suckedSymbols.Length; i++) {
					if (_suckedSymbols[i] == sym._symbolValue) {
						symbolsToAnimate.Add(sym);
						break;
					}
				}
			}
		}
		
		_hiddenSymbols.Clear();
		
		// Suppose 6 symbols take _value from 20 to 26. The bar fills over 1.1 seconds, clamping
		// 26/25 to full, and the originals reappear after 1.6 seconds.
		_value += symbolsToAnimate.Count;
		
		for (int i=0; i<symbolsToAnimate.Count; i++) {
			if (i == 0) {
				_bar.Play((float)_value / _maxValue, symbolsToAnimate.Count * 0.1f + 0.5f);
			}			
			AnimateSymbol(symbolsToAnimate[i], special, i * 0.1f);
		}
		
		RevealHiddenSymbols(symbolsToAnimate.Count * 0.1f + 1f);
		
		if (_value >= _maxValue) {
			_barFilled  = true;
			_blockFlow = true;
			yield return new WaitForSeconds(4f);
			_blockFlow = false;
		}
	}
		
	/// <summary>
	/// Each copy starts 0.1 seconds after the previous one.
	/// </summary>
	void AnimateSymbol(SlotReelSymbol symbol, SlotReelSymbol special, float delay) {
		if (_symbolViewPrefab == null || special == null || symbol == null) {
			return;
		}
		
		Vector3 pos = symbol._t.position;
		
		MidReelAnimationSymbol view = Instantiate(_symbolViewPrefab) as MidReelAnimationSymbol;
		
		view.SetView(symbol);
		
		view._t.position = new Vector3(pos.x, pos.y, _symbolZ);
		view._t.parent   = _t;
		
		symbol.HideSymbol(0f);
		_hiddenSymbols.Add(symbol);
		
		view._trailFx.gameObject.SetActive(true);
		
		// The copy takes 0.5 seconds to reach the special symbol. It fades from delay+0.3 and
		// reaches zero scale at delay+0.45, so it arrives unseen.
		HOTween.To(view._t, 0.5f, new TweenParms().Prop("position", new Vector3(special._t.position.x, special._t.position.y, _symbolZ))
												  .Ease(EaseType.EaseOutBack)
		                      					  .Delay(delay)
		                      					  .OnComplete(()=>{AnimatSymbolAppear(view);}));
		
		Color color = view._sprite.color;
		color.a     = 0;
		HOTween.To(view._sprite, 0.15f, new TweenParms().Prop("color", color)
														.Ease(EaseType.Linear)
														.Delay(delay + 0.3f));
		
		HOTween.To(view._t,     0.4f, new TweenParms().Prop("localScale", Vector3.zero)
													  .Ease(EaseType.Linear)
													  .Delay(delay + 0.05f));
		
	}
	
	void AnimatSymbolAppear(MidReelAnimationSymbol symbol)
	{
		symbol._trailFx.gameObject.SetActive(false);
		// At the bar's appear point, the copy grows from zero scale to 1.5 while fading after 0.2
		// seconds, then destroys itself.
		symbol._t.position = _bar._appearPosition.position;
		symbol._sprite.color = Color.white;
		Color color		   = symbol._sprite.color;
		color.a 		   = 0f;
		
		HOTween.To(symbol._sprite, 0.1f, new TweenParms().Prop("color", color)
								  						.Delay(0.2f)
						      							.Ease(EaseType.Linear));
		
		HOTween.To(symbol._t, 0.35f, new TweenParms().Prop("localScale", new Vector3(1.5f,1.5f,1.5f))
                                      .Ease(EaseType.Linear)
													  .OnComplete(()=>{Destroy(symbol.gameObject);}));
	}
	
	void PlaySpecialSymbolAniamtion(SlotReelSymbol special) {
		if (_animation == null || special == null) {
			return;
		}
		
		_animation.transform.position = new Vector3(special._t.position.x, special._t.position.y, _animationZ);
		_animation.gameObject.SetActive(true);
		_animation.Play();
	}
	
	void StopSpecialSymbolAnimation() {
		if (_animation == null) {
			return;
		}
		
		_animation.Stop();
		_animation.gameObject.SetActive(false);
	}
	
	void RevealHiddenSymbols(float delay) {
		// Only one reveal runs at a time. A pending one reads _hiddenSymbols when it fires, so it
		// also shows symbols hidden later.
		if (_revealingHiddenSymbols) {
			return;
		}
		
		_revealingHiddenSymbols = true;
		
		StartCoroutine("RevealHiddenSymbolsCor", delay);
	}
	
	IEnumerator RevealHiddenSymbolsCor(float delay) {
		yield return new WaitForSeconds(delay);
		
		for (int i=0; i<_hiddenSymbols.Count; i++) {
			_hiddenSymbols[i].ShowSymbol();
		}
		
		_revealingHiddenSymbols = false;
	}
	
	void CreateBar() {
		Vector3 pos 	    = Vector3.zero;
		_bar 			    = Instantiate(_barPrefab, pos, Quaternion.identity) as MidReelAnimationBar;
		if (_bar != null) {
			_bar.transform.parent = _t;
		}
	}
}
