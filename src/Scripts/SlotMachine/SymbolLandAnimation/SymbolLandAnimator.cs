/*
 * Plays a one-shot landing effect on its own transform with HOTween and destroys itself once the
 * sequence completes. The scale stretches out from flat, springs back to normal, holds, and then
 * the sprite fades out. Playback starts in Awake, so it runs as soon as an instance is created.
 * Subclasses replace the effect by overriding DoAnimate and Stop.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SymbolLandAnimator : MonoBehaviour
{
	public SpriteRenderer _sprite;
    private Sequence _seq;
    [HideInInspector]
	public Transform _t;
	
    protected void Awake()
	{
		_t = transform;
        if(_sprite == null)
        {
            var sprite = GetComponent<SpriteRenderer>();
            if(sprite != null)
            {
                _sprite = sprite;
            }
        }
        DoAnimate();
	}

    /// <summary>
    /// Kills an unfinished sequence so that its tweens stop driving the destroyed transform and
    /// sprite.
    /// </summary>
    void OnDestroy()
    {
        if(_seq != null && _seq.isComplete == false)
        {
            _seq.Kill();
            _seq = null;
        }
    }

    protected virtual void DoAnimate()
    {
        Animate(_t, _sprite);
    }

    private void Animate(Transform t, SpriteRenderer sprite)
	{
		if(t == null)
            return;
        t.gameObject.SetActive(true);

        // With x and z at 0 the object has no width until the first tween, which starts after a
        // 0.2 s delay.
        t.localScale = new Vector3(0, 1, 0);

        _seq = new Sequence(new SequenceParms().OnComplete(() =>
        {
            Destroy(gameObject, 0.1f);
        }));
        _seq.Append(HOTween.To(t, 0.3f, new TweenParms().Prop("localScale", new Vector3(0.4f, 4, 1)).Ease(EaseType.Linear).Delay(0.2f)));
        _seq.Append(HOTween.To(t, 0.5f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack)));
        // This tween and the next target the scale already reached, so together they act as a 0.8
        // s hold at full size. The fade then starts 1.8 s in (0.2 + 0.3 + 0.5 + 0.2 + 0.6).
        _seq.Append(HOTween.To(t, 0.2f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
        _seq.Append(HOTween.To(t, 0.6f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
        if(sprite != null)
        {
            _seq.Append(HOTween.To(sprite, 0.6f, new TweenParms().Prop("color", new Color(1, 1, 1, 0))));
        }
		_seq.Play();
	}

    /// <summary>
    /// Killing the sequence means its OnComplete self-destroy never fires, so the caller has to
    /// destroy the object, as OnResetForSpin does.
    /// </summary>
    public virtual void Stop()
    {
        if(_seq != null)
        {
            _seq.Kill();
            _seq = null;
        }
    }
}
