/*
 * Full-screen free-spin effect. On Start it tweens a backdrop sprite to 60% black over one second.
 * StopFreeSpinEffect stops the five particle systems, fades the backdrop out over 1.5 seconds and
 * sets a flag; once that flag is set, Update destroys the object when the alpha is near zero.
 */
using Holoville.HOTween;
using UnityEngine;

public class FreeSpinEffect : MonoBehaviour
{
	public ParticleSystem _ovalParticles;

	public ParticleSystem _leftBorderParticles;

	public ParticleSystem _rightBorderParticles;

	public ParticleSystem _topBorderParticles;

	public ParticleSystem _bottomBorderParticles;

	public tk2dSprite _darkenBackgroundSprite;

	private bool _effectOver;

	[HideInInspector]
	public Transform _t;

	private void Awake()
	{
		_t = base.transform;
	}

	private void Start()
	{
		HOTween.To(_darkenBackgroundSprite, 1f, new TweenParms().Prop("color", new Color(0f, 0f, 0f, 0.6f)).Ease(EaseType.EaseInQuad));
	}

	private void Update()
	{
		// A threshold is used instead of exact zero so that float rounding at the end of the tween
		// still counts as fully faded.
		if (_effectOver && _darkenBackgroundSprite.color.a <= 0.001)
		{
			Object.Destroy(base.gameObject);
		}
	}

	public void StopFreeSpinEffect()
	{
		_ovalParticles.Stop();
		_leftBorderParticles.Stop();
		_rightBorderParticles.Stop();
		_topBorderParticles.Stop();
		_bottomBorderParticles.Stop();
		HOTween.To(_darkenBackgroundSprite, 1.5f, new TweenParms().Prop("color", new Color(0f, 0f, 0f, 0f)).Ease(EaseType.EaseInQuad));
		_effectOver = true;
	}
}
