/*
 * Base for pegs and buckets; Awake caches the transform in _t, which subclasses read later.
 */
using UnityEngine;

public class PachinkoPegGroupObject : MonoBehaviour 
{
	public Transform _t;
	
	public virtual void Awake() 
	{
		_t = transform;
	}
}
