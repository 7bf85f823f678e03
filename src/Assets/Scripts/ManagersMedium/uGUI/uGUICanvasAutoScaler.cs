/*
 * Fits a Canvas to a chosen camera's view. Awake assigns the UI or Reels camera from
 * CameraLocator, then sets the canvas position, size and scale to that camera's world-space
 * bounds. IsInitialized and _onInitialized report when this has run. Reset repeats the whole
 * process when the component is reset in the editor.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class uGUICanvasAutoScaler : MonoBehaviour
{
	public enum CameraSelect
	{
		None,
		Ui,
		Reels,
	}
	
	[HideInInspector] public Canvas _canvas;
	protected bool _initialized;

	public bool _setPosition = true;
	public bool _setDimensions = true;
	public bool _setScale = true;
	public bool _setCamera = true;
	public CameraSelect _camera = CameraSelect.Ui;
	
	public bool IsInitialized { get { return _initialized; } }
	public event Action _onInitialized;
	
	void Awake()
	{
		_canvas = GetComponent<Canvas>();
		// Without a Canvas or CameraLocator it returns early, leaving _initialized false and never
		// raising the event.
		if (_canvas == null || CameraLocator.instance == null) return;
		
		if (_setCamera)
		{
			if (_camera == CameraSelect.Ui)
			{
				_canvas.worldCamera = CameraLocator.instance._ui;
			}
			else if (_camera == CameraSelect.Reels)
			{
				_canvas.worldCamera = CameraLocator.instance._reels.GetComponent<Camera>();
			}
			// Sizing runs only when _setCamera is set. With CameraSelect.None it uses whatever
			// worldCamera the canvas already has.
			SetSizeFromTk2dCamera();
		}
		_initialized = true;
		if (_onInitialized != null) _onInitialized();
	}

	public void SetSizeFromTk2dCamera()
	{
		RectTransform rt = _canvas.GetComponent<RectTransform>();
		// Projects the screen corners (0,0) and (pixelWidth,pixelHeight) into world space. For
		// example, corners at (-5,-3) and (5,3) give a 10×6 rect centred on the origin.
		Vector3 minTemp = _canvas.worldCamera.ScreenToWorldPoint(new Vector3(0, 0));
		Vector3 maxTemp = _canvas.worldCamera.ScreenToWorldPoint(new Vector3(_canvas.worldCamera.pixelWidth, _canvas.worldCamera.pixelHeight));
		Rect camBounds = new Rect(minTemp.x, minTemp.y, maxTemp.x - minTemp.x, maxTemp.y - minTemp.y);
	
		if (_setPosition)	rt.position = new Vector3(camBounds.center.x, camBounds.center.y, rt.position.z);
		if (_setDimensions)	rt.sizeDelta = new Vector2(camBounds.width, camBounds.height);
		if (_setScale)		rt.localScale = Vector3.one;		
	}
	
	void Reset()
	{
		Awake();
	}
}
