/*
 * Shows multiplier numbers over wild symbols once the reels stop, driven by the WildsMultiplier
 * mechanic found in the slot machine model. Awake hooks the reel-stop and spin-reset events. On
 * reel stop, each entry of a triggered multiplier spawns an animation over its symbol, and sounds
 * are chosen by the last entry's index. Spawned animations are kept in a list and destroyed at the
 * next spin reset. When a SymbolLandAnimationContainer sits on the same object, the view also
 * tells the land-animation system to skip symbols that have a wild entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class WildsMultiplierView : MonoBehaviour
{
	[Serializable]
	public class MulitplierSound
	{
		public int _index;
		public FCSoundClip _sound;
	}
	
	public WildsMultiplierAnimation _animationPrefab;
	public MulitplierSound[] _sounds;
	public bool _playAnimations = true;
	
	SlotMachine _slotMachine;
	WildsMultiplier _wildsMultiplier;

	List<WildsMultiplierAnimation> _instances = new List<WildsMultiplierAnimation>();
	/// <summary>
	/// Records whether Start registered with SymbolLandAnimation, so OnDestroy unregisters only
	/// what was registered.
	/// </summary>
	bool _hasSymbolLandAnimations = false;

	void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_wildsMultiplier = this._slotMachine._model.GetCustomMechanics<WildsMultiplier>();

		_slotMachine.OnReelsStopped += OnReelsStopped;
		_slotMachine.OnResetForSpin += OnResetForSpin;
	}

	void Start()
	{
		_hasSymbolLandAnimations = GetComponent<SymbolLandAnimationContainer>() != null;
		if (_hasSymbolLandAnimations)
		{
			SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol += ShouldPlayAnimationForSymbol;			
		}
	}

	void OnDestroy()
	{
		_slotMachine.OnReelsStopped -= OnReelsStopped;
		_slotMachine.OnResetForSpin -= OnResetForSpin;

		if (_hasSymbolLandAnimations)
		{
			SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol -= ShouldPlayAnimationForSymbol;
		}
	}
	
	void OnReelsStopped()
	{
		if (_wildsMultiplier != null && _wildsMultiplier._triggered)
		{
			int index = 0;
			foreach (var entry in _wildsMultiplier._wilds)
			{
				if (_playAnimations)
				{
					// The entry's column is shifted by the extra symbols above the visible area to
					// reach the symbol's reel position.
					var symbol = _slotMachine.GetSymbolForPosition(entry._row, entry._col + SlotReelModel.EXTRA_SYMBOLS_TOP);
					PlayMultiplierAnimation(entry._multiplier, symbol._t);
				}

				// Overwritten on each pass, so after the loop it holds the last entry's index, or
				// 0 when there are no entries.
				index = entry._index;
			}
			
			if (_sounds.Length > 0) {
				for (int i = 0; i < _sounds.Length; i++) {
					// Every sound whose index matches and that has a clip plays, so several can
					// sound at once.
					if (_sounds[i]._index == index && _sounds[i]._sound._audioClip != null) {
						AudioPlayer.instance.PlaySoundEffect(_sounds[i]._sound);
					}
				}
			}
		}
	}
	
	void OnResetForSpin()
	{
		RemoveAnimations();
	}
	
	void RemoveAnimations()
	{
		foreach (var animation in _instances)
		{
			if (animation != null)
			{
				Destroy(animation.gameObject);
			}
		}
		
		_instances.Clear();
	}
	
	bool ShouldPlayAnimationForSymbol(int reelId, int col)
	{
		if (_wildsMultiplier == null || !_wildsMultiplier._triggered)
		{
			return true;
		}
		
		// Find this combo - are we supposed to play an animation instead?
		var combo = _wildsMultiplier._wilds.Find((WildsMultiplier.WildEntry w) => {
			return (w._row == reelId && w._col == col);
		});
		
		return combo == null;
	}
	
	void PlayMultiplierAnimation(int multiplier, Transform symbol)
	{
		if (_animationPrefab == null)
		{
			return;	
		}
		
		var animation = Instantiate(_animationPrefab) as WildsMultiplierAnimation;
		
		if (animation != null)
		{
			// Placed at the symbol's world position, moved by -300 on z.
			Vector3 position = symbol.position + new Vector3(0f, 0f, -300f);
			animation._t.parent = _slotMachine._t;
			animation._t.position = position;
			
			animation.AnimateX(multiplier, /*playSound=*/true);
			_instances.Add(animation);
		}
	}
	
	void PlayFreeSpinsAnimation(int fs)
	{
		if (_animationPrefab == null)
		{
			return;	
		}
		
		var animation = Instantiate(_animationPrefab) as WildsMultiplierAnimation;
		
		if (animation != null)
		{
			animation._t.parent = _slotMachine._t;
			var pos = animation._t.position;
			// Placed at fixed x 512 and y 384, keeping the z it was instantiated with, at half
			// scale.
			pos.x = 512f;
			pos.y = 384f;
			animation._t.position = pos;
			animation._t.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			animation.Animate(string.Format("You won {0} free spins", fs), /*playSound=*/true);
		}
	}
}
