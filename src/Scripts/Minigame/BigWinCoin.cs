/*
 * Emits a single sparkle particle after a delay. PlayAnimation clears the played flag and starts a
 * coroutine that waits and then emits; the flag, read through _SparklePlayed, turns true only when
 * a particle system is assigned.
 */
using UnityEngine;
using System.Collections;

public class BigWinCoin : MonoBehaviour {

	public ParticleSystem _sparkle;
	public Transform _t;
	public bool _SparklePlayed {
		get {return _sparklePlayed;}
	}
	private bool _sparklePlayed;

	void ResetAnimation() {
		_sparklePlayed = false;
	}

	public void PlayAnimation(float delay) {

		ResetAnimation();
		StartCoroutine(PlayAnimationCor(delay));
	}

	IEnumerator PlayAnimationCor(float delay) {
		yield return new WaitForSeconds(delay);

		PlaySparkle();
	}

	void PlaySparkle() {
		if(null != _sparkle) {
			_sparkle.Emit(1);
			_sparklePlayed = true;
		}
	}
}
