/*
 * Shows what one pick chest holds once it is opened and then flies parts of it toward other screen
 * positions. Show runs only once per instance. It finds the prize entry whose type matches the
 * prize and hides all the others. It starts the entry's appear animation and fills in its amount
 * and multiplier texts. It also publishes those texts through _amount and _multiplier. Later,
 * AnimateAmount and AnimateSkull work on the entry remembered by Show, so they do nothing if Show
 * has not run.
 */
using Holoville.HOTween;
using UnityEngine;
using System;
using System.Collections.Generic;

public class ProgressivePickPrize : MonoBehaviour
{
	[Serializable]
	public class MultiplierArtEntry
	{
		public GameObject _art;
		public int _value = 1;
	}

	[Serializable]
	public class PrizeEntry
	{
		public ProgressivePick.PrizeType _type;
		public Transform _prizeT;
		public SpriteRenderer _prizeSprite;
		public SpriteRenderer[] _randomViews;
		public TextBoxProxy _amount;
		public TextBoxProxy _multiplier;
		public bool _useAnimateT;
		public Transform _animateT;
		public MultiplierArtEntry[] _multipliers;
		public bool _hideAfterDelay;
		public Transform _pickFxPrefab;
		public SpriteRenderer _extraTournamentSwap;
	}

	public System.Action<ProgressivePickPrize, Transform, bool> OnStartAnimate;

	public List<PrizeEntry> _prizes = new List<PrizeEntry>();

	/// <summary>
	/// Show overwrites this with the visible entry's amount text, or with null when that entry has
	/// none, so any value set in the Inspector does not last.
	/// </summary>
	public TextBoxProxy _amount;
	/// <summary>
	/// Show replaces this with the visible entry's multiplier text, or with null when that entry
	/// has none or the multiplier is 1.
	/// </summary>
	public TextBoxProxy _multiplier;

	public bool _animateAmount;
	public bool _animateSkullToPosition = true;

	/// <summary>
	/// Makes Show one-shot and gates both fly animations.
	/// </summary>
	bool _shown;
	/// <summary>
	/// The entry that matched the prize type in Show, which the fly animations move.
	/// </summary>
	PrizeEntry _visiblePrize;

	public void Show(ProgressivePick.PickChestPrize prize, bool grayed = false)
	{
		if (_shown)
		{
			return;
		}
		_shown = true;

		foreach (var prizeEntry in _prizes)
		{
			if (prizeEntry._type == prize._type)
			{
				_visiblePrize = prizeEntry;

				prizeEntry._prizeT.gameObject.SetActive(true);
				if (!grayed)
				{
					if (prizeEntry._hideAfterDelay)
					{
						// The prize shrinks to nothing over 0.5 seconds after a 1 second delay.
						HOTween.To(prizeEntry._prizeT, 0.5f, new TweenParms().Prop("localScale", Vector3.zero).Delay(1));
					}


					if (prizeEntry._pickFxPrefab != null)
					{
						Utils.InstantiateAsChild(prizeEntry._pickFxPrefab, transform);
					}
				}

				SpriteRenderer actualSpriteRenderer = prizeEntry._prizeSprite;
				// Random.Range with ints excludes the upper bound, so with 3 views the index is 0,
				// 1 or 2. The chosen view is the one that is later greyed.
				if (prizeEntry._randomViews.Length > 0)
				{
					int randomNum = UnityEngine.Random.Range(0, prizeEntry._randomViews.Length);
					for (int i = 0; i < prizeEntry._randomViews.Length; i++)
					{
						var r = prizeEntry._randomViews[i];
						if (randomNum == i)
						{
							r.gameObject.SetActive(true);
							actualSpriteRenderer = r;
						}
						else
						{
							r.gameObject.SetActive(false);
						}
					}
				}
				
				// A subscriber takes over the appear animation entirely; otherwise the default
				// grow-from-zero animation runs.
				if (OnStartAnimate != null)
				{
					OnStartAnimate(this, prizeEntry._prizeT, grayed);
				}
				else
				{
					PlayStartShowAnimation(prizeEntry._prizeT);
				}

				if (grayed && actualSpriteRenderer != null)
				{
					// Half brightness with full alpha marks a prize that is shown without being
					// won.
					actualSpriteRenderer.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);

					if (prizeEntry._multiplier != null)
					{
						prizeEntry._multiplier.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
					}
				}
				
				if (prizeEntry._amount != null)
				{
					prizeEntry._amount.text = HelperMethods.ConvertToShortNumberNotation((float) prize._amount);
					_amount = prizeEntry._amount;
				}
				else
				{
					_amount = null;
				}

				// A multiplier of 1 shows no text. A multiplier of 3 shows "x3".
				if (prizeEntry._multiplier != null && prize._multiplier != 1)
				{
					prizeEntry._multiplier.text = "x" + prize._multiplier.ToString("N0");
					_multiplier = prizeEntry._multiplier;
				}
				else
				{
					_multiplier = null;
				}

				// Only the first art entry whose value equals the prize multiplier is switched on,
				// and its sprite is handed to the game as the current multiplier image.
				for (int i = 0; i < prizeEntry._multipliers.Length; i++)
				{
					if (prizeEntry._multipliers[i]._value == prize._multiplier)
					{
						prizeEntry._multipliers[i]._art.SetActive(true);

						SpriteRenderer s = prizeEntry._multipliers[i]._art.GetComponent<SpriteRenderer>();
						if (s != null)
						{
							ProgressivePickGame.instance.SetCurrentMultiplierView(s.sprite);
						}
						break;
					}
				}
				
			}
			else
			{
				prizeEntry._prizeT.gameObject.SetActive(false);
			}
                
		}
	}

	public void AnimateAmount(Vector3 bankPosition)
	{
		if (!_shown)
		{
			return;
		}
		
		if (!_animateAmount)
		{
			return;
		}

		if (_visiblePrize != null && _visiblePrize._amount != null)
		{
			// After a 1 second delay, the amount text moves over 1.1 seconds to 50 units right of
			// the bank position, overshooting slightly, and is then hidden.
			HOTween.To(_visiblePrize._amount.transform, 1.1f, new TweenParms().Prop("position", bankPosition + new Vector3(50, 0, 0)).Ease(EaseType.EaseOutBack).Delay(1).OnComplete(() =>
			{
				_visiblePrize._amount.gameObject.SetActive(false);
			}));
		}
	}

	public void AnimateSkull(Vector3 livePosition)
	{
		if (!_shown)
		{
			return;
		}
		
		if (!_animateSkullToPosition)
		{
			return;
		}

		if (_visiblePrize == null || _visiblePrize._prizeT == null)
		{
			return;
		}

		var animT = _visiblePrize._prizeT;
		// _animateT replaces the prize transform only when it is both flagged and assigned.
		if (_visiblePrize._useAnimateT && _visiblePrize._animateT != null)
		{
			animT = _visiblePrize._animateT;
		}
		
		// After a 1 second delay, the chosen transform moves to the target over 0.5 seconds and is
		// hidden when it arrives.
		HOTween.To(animT, 0.5f, new TweenParms().Prop("position", livePosition).Ease(EaseType.EaseOutCubic).Delay(1).OnComplete(() =>
		{
			animT.gameObject.SetActive(false);
		}));
	}
	
	private void PlayStartShowAnimation (Transform prizeT) {
		// HOTween.From starts at zero scale and grows back to the prize's current scale over 0.5
		// seconds.
		HOTween.From(prizeT, 0.5f, new TweenParms().Prop("localScale", new Vector3(0, 0, 0)).OnUpdate(() =>
		{
		}));
	}
}
