/*
 * Holds peg-layout settings such as prefab, row and column counts, padding, stagger and colors.
 * Because of ExecuteInEditMode it is active in the editor, and Start disables it once the game is
 * playing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PachinkoPegGroup : MonoBehaviour 
{
	#region Prefab Config
	public PachinkoPegGroupObject _pegPrefab;
	public Transform _t;
	public int _rows = 1;
	public int _cols = 1;
	public float _xPadding = 20f;
	public float _yPadding = 20f;
	public float _scaleModifier = 1.0f;	
	public bool _runPegCreation = false;
	public bool _staggerRows = false;
	public float _customXOffsetPerRow = 0.0f;
	public int _addPegsPerRow = 0;
	public bool _runColorGradient = false;
	public Color _color1;
	public Color _color2;
	public Transform _lerpColorByDistanceFromObject = null;
	public bool _replaceSpriteFromPrefab = false;
	#endregion

	#region Caching & Init
	void Start()
	{
		if (Application.isPlaying)
		{
			enabled = false;
		}
	}
	#endregion
}
