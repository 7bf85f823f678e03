/*
 * Fades a full-screen Image when UiManager reports the black screen changing. Awake starts a
 * coroutine that polls every 0.2 s until UiManager exists, then subscribes. Fading out enables the
 * image and tweens it to _fadeOutColor. Fading in tweens to _fadeInColor and disables the image
 * when the tween is done.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using UnityEngine.UI;

public class uGUIFadeController : MonoBehaviour
{
	public Image _fadeView;
	public Color _fadeInColor = new Color(0, 0, 0, 0.0F);
	public Color _fadeOutColor = new Color(0, 0, 0, 3);
	public float _fadeInDuration = 0.30F;
	public float _fadeOutDuration = 0.65F;

	// Use this for initialization
	void Awake()
	{
		if (_fadeView == null)
			FC.Debug.LogError("[uGUIFadeController] Fade view must not be null");

		StartCoroutine(SubscribeUIManagerEvts());
	}

	IEnumerator SubscribeUIManagerEvts()
	{
		while (UiManager.instance == null)
			yield return new WaitForSeconds(0.2f);

		UiManager.instance._onBlackScreenChanged += OnFadeChanged;

		yield return 0;
	}

	protected void OnFadeChanged(bool isFadedOut)
	{
		if (isFadedOut)
		{
			_fadeView.enabled = true;
			HOTween.To(_fadeView, _fadeOutDuration, new TweenParms().Prop("color", _fadeOutColor));
		}
		else if (gameObject.activeInHierarchy)
		{
			StartCoroutine(FadeIn());
		}
		else
		{
			// An inactive object cannot run coroutines, so the faded-in state is applied directly.
			_fadeView.color = _fadeInColor;
			_fadeView.enabled = false;
		}
	}

	IEnumerator FadeIn()
	{
		yield return StartCoroutine(HOTween.To(_fadeView, _fadeInDuration, new TweenParms().Prop("color", _fadeInColor)).WaitForCompletion());
		// Disabled only after the tween completes, so the fade stays visible.
		_fadeView.enabled = false;
		yield return 0;
	}
}
