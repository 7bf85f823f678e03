/*
 * Drives one coin, star or tournament token built from three nested transforms; StartMoving shows
 * its visible child and Hide hides it. The bottom transform spins every frame at a random speed
 * per axis, chosen on Awake and again on each StartMoving. StartMoving also resets its tilt,
 * randomises scale and picks arc values, which it stores in public fields.
 */
using UnityEngine;

public class TreasureCoin : MonoBehaviour {
	public enum State {
		MovingToOrbit,
		Orbit,
		MovingToDestination
	}
	
	public enum Type {
		Star,
		Coin,
		Tournament
	}
	
	public Transform _topT;
	public Transform _middleT;
	public Transform _bottomT;
	public GameObject _go;
	
	public float _rotationMaxSpeed = 150f;
	
	[HideInInspector] public bool _visible = false;	
	[HideInInspector] public Vector3 _rotation;
	[HideInInspector] public Quaternion _bottomRot;
	
	public Vector3 _arcVector;
	public float _arcFloat;
	public float _time;
	public bool _orbiting;
	public float _arcVectorSpeed;
	
	public State _state;
	
	public Vector3 _orbitPos;
	public float _orbitRads;
	
	public Vector3 _bottomRotVec;
	
	public float _scaleDif;
	
	void Awake() {
		_go.SetActive(false);
		_visible = false;
		_bottomRot = _bottomT.rotation;
		
		_topT.localPosition = Vector3.zero;
		_middleT.localPosition = Vector3.zero;
		_bottomT.localPosition = Vector3.zero;
		
		// Each axis spins at 0 to _rotationMaxSpeed degrees per second.
		_rotation = new Vector3( Random.Range(0f, _rotationMaxSpeed), Random.Range(0f, _rotationMaxSpeed), Random.Range(0f, _rotationMaxSpeed) );
	}
	
	public void StartMoving(bool inJackpot = false) {
		_go.SetActive(true);
		_visible = true;
		_orbiting = false;
		
		_rotation = new Vector3( Random.Range(0f, _rotationMaxSpeed), Random.Range(0f, _rotationMaxSpeed), Random.Range(0f, _rotationMaxSpeed) );
		
		// Restores the rotation cached in Awake before adding the fixed offset, so repeated calls
		// do not pile up tilt.
		_bottomT.rotation = _bottomRot;
		_bottomT.Rotate(_bottomRotVec.x, _bottomRotVec.y, _bottomRotVec.z);
		
		_middleT.localPosition = Vector3.zero;
		
		// With _scaleDif 0.2, the scale falls between 0.8 and 1.2, the same on all three axes.
		float newXYZ = 1f + Random.Range(-_scaleDif, _scaleDif);
		transform.localScale = new Vector3(newXYZ, newXYZ, newXYZ);
		
		// Jackpot coins get a narrower sideways arc plus a vertical value and a speed; other coins
		// keep their previous _arcFloat and speed.
		if(inJackpot) {
			_arcFloat = Random.Range(-80f, -120f);
			_arcVector = _middleT.up * Random.Range(-30f, 30f);
			_arcVectorSpeed = Random.Range(0.5f, 2f);
		} else {
			_arcVector = _middleT.up * Random.Range(-100f, 100f);
		}
	}
	
	public void Hide() {
		if(_visible) {
			_go.SetActive(false);
			_visible = false;
		}
	}
	
	// Update is called once per frame
	void Update() {
		// Rotates in world space, scaled by frame time so the speed is per second.
		_bottomT.Rotate(_rotation * Time.deltaTime, Space.World);
	}

}
