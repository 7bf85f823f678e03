/*
 * Flying copy of a reel symbol; SetView copies the symbol's sprite style when _sprite is set.
 */
using UnityEngine;

public class MidReelAnimationSymbol : MonoBehaviour {

	public tk2dSprite                    _sprite;
	public Transform                     _t;
	public ParticleSystem 				 _trailFx;
	
	public void SetView(SlotReelSymbol symbol) {
		if (_sprite == null) {
			return;
		}
		
		Utils.CopyStyleSprite(symbol._sprite, _sprite, false);	
	}
	
}
