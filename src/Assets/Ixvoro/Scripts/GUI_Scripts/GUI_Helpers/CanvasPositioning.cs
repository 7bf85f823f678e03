/*
 * On Awake, shifts the main panel 56 units left and makes the canvas render through the UI camera.
 */
using UnityEngine;

public class CanvasPositioning : MonoBehaviour
{
  public Canvas _canvas;
  public RectTransform _panelMain;
  
  private void Awake()
  {
    if (_panelMain != null)
      _panelMain.anchoredPosition = new Vector2(-56, 0);
    if (_canvas != null)
      _canvas.worldCamera = CameraLocator.instance._ui;
  }
}
