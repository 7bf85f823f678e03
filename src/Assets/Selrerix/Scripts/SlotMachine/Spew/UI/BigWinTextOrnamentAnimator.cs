/*
 * On wake, scales the object up from zero to its own scale over _animationTime, after waiting
 * _delay plus _delayDelta. Hide shrinks it back to zero.
 */
using UnityEngine;
using DG.Tweening;

public class BigWinTextOrnamentAnimator : MonoBehaviour {

	public float _delay = 1.0f;
	public float _delayDelta;
	public float _animationTime = 0.2f;
	
	private Transform _t;

	private void Awake(){
		_t = transform;	
		_t.DOScale(Vector3.zero, _animationTime).SetDelay(_delay + _delayDelta).SetEase(Ease.Linear).From();
	}

	public void Hide(){
		_t.DOScale(Vector3.zero, 0.4f).SetEase(Ease.Linear).SetDelay(0.1f);
	}
}
