/*
 * Each frame, sets this object's local X position to the slider's current value, keeping Y and Z.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransformFromSlider : MonoBehaviour 
{
	public Slider slider;
	
	private float sliderValue;
	// Update is called once per frame
	private void Update () 
	{
		sliderValue = slider.value;
		Vector3 pos = transform.localPosition;
		pos.x = sliderValue;
		transform.localPosition = pos;
	}
}
