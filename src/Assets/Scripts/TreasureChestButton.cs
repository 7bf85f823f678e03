/*
 * A pickable chest button that reports clicks through OnClick and plays particle effects.
 * SetForPicking re-enables the button, resets the sprite tint and the picked flag, and tweens
 * amplitude from 0 to 5 over 0.9 s. The first click after that spawns a click effect, while later
 * clicks only raise OnClick. OnAnimationStart destroys the spawned effect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class TreasureChestButton : MonoBehaviour {
	public Button _button;
	public SpriteRenderer _sprite;
	public ParticleSystem _clickFxPrefab;
	public ParticleSystem _highlightFx;
	public GameObject   _highlightFxGO;
	public Action<TreasureChestButton> OnClick;
	public float amplitude
	{
		get;
		set;
	}

	[HideInInspector]
	public bool _wasPicked;
	[HideInInspector]
	public Vector3 _finalPos;
	[HideInInspector]
	public Transform _t;

	bool _readyForPicking;

	ParticleSystem _clickFx;

	/// <summary>
	/// Caches the transform and its starting local position, and falls back to a Button on the same
	/// object.
	/// </summary>
	void Awake() {
		_t = transform;
		_finalPos = _t.localPosition;
		if (_button == null) {
			_button = GetComponent<Button>();
		}
	}
	void Update() {
	}

	public void OnAnimationStart() {
		if (_clickFx != null)
		{
			GameObject.Destroy( _clickFx.gameObject );
		}
	}

	public void SetForPicking() {
		if (_button != null) {
			_button.interactable = true;
		}
		if (_sprite != null) {
			_sprite.color = new Color( 1f, 1f, 1f, 1f );
		}
		_wasPicked = false;
		_readyForPicking = true;
		amplitude = 0f;
		// HOTween looks the property up by the name given, so the string must match the amplitude
		// property.
		HOTween.To( this, 0.9f, new TweenParms().Prop( "amplitude", 5f ) );
	}

	public void MakeDisabled()
	{
		if( _button != null )
			_button.interactable = false;

		enabled = false;
	}

	public void OnClickEvent() {
		if (OnClick != null) {
			OnClick( this );
		}

		if (_readyForPicking) {
			_readyForPicking = false;
			PlayPickFx();
		}
	}

	public void Highlight() {
		if (_highlightFxGO != null) {
			_highlightFxGO.SetActive(true);
		}
		if (_highlightFx != null) {
			_highlightFx.enableEmission = true;
			_highlightFx.Play();
		}
	}

	public void StopHighlight() {
		if (_highlightFx != null) {
			_highlightFx.Stop();
		}
		if (_highlightFxGO != null) {
			_highlightFxGO.SetActive(false);
		}
	}

	void PlayPickFx() {
		if (_highlightFx != null) {
			_highlightFx.Stop();
		}
		if (_clickFxPrefab != null) {
			_clickFx = GameObject.Instantiate( _clickFxPrefab ) as ParticleSystem;
			if (_clickFx != null) {
				// The click effect goes under the chest's parent, 50 units back along z, on the
				// Treasure layer.
				_clickFx.transform.parent = transform.parent;
				_clickFx.transform.position = transform.position + new Vector3( 0f, 0f, -50f );
				HelperMethods.ChangeLayer( _clickFx.gameObject, LayerMask.NameToLayer( "Treasure" ), false );
			}
		}
	}
}
