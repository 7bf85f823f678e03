using UnityEngine;

// A comet effect instance a reel lends to a bonus symbol while it passes by.
public class FlyBy
{
	public GameObject _go;
	public Transform _t;
	public CometController _cc;
	public bool _used;
}
