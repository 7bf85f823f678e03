/*
 * Flies a ball to a target, then reports its arrival and removes itself. Animate links the ball
 * and the target both ways, through _target and the target's _ball. The game reads that link to
 * block a second shot at a target while a ball is in flight. The coroutine clears the link just
 * before the ball's object is destroyed.
 */
using System;
using System.Collections;
using ZENLANIX.Utils;
using ZENLANIX.Utils.Tweens;
using Holoville.HOTween;
using UnityEngine;

public class WhackAMoleBall : MonoBehaviour
{
    private const float SHRINK_FACTOR = 0.3f;

    public tk2dSprite _sprite;
    public Action<WhackAMoleBall> OnArrive;

    public WhackAMoleTarget _target;
    public WhackAMoleTarget target
    {
        get { return _target; }
    }
    
    public void Animate(WhackAMoleTarget tg, float animationTime)
    {
        _target = tg;
        _target._ball = this;

        var targetTransform = _target.TargetTransform();
        
        if (targetTransform != null)
        {
            StartCoroutine(AnimateCor(targetTransform, animationTime));
        }
        else
        {
            FC.Debug.LogError("End transform for target not set.");
        }
    }

    private IEnumerator AnimateCor(Transform target, float animationTime)
    {
        // rotDir is in [-1, 1] and sets the spin: three full turns in its sign plus four turns
        // scaled by it, so 0.5 gives 1080 + 720 = 1800 degrees about z.
        float rotDir = UnityEngine.Random.Range(-1f, 1f);
        // Aims 120 units above the target's origin in the target's own space, so the offset
        // follows the target's rotation and scale.
        Vector3 targetPosition = target.TransformPoint(new Vector3(0f, 120f, 0f));
        Tweener tween = TweenTransformTo(
            targetPosition,
            new Vector3(0f, 0f, 360f * UnityEngine.Mathf.Sign(rotDir) * 3 + 360f * 4f * rotDir),
            target.lossyScale,
            animationTime);
        yield return StartCoroutine(tween.WaitForCompletion());

        if (OnArrive != null)
        {
            OnArrive(this);
        }

        if (_sprite != null)
        {
            float destructionDelay = 0.1f;
            Tweener fadeTween = HOTween.To(
                _sprite, destructionDelay,
                new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
            yield return StartCoroutine(fadeTween.WaitForCompletion());
        }

        //ball will be destroyed, but we need to inform target about that.
        if (_target != null)
        {
            _target._ball = null;
        }

        Destroy(gameObject);
    }

    Tweener TweenTransformTo(Vector3 pos, Vector3 rotEuler, Vector3 sc, float time)
    {
        pos.z = transform.position.z;//keep old z, we don't want ball behind target (or visible target)

        // The ball ends 0.3 smaller than the target's world scale on x and y.
        sc.x -= SHRINK_FACTOR;
        sc.y -= SHRINK_FACTOR;

        var tween = HOTween.To(transform, time, new TweenParms().Prop("position", pos).Ease(EaseType.Linear));
        HOTween.To(transform, time, new TweenParms().Prop("localScale", sc).Ease(EaseType.Linear));

        // The spin is tweened relative to the ball's current angles.
        HOTween.To(transform, time, new TweenParms().Prop("eulerAngles", rotEuler, true).Ease(EaseType.Linear));

        return tween;
    }
}
