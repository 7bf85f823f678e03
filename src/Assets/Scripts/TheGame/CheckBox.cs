/*
 * Shows a tk2d sprite as a check box and keeps its button's sprite in step. Start looks up both
 * sprite ids and only then applies the stored state, because setting Checked earlier stores the
 * value without changing the sprite.
 */
using UnityEngine;

public class CheckBox : MonoBehaviour
{
	public string _offStateName;
	public string _onStateName;

    public tk2dSprite _sprite;

    public tk2dButton _button;

	public bool _checked;
	
	private bool _setup;
	
	int _offSpriteId;
	int _onSpriteId;
	
	void Start()
	{
		ChangedCollection (_onStateName, _offStateName);
		_setup = true;
		Checked = _checked;
	}

	/// <summary>
	/// Sprite ids are looked up by name in the sprite's current collection; a later Checked set
	/// uses them.
	/// </summary>
	public void ChangedCollection (string onStateName, string offStateName) {
		_offStateName = offStateName;
		_onStateName = onStateName;
		
		_offSpriteId = _sprite.Collection.GetSpriteIdByName(_offStateName);
		_onSpriteId = _sprite.Collection.GetSpriteIdByName(_onStateName);
	}

	public bool Checked {
		set {
			_checked = value;
			if(_setup)
			{
				if(_checked)
				{
					_sprite.spriteId = _onSpriteId;
				}
				else{
					_sprite.spriteId = _offSpriteId;
				}
			}

            // This runs even before setup, so the button receives whatever sprite is currently
            // shown.
            _button.UpdateSpriteIds(_sprite.spriteId, _sprite.GetCurrentSpriteDef().name);
        }
        get {
            return _checked;
        }
	}
}
