/*
 * Fades the haze sprite in from fully transparent over half a second on wake.
 */
using UnityEngine;
using DG.Tweening;

public class BlackHazeController : MonoBehaviour {

	public SpriteRenderer _blackHaze;

	private void Awake(){
		DOTween.ToAlpha(()=>_blackHaze.color, x=> _blackHaze.color = x, 0f, 0.5f).From();
	}

}
