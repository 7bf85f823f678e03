/*
 * Flashes this renderer's material _WidthScale once per loop of cycleTime seconds. The flash is a
 * linear rise and fall lasting 0.2 × cycleTime, centred on randomTime, which is redrawn between
 * 20% and 80% of the cycle each time the timer wraps.
 */
using UnityEngine;

public class cs_zeus_lightning_2 : MonoBehaviour {

	public float cycleTime;
	private float timer;
	private float startWidthScale;
	private float randomTime;
	// Use this for initialization
	void Start () {
		timer = 0.0f;
		startWidthScale = this.GetComponent<Renderer> ().material.GetFloat("_WidthScale");
		randomTime = UnityEngine.Random.Range (cycleTime * 0.2f, cycleTime * 0.8f);

	}
	
	// Update is called once per frame
	void Update () {
		timer = timer + Time.deltaTime;

		// With cycleTime 1 and randomTime 0.5, the value climbs from the start value at 0.4 to
		// start + 0.2 at 0.5 and is back by 0.6.
		if (timer > randomTime - cycleTime * 0.1f && timer < randomTime) {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale", startWidthScale + (timer - (randomTime - cycleTime * 0.1f)) * 2.0f);
		} else if (timer > randomTime && timer < randomTime + cycleTime * 0.1f) {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale", startWidthScale + (randomTime + cycleTime * 0.1f - timer) * 2.0f);
		} else {
			this.GetComponent<Renderer> ().material.SetFloat ("_WidthScale", startWidthScale);
		}

		
		if(timer > cycleTime) {
			timer = timer - cycleTime;
			randomTime = UnityEngine.Random.Range (cycleTime * 0.2f, cycleTime * 0.8f);
		}
		
	}
}
