/*
 * Spins the object about Z each physics step and pulses its alpha and scale with HOTween tweens
 * that restart whenever the scale tween finishes.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ZeusRaysScrips : MonoBehaviour {

public float rotator ;
public float rotateSpeed = 0.5f ;
public float alpha = 1.0f ;
public float size = 1.0f ;


	void Start () {

		goAgain();

	}
	
	void FixedUpdate () {
	
		// The speed is added per physics step, not per second, so the spin rate follows the fixed
		// timestep.
		rotator = rotator + rotateSpeed;
		transform.rotation = Quaternion.Euler (0,0, rotator);

		gameObject.GetComponent<Renderer>().material.color = new Color(1,1,1,alpha);

	}
	
	void goAgain(){
		
		float newSize = UnityEngine.Random.Range(size,size+ 0.3f);
		//tween alpha to a random value
		HOTween.To(this, UnityEngine.Random.Range(0.6f,1.2f), new TweenParms().Prop("alpha",UnityEngine.Random.Range(0.5f,0.8f)).Ease(EaseType.Linear));
		//tween scale to targetscale
		HOTween.To(transform, UnityEngine.Random.Range(0.7f,0.8f), new TweenParms().Prop("localScale", new Vector3(newSize,newSize,0)).Ease(EaseType.Linear).OnComplete(goAgain));
	}
	

}
