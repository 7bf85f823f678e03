/*
 * Spells a string as one TripleTextBox per non-space character, laid out left to right under a
 * shared base, and bobs each letter on a cosine wave whose phase steps by a quarter of pi per
 * letter. Letters can start offset along x and fly to their places along a curve, then later fly
 * the same distance the other way. When the last letter finishes flying out, OnFinished destroys
 * all the letters and calls the done callback once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SinWaveTextEffect : MonoBehaviour
{
	public TripleTextBox _tripleTextBoxPrefab;
	public AnimationCurve _flyInAnimationCurve;
	public float _animateInDistance;

	List<TripleTextBox> _text;
	float _widthCounter;
	bool _animating;
	float _animationSpeed;
	List<Vector3> _textBasePositions;
	List<float> _textAngles;
	float _animationRange;
	GameObject _textBase;
	System.Action _doneCb;
	
	void Start () 
	{
		_widthCounter = 0f;
		_text = new List<TripleTextBox>();
		_animationSpeed = 2f;
		_textBasePositions = new List<Vector3>();
		_textAngles = new List<float>();
		_textBase = new GameObject( "Text base" );
		_textBase.transform.parent = transform;
		_textBase.transform.localPosition = Vector3.zero;
	}

	void Update()
	{
		if( _animating )
		{
			for( int i = 0; i < _text.Count; i++ )
			{
				// Resetting y to the stored base before adding the cosine keeps letters from
				// drifting, and the phases advance at 2 radians per second.
				Vector3 tempPos = _text[ i ].transform.localPosition;
				Vector3 basePos = _textBasePositions[ i ];
				tempPos.y = basePos.y;
				_text[ i ].transform.localPosition = new Vector3( tempPos.x, tempPos.y + Mathf.Cos(_textAngles[i]) * _animationRange, tempPos.z);
				_textAngles[ i ] += _animationSpeed * Time.deltaTime;
			}
		}
	}

	TripleTextBox GetTTT( string text )
	{
		TripleTextBox newText = Instantiate( _tripleTextBoxPrefab ) as TripleTextBox;
		newText.transform.parent = _textBase.transform;
		newText.transform.localPosition = Vector3.zero;
		newText.transform.localScale = _tripleTextBoxPrefab.transform.localScale;
		newText._text.transform.localScale = _tripleTextBoxPrefab.transform.localScale;
		newText.SetText( text );
		// The first letter is placed half its width in and each later letter one full width
		// further on, so two letters 20 wide land at 10 and 30, leaving the counter at 50.
		if( _widthCounter == 0 )
			_widthCounter += newText._text.GetWidth() / 2f;

		newText.transform.Translate( new Vector3(_widthCounter, 0f, 0f ) );
		newText.gameObject.SetActive( true );
		_widthCounter += newText._text.GetWidth();
		if( text == "," )
			newText.transform.Translate( -15f, 0f, 0f );

		return newText;
	}

	public void StartEffect( string text, float range, float animateInDistance = 0f, float animateInTime = 0f, float timeBeforeAnimateOut = 0f, System.Action doneCb = null )
	{
		_doneCb = doneCb;
		_animationRange = range;
		float angleCounter = 0f;
		for( int i = 0; i < text.Length; i++ )
		{
			if( text[ i ] == ' ' )
				continue;

			_text.Add( GetTTT( text[ i ].ToString() ) );
			_textAngles.Add( angleCounter );
			_textBasePositions.Add( _text[ _text.Count - 1 ].transform.localPosition );
			angleCounter += Mathf.PI / 4f;
		}

		_textBase.transform.Translate( -_widthCounter / 2f, 0f, 0f );
		_animating = true;
		// A positive inspector distance overrides the argument.
		if( _animateInDistance > 0f )
			animateInDistance = _animateInDistance;


		if( animateInDistance > 0f )
		{
			for( int i = 0; i < _text.Count; i++ )
			{
				_text[ i ].transform.Translate( animateInDistance, 0f, 0f );
				StartCoroutine( AnimateLetterInCor( _text[ i ].transform, _textBasePositions[ i ].x, animateInTime, i * 0.05f ) );
			}
		}

		// Only the fly-out pass calls OnFinished, through its last letter, so without a positive
		// timeBeforeAnimateOut the letters stay until OnFinished is called from outside.
		if( timeBeforeAnimateOut > 0f )
		{
			for( int i = 0; i < _text.Count; i++ )
			{
				StartCoroutine( AnimateLetterInCor( _text[ i ].transform, _textBasePositions[ i ].x - animateInDistance, animateInTime, i * 0.05f + timeBeforeAnimateOut, i == _text.Count - 1 ) );
			}
		}
	}

	IEnumerator AnimateLetterInCor( Transform trans, float endPosX, float duration, float delay, bool lastLetter = false )
	{
		yield return new WaitForSeconds( delay );
		float elapsed = 0.0f;
		float originalX = trans.localPosition.x;
		while( true )
		{
			// The curve is sampled at elapsed time over duration, and once that reaches 1 the
			// letter is snapped exactly to the end position.
			float t = elapsed / duration;
			Vector3 pos = trans.localPosition;
			
			pos.x = Mathf.Lerp( originalX, endPosX, _flyInAnimationCurve.Evaluate( t ) );
			trans.localPosition = pos;
			
			if( t >= 1.0f )
			{
				pos.x = endPosX;
				trans.localPosition = pos;
				if( lastLetter )
					OnFinished();

				yield break;
			}
			
			yield return 1;
			
			elapsed += Time.deltaTime;
		}
	}

	public void OnFinished()
	{
		for( int i = 0; i < _text.Count; i ++ )
		{
			Destroy( _text[ i ].gameObject );
			_text[ i ] = null;
		}

		_textBasePositions = new List<Vector3>();
		_textBase.transform.localPosition = Vector3.zero;
		_widthCounter = 0;
		_text = new List<TripleTextBox>();
		if( _doneCb != null )
		{
			_doneCb();
			_doneCb = null;
		}
	}
}
