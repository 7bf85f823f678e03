/*
 * Publishes the scene's text, UI, symbol and reel cameras through a static instance set in Awake,
 * which also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraLocator : MonoBehaviour
{
	public Camera _bigText;
	public Camera _ui;
	public Camera _symbols;
	public tk2dCamera _reels;
	public tk2dCamera _reelsUnderlay;
	public tk2dCamera _reelsOverlay;
	public tk2dCamera _topMost;
	public tk2dCamera _symbolsTk2d;
	public tk2dCamera _uiTk2d;

	public static CameraLocator instance;

	void Awake()
	{
		instance = this;
	}
}
