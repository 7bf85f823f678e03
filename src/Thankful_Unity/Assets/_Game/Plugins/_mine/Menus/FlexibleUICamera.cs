/*
 * Gives the tk2d cameras a fixed 1024x768 native resolution at Start, then every LateUpdate
 * compares the UI camera and its screen extents with the previous frame's. When either differs,
 * and the application is playing, it raises the static _onCameraUpdate event; RelativePosition and
 * SizedObject subscribe to it to redo their layout. ForceUpdateAll raises the event without
 * checking for changes. The width and height properties return 0 when no UI camera can be found.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FlexibleUICamera : MonoBehaviour
{
    /// <summary>
    /// Static event: one raise reaches the subscribers of every instance, so subscribers have to
    /// remove themselves on destroy, as RelativePosition and SizedObject do.
    /// </summary>
    public static event System.Action _onCameraUpdate;

    // Current Camera data.
    public static tk2dCamera _camera
    {
        get {
            if (CameraLocator.instance == null) {
                FC.Debug.LogError("FlexibleUICamera: CameraLocator.instance is null. Can't get ui camera, so returning null");
                return null;
            }
            return CameraLocator.instance._uiTk2d;
        }
    }
    public static float width { get { return _camera != null ? _camera.ScreenExtents.width : 0f; } }

    public static float height { get { return _camera != null ? _camera.ScreenExtents.height : 0f; } }

    public static Vector2 size { get { return new Vector2(width, height); } }

    // To track changes in Camera.
    private tk2dCamera _prevFrameCamera;
    private Rect _prevFrameCameraSize;

    private void Start()
    {
        SetupResolution();
    }

    private void LateUpdate() { CheckCamera(); }

    private void CheckCamera()
    {
        // The property is read every frame even outside play mode, so the snapshot keeps up and
        // changes made while not playing never raise the event later.
        bool isCameraChanged = _isCameraChanged;

        if (isCameraChanged && _onCameraUpdate != null && HelperMethods.IsApplicationPlaying())
        {
            _onCameraUpdate();
        }
    }
    /// <summary>
    /// Getter with side effects: the first read with a camera stores it and returns true; later
    /// reads return true only if the camera object or its ScreenExtents changed since the previous
    /// read, then store the new values. A second read in the same frame returns false.
    /// </summary>
    private bool _isCameraChanged
    {
        get
        {
            if (_camera == null) { return false; }

            if (_prevFrameCamera == null)
            {
                _prevFrameCamera = _camera;
                _prevFrameCameraSize = _camera.ScreenExtents;
                return true;
            }

            Rect screenExtents = _camera.ScreenExtents;
            bool isDiffs = !_camera.Equals(_prevFrameCamera) || !screenExtents.Equals(_prevFrameCameraSize);
            _prevFrameCameraSize = screenExtents;
            _prevFrameCamera = _camera;

            return isDiffs;
        }
    }

    public static void ForceUpdateAll()
    {
        if (_onCameraUpdate != null) { _onCameraUpdate(); }
    }

    /// <summary>
    /// Expects CameraLocator.instance to exist; SetResolution only skips individual cameras that
    /// are null.
    /// </summary>
    private static void SetupResolution()
    {
        int width = FacebookCanvasConstants.defaultWidth;
        int height = FacebookCanvasConstants.defaultHeight;
        SetResolution(CameraLocator.instance._uiTk2d, width, height);
        SetResolution(CameraLocator.instance._reels, width, height);
        SetResolution(CameraLocator.instance._symbolsTk2d, width, height);
        SetResolution(CameraLocator.instance._reelsOverlay, width, height);
        SetResolution(CameraLocator.instance._topMost, width, height);
        if (OffScreenCameras.instance != null)
        {
            SetResolution(OffScreenCameras.instance._cameraPrefab, width, height);
        }
    }
    private static void SetResolution(tk2dCamera camera, int width, int height)
    {
        if (camera == null) { return; }
        camera.nativeResolutionWidth = width;
        camera.nativeResolutionHeight = height;
    }
}
