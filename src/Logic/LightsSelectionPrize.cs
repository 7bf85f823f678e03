/*
 * Animates one prize tile's sprite colour, amount text and effect objects. Start reads _prize once
 * to fill the text, so _prize must be set first; callers then fade the sprite in, darken it to
 * reveal the text and idle effect, or flash it when selected.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class LightsSelectionPrize : MonoBehaviour
{
	public SpriteRenderer _prizeSprite;
	public ParticleSystem _selectedGlow;
	public Color _primaryRayColor;
	public Color _secondaryRayColor;
	public TMPro.TextMeshPro _prizeText;
	public GameObject _vfxBehindText;
	public GameObject _vfxIdle;

	[HideInInspector]
	public float _prize;

	// Use this for initialization
	void Start ()
	{
		_prizeText.text = HelperMethods.ConvertToShortNumberNotation(_prize);
		_selectedGlow.gameObject.SetActive(false);
	}

	public Tweener TweenAlpha(float animTime)
	{
		// From() swaps the ends, so alpha runs from 0 up to the sprite's current alpha: a fade-in.
		return DOTween.ToAlpha(() => _prizeSprite.color, x => _prizeSprite.color = x, 0f, animTime).From();
	}

	public Tweener FadeToNormalColor(float animTime)
	{
		// Only after darkening finishes does the text fade in from transparent over 0.5 s and the
		// idle effect start.
		return DOTween.To(() => _prizeSprite.color, x => _prizeSprite.color = x, Color.black, animTime).SetEase(Ease.InCubic).OnComplete(() => {
			_prizeText.gameObject.SetActive(true);
			DOTween.ToAlpha(() => _prizeText.color, x => _prizeText.color = x, 0f, 0.5f).From();
			StartCoroutine(DelayVfxActivation());
		});
	}

	IEnumerator DelayVfxActivation()
	{
		// A random 0.1–0.5 s wait staggers the idle effects across tiles.
		float rand = UnityEngine.Random.Range(0.1f, 0.5f);
		yield return new WaitForSeconds(rand);
		_vfxIdle.SetActive(true);
	}

	public void SetPrizeForSpin()
	{
		_vfxIdle.gameObject.SetActive(true);
		_prizeText.gameObject.SetActive(true);
		_prizeSprite.color = Color.black;
	}

	public void PlaySelectedEffects(float speed)
	{
		// Each half lasts speed / 2, so speed 1 gives 0.5 s up to white, then 0.5 s back to black.
		DOTween.To(() => _prizeSprite.color, x => _prizeSprite.color = x, Color.white, speed / 2f).SetEase(Ease.InQuint).OnComplete(() => {
			DOTween.To(() => _prizeSprite.color, x => _prizeSprite.color = x, Color.black, speed / 2f).SetEase(Ease.InQuint);
		});
	}
}
