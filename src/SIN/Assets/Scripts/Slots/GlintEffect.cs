/*
 * Shows a glint sprite at one of a set of transforms, growing, spinning and shrinking it, then
 * repeating after a random interval. Glint picks a location different from the last one and starts
 * a grow tween and a delayed shrink tween. Update keeps the object on that location and rotates
 * it, and after GlintComplete picks the next interval, Update counts up and calls Glint again with
 * the stored locations and scale. Stop ends the cycle and deactivates the object.
 */
using UnityEngine;
using Holoville.HOTween;

public class GlintEffect : MonoBehaviour 
{
	public tk2dSprite _glint;

	//Use curves
	public AnimationCurve _rotationCurve;
	public float _rotationSpeed;
	public float _rotationTime;
	public float _growTime;
	public float _shrinkTime;
	public float _minGlintInterval;
	public float _maxGlintInterval;

	private Transform[] _locations;
	private float _scale = 1.0f;
	private Transform _currentLocation;
	private int _previousLocation;
	private bool _updating;
	private bool _rotating;
	private float _elapsedTime;
	private float _currentGlintInterval;

	void Start() 
	{

	}

	void Update()
	{
		if(_updating)
		{
			transform.position = _currentLocation.position;
			
			if(_rotating)
			{
				_elapsedTime += Time.deltaTime;
				// Runs from 0 to 1 over the grow and spin window; with growTime 0.5 and
				// rotationTime 1, percent is 0.5 at 0.75 s.
				float percent = _elapsedTime/(_rotationTime + _growTime);

				transform.Rotate(0, 0, _rotationSpeed*Time.deltaTime*_rotationCurve.Evaluate(percent));
			}
		}
		else
		{
			_elapsedTime += Time.deltaTime;

			// _currentGlintInterval starts at 0, so the first idle frame glints at once.
			if(_elapsedTime > _currentGlintInterval)
			{
				Glint();
			}
		}
	}

	public void Stop()
	{
		_elapsedTime = 0;
		_updating = false;

		gameObject.SetActive(false);
	}

	public void Glint(Transform[] locations = null, float scale = 0)
	{
		gameObject.SetActive(true);

		// A scale of zero or less keeps the previous _scale, which starts at 1.
		if(scale > 0)
		{
			_scale = scale;
		}

		if(locations != null)
		{
			_locations = locations;
		}

		if(_locations == null)
		{
			return;
		}

		_updating = true;
		_rotating = true;
		_elapsedTime = 0;

		int random = Random.Range (0, _locations.Length);
		// Re-rolls until the index differs from the last one, unless only one location exists;
		// since _previousLocation starts at 0, the first glint avoids index 0 when there are
		// several.
		while(random == _previousLocation && _locations.Length > 1)
			random = Random.Range (0, _locations.Length);
		_previousLocation = random;
		_currentLocation = _locations[random];

		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		
		HOTween.To(transform, _growTime, new TweenParms().Prop("localScale", new Vector3(_scale, _scale, 1.0f)).Ease(EaseType.Linear).OnComplete(GrowComplete));

		// The shrink waits for the grow and spin window, and its completion restarts the idle
		// countdown.
		HOTween.To(transform, _shrinkTime, new TweenParms()
		           .Prop("localScale", Vector3.zero)
		           .Ease(EaseType.Linear)
		           .Delay(_rotationTime + _growTime)
		           .OnComplete(GlintComplete));
	}

	private void GrowComplete(TweenEvent p_callbackData)
	{
		_rotating = true;
	}

	private void GlintComplete(TweenEvent p_callbackData)
	{
		_updating = false;
		_rotating = false;
		_elapsedTime = 0;

		_currentGlintInterval = Random.Range(_minGlintInterval, _maxGlintInterval);
	}
}
