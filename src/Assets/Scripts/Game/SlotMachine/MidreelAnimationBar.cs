/*
 * Shows progress toward a minigame as a column whose height follows _currentPercent. Play tweens
 * that value to a new fraction over a time proportional to the change. Any nonzero value also
 * plays the bar animation and particles and rapidly cycles the minigame sprites for animTime
 * seconds. Tweening down to 0 resets the bar.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class MidReelAnimationBar : MonoBehaviour {
	
	public tk2dSpriteAnimator _animation;
	public tk2dSprite[] _minigamesSprites;
	public Transform _appearPosition;
	public ParticleSystem _progressFx;
	public tk2dTiledSprite _progress;
	public float    _height            = 312f;
	public float    _percent		 = 0;
	private float   _animationTime    = 3f;
	private Tweener _percentTweener   = null;
	private float _currentAnimationTime = 0;
	private bool _animatingRandomGame = false;
	private IEnumerator _animatingRandomGameEnumerator = null;
	public float _currentPercent { get; set; }
		
	void Start() {
		for (int i = 0; i < _minigamesSprites.Length; ++i) {
			if (i != 0) {
				_minigamesSprites[i].gameObject.SetActive(false);
			}
		}
	}
	
	public void Play(float percent, float animTime) {
		// Values above 1 are clamped. An unchanged value, or a full value on a full bar, is
		// ignored.
		if (percent >= 1.0f) {
			percent = 1.0f;
		}
		
		if (_percent >= 1.0f && percent >= 1.0f) {
			return;
		}
		
		if (percent == _percent) {
			return;
		}
		
		float prevPercent = _percent;
		
		_percent = percent;
		// Completing the old tween snaps _currentPercent to its target before the new one starts.
		if (_percentTweener != null) {
			_percentTweener.Complete();
			_percentTweener = null;
		}
		
		if (_percent != 0) {
			_animation.Play();
			StartCoroutine(Stop(animTime));
			AnimateRandomGame(-1, animTime);
			if(_progressFx != null)
			{
				_progressFx.Play();
			}
		}
		
		// The duration is the change times 3 seconds: 0.4 to 0.64 takes 0.72 seconds, and emptying
		// a full bar takes 3 seconds.
		_currentAnimationTime = Mathf.Abs(prevPercent - _percent) * _animationTime;
		
		_percentTweener = HOTween.To(this, _currentAnimationTime, new TweenParms().Prop("_currentPercent", percent)
																				   .OnUpdate(PercentAnimUpdate)
																		           .OnComplete(PercentAnimComplete)
																		           .Ease(EaseType.EaseInSine));
	}
	
	void PercentAnimUpdate() {
		// At 1 the column reaches _height, 312 by default.
		_progress.transform.localScale = new Vector3(1f, _currentPercent * _height, 1f);
		if (_progressFx != null) {
			_progressFx.transform.position = _progress.transform.position + new Vector3(0f , _currentPercent * _height, -45f);
		}
	}
	
	void PercentAnimComplete() {
		if (_percent == 0f || _percent >= 1f) {
			if(_progressFx != null)
			{
				_progressFx.Stop();
			}
			
		}
		
		if (_percent == 0f) {
			ResetAnimation();			
		}
	}
	
	public void ResetAnimation() {
		gameObject.SetActive(true);
		
		_percent = 0;
		_currentPercent = 0;
	}
	
	IEnumerator Stop(float delay) {
		yield return new WaitForSeconds(delay);
		
		_animation.StopAndResetFrame();
	}
	
	public void AnimateRandomGame(int finalGameType, float animTime) {
		
		if (_animatingRandomGame && _animatingRandomGameEnumerator != null) {
			StopCoroutine(_animatingRandomGameEnumerator);
			_animatingRandomGame = false;
			_animatingRandomGameEnumerator = null;
		}
		
		if (!_animatingRandomGame) {
			_animatingRandomGame = true;
			_animatingRandomGameEnumerator = AnimateRandomGameCor(finalGameType, animTime);
			StartCoroutine(_animatingRandomGameEnumerator);
		}
	}
	
	/// <summary>
	/// Every 0.05 seconds the next sprite shows, starting at index 1 and wrapping. The do-while
	/// always takes at least one step, and an animTime of 1.1 gives about 22 steps.
	/// </summary>
	IEnumerator AnimateRandomGameCor(int finalGameType, float animTime) {
		int i = 0;
		float timeSinceAnimStart = 0f;

		do
		{
			++i;
			
			for (int j = 0, max = _minigamesSprites.Length; j < max; ++j) 
			{
				_minigamesSprites[j].gameObject.SetActive(j == (i % max));
			}
			
			yield return new WaitForSeconds(0.05f);
			timeSinceAnimStart += 0.05f;
		}
		while(timeSinceAnimStart < animTime);

		_animatingRandomGame = false;
	}
}
