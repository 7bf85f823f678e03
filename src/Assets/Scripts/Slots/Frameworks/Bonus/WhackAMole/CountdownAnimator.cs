/*
 * Plays a countdown that shows each label in _countdownLabels in array order, grows it with an
 * overshoot ease while its two colours tween, and hides it once the scale tween ends.
 * OnCountdownStart fires first, OnCountdownStep fires after each label hides, and
 * OnCountdownComplete fires last. With an empty array, start and complete fire back to back.
 */
using Holoville.HOTween;
using System;
using System.Collections;
using UnityEngine;

public class CountdownAnimator : MonoBehaviour
{
    public Action<CountdownAnimator> OnCountdownComplete;
    public Action<CountdownAnimator> OnCountdownStep;
    public Action<CountdownAnimator> OnCountdownStart;

    public tk2dTextMesh[] _countdownLabels;
    public Color _countdownLabelColor;
    public Color _countdownLabelColor2;

    public void Animate()
    {
        StartCoroutine(AnimateCor());
    }

    private IEnumerator AnimateCor()
    {
        if (OnCountdownStart != null)
        {
            OnCountdownStart(this);
        }

        bool isFirst = true;

        foreach (tk2dTextMesh label in _countdownLabels)
        {
            label.gameObject.SetActive(true);

            // The first label gets one extra second and a smaller scale: it grows to 2 over 2
            // seconds, while later labels grow to 3 over 1 second.
            float addDelay = isFirst ? 1f : 0f;
            float scale = isFirst ? 2f : 3f;
            Tweener tween = HOTween.To(label.transform, 1 + addDelay,
                new TweenParms().Prop("localScale", new Vector3(scale, scale, 1)).Ease(EaseType.EaseOutBack));
            HOTween.To(label, 0.9f, new TweenParms().Prop("color", _countdownLabelColor));
            HOTween.To(label, 0.9f, new TweenParms().Prop("color2", _countdownLabelColor2));
            // Only the scale tween is awaited; the 0.9-second colour tweens finish before it.
            yield return StartCoroutine(tween.WaitForCompletion());

            label.gameObject.SetActive(false);

            if (OnCountdownStep != null)
            {
                OnCountdownStep(this);
            }

            isFirst = false;
        }

        if (OnCountdownComplete != null)
        {
            OnCountdownComplete(this);
        }
    }
}
