/*
 * Lights up jackpot symbols one per call. Awake keeps each sprite's shared material for the grey
 * and normal looks, builds a highlight copy of it, and greys every symbol. Animate either
 * brightens the next symbol or swaps in its highlight material and scrolls the shader's _ScrollU
 * until highlights are stopped. StopAnimation greys all symbols and restarts the count, and
 * OnDestroy destroys the copied materials.
 */
using UnityEngine;
using System.Collections;

public class TripleJackpotSymbolEffect : MonoBehaviour
{
	public tk2dSprite[]	_jackpotSymbols;

	Material[]		_symbolHighlightsMats;
	Material[]		_symbolGreyMats;
	public Shader 	_shader;
	public Texture	_mask;
	public bool 	_testEffect;
	public bool		_autoWidescreen;
	public bool		_setGreyOnly;
	bool 			_animateSymbolHighlights;
	int 			_animationCounter;

	void Awake()
	{
		int jackpotSymbolsCount = _jackpotSymbols.Length;
		_symbolHighlightsMats = new Material[ jackpotSymbolsCount ];
		_symbolGreyMats = new Material[ jackpotSymbolsCount ];
		for( int i = 0; i < jackpotSymbolsCount; i++ )
		{
			_symbolGreyMats[ i ] = _jackpotSymbols[ i ].GetComponent<Renderer>().sharedMaterial;
			//setup the base mats - first get them from the sprites
			Renderer rend = _jackpotSymbols[ i ].GetComponent<Renderer>();
			// The copy gets the highlight shader and mask, so the sprite's original shared
			// material stays available as the grey and normal material.
			Material mat = new Material( rend.sharedMaterial );
			mat.hideFlags = HideFlags.DontSave;
			mat.shader = _shader;
			mat.SetTexture( "_MaskTex", _mask );
			_symbolHighlightsMats[ i ] = mat;

			_jackpotSymbols[ i ].SetUv2 = true;
			SetGrey( i );
		}
	}

	void SetColorFlashing( int index )
	{
		_jackpotSymbols[ index ].GetComponent<Renderer>().sharedMaterial = _symbolHighlightsMats[ index ];
		_jackpotSymbols[ index ].color = new Color( 1f, 1f, 1f, 1f );
	}

	void SetGrey( int index )
	{
		_jackpotSymbols[ index ].GetComponent<Renderer>().sharedMaterial = _symbolGreyMats[ index ];
		_jackpotSymbols[ index ].color = new Color( 0.55f, 0.55f, 0.55f, 1f );
	}

	void SetNormal( int index )
	{
		_jackpotSymbols[ index ].GetComponent<Renderer>().sharedMaterial = _symbolGreyMats[ index ];
		_jackpotSymbols[ index ].color = new Color( 1f, 1f, 1f, 1f );
	}

	void Start()
	{
		if( _testEffect )
			StartCoroutine( DelayedStartCor() );

		// The tablet layout is applied only when not widescreen and _autoWidescreen is set.
		if( !Brain._widescreen && _autoWidescreen )
			SetTabletMode();
	}

	IEnumerator DelayedStartCor()
	{
		yield return new WaitForSeconds( 1f );
		Animate();
		yield return new WaitForSeconds( 1f );
		Animate();
		yield return new WaitForSeconds( 1f );
		Animate();
		yield return new WaitForSeconds( 2f );
		_animateSymbolHighlights = false;
	}

	protected IEnumerator AnimateSymbolHighlight( Material mat, float offset, float scrollModifier = -0.6f )
	{
		_animateSymbolHighlights = true;
		// The scroll starts at 0.6 plus offset and moves by scrollModifier per second, so
		// Animate's -0.3 puts it at 0.3 after one second. One shared flag ends every running
		// scroll, and each then resets _ScrollU to 0.6.
		float scrollX = 0.6f + offset;
		float colorScrollT = 0f;
		while( _animateSymbolHighlights )
		{
			colorScrollT += Time.deltaTime;
			mat.SetFloat( "_ScrollU", scrollX );
			scrollX += Time.deltaTime * scrollModifier;
			yield return 0;
		}

		mat.SetFloat( "_ColorScroll", 0f );
		mat.SetFloat( "_ScrollU", 0.6f );
	}

	public void SetTabletMode()
	{
		// Uses indices 1 and 2, so it needs at least three symbols.
		for( int i = 0; i < _jackpotSymbols.Length; i++ )
			_jackpotSymbols[ i ].transform.localScale = new Vector3( 0.35f, 0.35f, 1f );

		_jackpotSymbols[ 1 ].transform.localPosition = new Vector3( 90f, 0f, 0f );
		_jackpotSymbols[ 2 ].transform.localPosition = new Vector3( 180f, 0f, 0f );
	}

	public void Animate()
	{
		// Once the counter reaches the symbol count, further calls do nothing until StopAnimation
		// resets it.
		if( _animationCounter < _symbolHighlightsMats.Length )
		{
			if( _setGreyOnly )
			{
				SetNormal( _animationCounter );
			}
			else
			{
				SetColorFlashing( _animationCounter );
				StartCoroutine( AnimateSymbolHighlight( _symbolHighlightsMats[ _animationCounter ], 0f, -0.3f ) );
			}
			_animationCounter ++;
		}
	}

	public void StopAnimation()
	{
		for( int i = 0; i < _jackpotSymbols.Length; i++ )
		{
			SetGrey( i );
		}
		_animationCounter = 0;
		_animateSymbolHighlights = false;
	}

	private void OnDestroy()
	{
		if( _symbolHighlightsMats != null )
		{
			for( int i = 0, iMax = _symbolHighlightsMats.Length; i < iMax; ++i )
			{
				if( _symbolHighlightsMats[ i ] != null )
				{
					Destroy( _symbolHighlightsMats[ i ] );
					_symbolHighlightsMats[ i ] = null;
				}
			}
		}
	}
}
