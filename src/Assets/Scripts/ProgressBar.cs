/*
 * Resizes a bar to a fraction of its starting width: Init records the current width as the
 * maximum, and SetValue lerps between the minimum and that maximum.
 */
using UnityEngine;

public class ProgressBar : ProgressBarControlBase
{
	public Transform _barT;
	public tk2dSlicedSprite _bar;
	public float _minSize;
	public float _maxSize;
	float _barSize;

	public void Init()
	{
		if( _bar != null )
			_barSize = _bar.dimensions.x;
		if( _barT != null )
			_barSize = _barT.localScale.x;
		_maxSize = _barSize;
	}

	public override void SetValueRange( float minVal, float maxVal )
	{
	}

	public override void SetValue( float percent, bool immediate = false )
	{
		if( _maxSize == 0f )
			Init();

		// Mathf.Lerp clamps percent to 0..1, so with min 0 and max 200 a percent of 0.5 gives 100.
		float newSize = Mathf.Lerp( _minSize, _maxSize, percent );
		if( _bar != null )
		{
			_bar.dimensions = new Vector2( newSize, _bar.dimensions.y );
			_bar.transform.localScale = new Vector3( 1f, 1f, 1f );
		}

		if( _barT != null )
		{
			Vector3 newScale = new Vector3( newSize, _barT.localScale.y, _barT.localScale.z );
			_barT.localScale = newScale;
		}
	}
}
