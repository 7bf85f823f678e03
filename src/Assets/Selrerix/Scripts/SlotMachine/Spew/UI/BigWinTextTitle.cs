/*
 * Caches its transform on wake so that Hide can shrink it to zero over 0.4 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class BigWinTextTitle : MonoBehaviour {
	
	private Transform _t;

	private void Awake(){
		_t = transform;	
	}
	
	public void Hide(){
		_t.DOScale(Vector3.zero, 0.4f).SetEase(Ease.Linear).SetDelay(0.1f);
	}
}
