/*
 * Shows the highlight particles and the amount text for one prize type. The text starts hidden.
 * The first ShowText call reveals it with a short fade-in, and later calls only replace the text.
 */
using UnityEngine;
using Holoville.HOTween;

public class TreasurePrizeAnimator : MonoBehaviour {
	public TreasurePrizeType		_type;

	public ParticleSystem			_highlightFx;
	public SpriteRenderer			_sprite;
	
	public TextBoxProxy				_amount;
	
	// Use this for initialization
	private void Awake() {
		if (_amount != null) {
			_amount.gameObject.SetActive(false);
		}
	}

	public void Highlight() {
		if (_highlightFx != null) {
			_highlightFx.Play();
		}
	}

	public void StopHighlight() {
		if (_highlightFx != null) {
			_highlightFx.Stop(true);
			// Clearing removes particles already emitted, so the highlight vanishes at once
			// instead of fading out.
			_highlightFx.Clear(true);
		}
	}

	public void ShowText(string str, string suffix = "") {
		if (_amount != null) {

			if(!_amount.gameObject.activeSelf) {
				_amount.gameObject.SetActive(true);
				Color destinationColor = new Color(_amount.color.r, _amount.color.g, _amount.color.b, 0f);
				// Tweens from transparent to the current colour over 0.1 seconds.
				HOTween.From(_amount, 0.1f, new TweenParms().Prop("color", destinationColor) );
			}
			
			_amount.text = str + suffix;
		}
	}
	
	public void ShowText(double amt, string suffix = "") {
		// Formats with group separators and no decimals, so 12345.6 becomes 12,346 under an
		// English culture.
		ShowText(amt.ToString("N0"), suffix);
	}
}
