/*
 * Docks the object to one of nine viewport positions of _cam, adds a world offset, and stores the
 * resulting local position. _onEnabled and _onDisabled let other code react whenever the component
 * is toggled.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class DockableBox : MonoBehaviour 
{
	public DockPosition _dockPosition;
	public Transform _t;
	public Camera _cam;
	public Vector3 _offset;
	
	public Vector3 _finalPosition;
	public Action _onEnabled, _onDisabled;
	
	public void Start()
	{
		Position();
	}
	
	public void Position()
	{
		_t = transform;
        // Without a camera nothing moves and _finalPosition keeps its previous value.
        if (_cam == null) return;
		Vector3 pos = Vector3.zero;
		pos.z = _t.position.z;
		
		// Left positions use viewport x 0, right positions 1, and top positions y 1, bottom
		// positions 0. Any value not named in a branch falls to 0.5 on that axis.
		if (_dockPosition == DockPosition.TopLeft || _dockPosition == DockPosition.CenterLeft || _dockPosition == DockPosition.BottomLeft)
		{
			pos.x = 0;
		}
		else if (_dockPosition == DockPosition.TopRight || _dockPosition == DockPosition.CenterRight || _dockPosition == DockPosition.BottomRight)
		{
			pos.x = 1;
		}
		else
		{
			pos.x = 0.5f;
		}
		
		if (_dockPosition == DockPosition.TopLeft || _dockPosition == DockPosition.TopMiddle || _dockPosition == DockPosition.TopRight)
		{
			pos.y = 1;
		}
		else if (_dockPosition == DockPosition.BottomLeft || _dockPosition == DockPosition.BottomMiddle || _dockPosition == DockPosition.BottomRight)
		{
			pos.y = 0;
		}
		else
		{
			pos.y = 0.5f;
		}
		
		Vector3 finalPosition = _cam.ViewportToWorldPoint(pos);
		// Keeps the object's own z instead of the camera-derived depth, then adds _offset.
		// _finalPosition records the resulting local position.
		finalPosition.z = _t.position.z;
		_t.position = finalPosition + _offset;
		_finalPosition = _t.localPosition;
	}
	
	private void OnDisable()
	{
		if (_onDisabled != null) _onDisabled();
	}
	
	private void OnEnable()
	{
		if (_onEnabled != null) _onEnabled();
	}
}
