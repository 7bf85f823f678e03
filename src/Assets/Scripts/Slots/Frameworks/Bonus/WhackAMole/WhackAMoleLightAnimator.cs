/*
 * Starts endless back-and-forth linear tweens, each enabled by its own flag: one on this object's
 * local rotation toward _rotationFinal, and one on the attached Light's intensity toward
 * _intensityFinal when a Light exists.
 */
using UnityEngine;
using Holoville.HOTween;

public class WhackAMoleLightAnimator : MonoBehaviour
{
    public bool _animateRotation = true;
    public float _rotationDelay;
    public float _rotationTime = 3f;
    public Vector3 _rotationFinal = Vector3.zero;

    public bool _animateIntensity;
    public float _intensityDelay;
    public float _intensityTime = 3f;
    public float _intensityFinal = 1f;
    
    void Start()
    {
        if (_animateRotation)
        {
            // Each tween waits a random delay of up to its delay field, so lights with the same
            // settings drift out of step.
            HOTween.To(transform, _rotationTime,
                new TweenParms().Prop("localRotation", Quaternion.Euler(_rotationFinal))
                .Ease(EaseType.Linear).Loops(-1, LoopType.Yoyo).Delay(UnityEngine.Random.Range(0f, _rotationDelay)));
        }

        if (_animateIntensity)
        {
            Light thisLight = GetComponent<Light>();
            if (thisLight != null)
            {
                HOTween.To(thisLight, _intensityTime,
                    new TweenParms().Prop("intensity", _intensityFinal)
                    .Ease(EaseType.Linear).Loops(-1, LoopType.Yoyo).Delay(UnityEngine.Random.Range(0f, _intensityDelay)));
            }
        }
    }
}
