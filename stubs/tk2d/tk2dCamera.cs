// Stand-in for 2D Toolkit's tk2dCamera and tk2dCameraAnchor: the camera shows its native resolution (origin at the
// lower left) fitted into the engine's screen size, widened on the long side, and divided by its zoom factor.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	static tk2dCamera _instance;

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;
	[SerializeField] float zoomFactor = 1f;

	public static tk2dCamera Instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<tk2dCamera>();
			return _instance;
		}
	}

	public float ZoomFactor { get { return zoomFactor; } set { zoomFactor = value > 0f ? value : 1f; } }
	public Camera ScreenCamera { get { return GetComponent<Camera>(); } }

	void Awake()
	{
		if (_instance == null) _instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this) _instance = null;
	}

	// The native area, in world units.
	public Rect NativeScreenExtents
	{
		get { return new Rect(0f, 0f, nativeResolutionWidth / ZoomFactor, nativeResolutionHeight / ZoomFactor); }
	}

	// The whole screen in world units: the native area scaled to fit, extended around it on the longer side.
	public Rect ScreenExtents
	{
		get
		{
			float nw = nativeResolutionWidth > 0 ? nativeResolutionWidth : Screen.width;
			float nh = nativeResolutionHeight > 0 ? nativeResolutionHeight : Screen.height;
			float fit = Mathf.Min(Screen.width / nw, Screen.height / nh);
			if (fit <= 0f) fit = 1f;
			float w = Screen.width / fit / ZoomFactor, h = Screen.height / fit / ZoomFactor;
			return new Rect((nw / ZoomFactor - w) * 0.5f, (nh / ZoomFactor - h) * 0.5f, w, h);
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField] Camera _anchorCamera;

	public Camera AnchorCamera { get { return _anchorCamera; } set { _anchorCamera = value; } }
}
