/*
 * Adds effects to a progressive-pick prize on the same GameObject by subscribing to its
 * OnStartAnimate event in Awake. A non-grayed prize gets a cannonball flying to it, with hit
 * particles and cleanup when it arrives. Every prize view also spins in from a 90-degree Y
 * rotation.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class PeterPanCustomAnimations : MonoBehaviour 
{
	public Transform	_cannonballPrefab;
	public GameObject	_hitParticlesPrefab;

	ProgressivePickPrize 	_prize;
	ProgressivePickChest	_chest;

	void Awake()
	{
		_prize = gameObject.GetComponent<ProgressivePickPrize>();
		_chest = gameObject.GetComponent<ProgressivePickChest>();

		if(_prize != null)
		{
			_prize.OnStartAnimate 	+= PrizeOnStartAnimate;
		}

		if(_chest != null)
		{
			_chest.OnStartAnimate 	+= ChestOnStartAnimate;
		}
	}

	void PrizeOnStartAnimate(ProgressivePickPrize prize, Transform view, bool grayed)
	{
		const float duration = 0.3f;

		if(_cannonballPrefab != null && grayed == false)
		{
			// The cannonball starts at the mini-game's cannonball background position, taken from
			// the PeterPanMiniGame singleton.
			var cb = Instantiate(_cannonballPrefab, PeterPanMiniGame.instance._cannonballsBg.position, Quaternion.identity) as Transform;

			if(cb != null)
			{
				HOTween.To(cb, duration, new TweenParms()
						.Prop("position", view.position)
						.Ease(EaseType.EaseOutCirc)
						.OnComplete(() =>
						{
								if(_hitParticlesPrefab != null)
								{
									// The hit particles are spawned 130 units lower in z than the
									// cannonball, and the cannonball is destroyed once it arrives.
									Instantiate(_hitParticlesPrefab, cb.position + new Vector3(0, 0, -130), Quaternion.identity);
								}
							
								Destroy(cb.gameObject);
						}));
			}
		}
		
		HOTween.From(view, 1f, new TweenParms()
				.Prop("localRotation", Quaternion.Euler(0, 90, 0))
				.Ease(EaseType.EaseOutCirc)
				.Delay(grayed ? 0.0f : (duration + 0.2f)));
	}


	void ChestOnStartAnimate(ProgressivePickChest chest)
	{
	}

}
