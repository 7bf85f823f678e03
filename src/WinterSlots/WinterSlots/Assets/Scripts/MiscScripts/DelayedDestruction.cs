/*
 * Destroys its own object _delay seconds after it starts, which is 2 by default.
 */
using UnityEngine;

public class DelayedDestruction : MonoBehaviour {
	
	public float _delay = 2.0f;
	
	void Start () {
		Destroy (gameObject, _delay);
	}
	
}
