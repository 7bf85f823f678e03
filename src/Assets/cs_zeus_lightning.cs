/*
 * Pulses this renderer's material _WidthScale on a loop of cycleTime seconds. It rises and falls
 * around mid-cycle and again across the wrap from end to start, and otherwise holds the value read
 * in Start.
 */
using UnityEngine;

public class cs_zeus_lightning : MonoBehaviour {

	public float cycleTime;
	private float timer;
	private float startWidthScale;

	// Use this for initialization
	void Start () {
		timer = 0.0f;
		startWidthScale = this.GetComponent<Renderer> ().material.GetFloat("_WidthScale");
	}
	
	// Update is called once per frame
	void Update () {
		timer = timer + Time.deltaTime;

		// Each pulse peaks at start + 0.2 × cycleTime. With cycleTime 2, timer 0.9 gives start +
		// (0.9 - 0.8) × 2 = start + 0.2, halfway to the peak at 1.0.
		if(timer > cycleTime * 0.4f && timer < cycleTime * 0.5f) {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale",startWidthScale + (timer - cycleTime * 0.4f) * 2.0f);
		}else if(timer > cycleTime * 0.5f && timer < cycleTime * 0.6f) {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale",startWidthScale + (cycleTime * 0.6f - timer) * 2.0f);
		}else if(timer > 0.0f && timer < cycleTime * 0.1f) {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale",startWidthScale + (cycleTime * 0.1f - timer) * 2.0f);
		}else if(timer > cycleTime * 0.9f && timer < cycleTime) {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale",startWidthScale + (timer - cycleTime * 0.9f) * 2.0f);
		}else {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale",startWidthScale);
		}

		if(timer > cycleTime) {
			timer = timer - cycleTime;
		}

	}
}
