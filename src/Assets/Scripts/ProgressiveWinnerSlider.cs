/*
 * Slides a winner banner down into view and back up with HOTween, framed by two rows of
 * instantiated lights that a light controller runs. Start builds the lights, raises the banner by
 * the slide offset and hides it. SlideIn lowers it by the same offset and, once it arrives, plays
 * the jackpot effect with the winner's name and amount. The _animating and _shown flags keep
 * tweens from overlapping, so calls made while a tween runs are ignored.
 */
using UnityEngine;
using Holoville.HOTween;

public class ProgressiveWinnerSlider : MonoBehaviour
{
	const float SLIDE_OFFSET = 250f;

	public CasinoLight _lightPrefab;
	public Transform _topLightLocation;
	public Transform _bottomLightLocation;
	public float _lightSpacing;
	public int _numLightsPerRow;
	public LightController _lightController;
	public JackpotEffect _jackpotEffect;

	bool _shown;
	bool _animating;
	CasinoLight[] _lights;
	
	void Start()
	{
		_animating = false;
		_shown = false;
		CreateLights();
		transform.Translate( 0f, SLIDE_OFFSET, 0f, Space.World );
		gameObject.SetActive( false );
	}

	/// <summary>
	/// Fills the array with the top row first, then the bottom row. Each light is offset along its
	/// x axis from its row anchor by the prefab width plus spacing, so width 20 and spacing 5 put
	/// the third light of a row at 50.
	/// </summary>
	void CreateLights()
	{
		_lights = new CasinoLight[ _numLightsPerRow * 2 ];
		float lightWidth = _lightPrefab._off.GetBounds().size.x;
		for( int i = 0; i < _numLightsPerRow; i++ )
		{
			_lights[ i ] = Instantiate( _lightPrefab ) as CasinoLight;
			_lights[ i ].gameObject.SetActive( true );
			_lights[ i ].transform.position = _topLightLocation.transform.position;
			_lights[ i ].transform.parent = _topLightLocation.transform;
			_lights[ i ].transform.Translate( (lightWidth + _lightSpacing) * i, 0f, 0f );
		}

		for( int i = _numLightsPerRow; i < _numLightsPerRow * 2; i++ )
		{
			_lights[ i ] = Instantiate( _lightPrefab ) as CasinoLight;
			_lights[ i ].gameObject.SetActive( true );
			_lights[ i ].transform.position = _bottomLightLocation.transform.position;
			_lights[ i ].transform.parent = _bottomLightLocation.transform;
			int tempIdx = i - _numLightsPerRow;
			_lights[ i ].transform.Translate( (lightWidth + _lightSpacing) * tempIdx, 0f, 0f );
		}

		_lightController.Reset();
		_lightController.AddLights( _lights );
		_lightController.InitializeLightEffectsTournamentSlot( false );
		_lightController.StartEffects();

	}

	public void SlideIn( string winnerName, string winnerAmount, System.Action doneCb )
	{
		if( !_animating )
		{
			if( !_shown )
			{
				_animating = true;
				gameObject.SetActive( true );
				Vector3 finalPos = transform.localPosition;
				finalPos.y -= SLIDE_OFFSET;
				HOTween.To( transform, 0.4f, new TweenParms().Prop( "localPosition", finalPos ).Ease( EaseType.EaseOutQuad ).OnComplete( ()=>
				{
					_animating = false;
					_shown = true;
					_jackpotEffect.Play( 0.7f, "New Winner!", winnerName, winnerAmount, doneCb );
				}));
			}
			else
			{
				// Calling SlideIn while the banner is already shown slides it out instead, and the
				// new winner is not displayed.
				SlideOut();
			}
		}
	}

	public void SlideOut()
	{
		if( !_animating && _shown )
		{
			_animating = true;
			Vector3 finalPos = transform.localPosition;
			finalPos.y += SLIDE_OFFSET;
			HOTween.To( transform, 0.4f, new TweenParms().Prop( "localPosition", finalPos ).Ease( EaseType.EaseOutQuad ).OnComplete( ()=>
			{
				_animating = false;
				_shown = false;
				gameObject.SetActive( false );
			}));
		}
	}
}
