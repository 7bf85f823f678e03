/*
 * A level star that spins only while the component is enabled. Start hides the level label and
 * sprite at zero scale. GrowStar tweens both back up and enables spinning, and ShrinkStar tweens
 * them to zero and turns spinning off once the sprite tween finishes.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using FC.Extensions;
using FC;

public class ExpBarStar : MonoBehaviour
{
    public Transform _t;
    public GameObject _go;
    public tk2dSprite _sprite;
    public CCText _lvl;
 
	public float _rotationSpeed = 240;
    public float _scaleUpTime = 0.5f;
    public float _scaleDownTime = 0.5f;

    private Vector3 _lvlScale;
    private Transform _lvlT;

	// Use this for initialization
	void Start ()
    {
        _lvlT = _lvl.transform;
        // Keeps the label's authored scale as the target for GrowStar.
        _lvlScale = _lvlT.localScale;
        _lvlT.localScale = Vector3.zero;
        _sprite.scale = Vector3.zero;
	}
	
    public void GrowStar()
    {
        HOTween.To(_lvlT, _scaleUpTime, new TweenParms()
            .Prop("localScale", _lvlScale)
            .Ease(EaseType.EaseOutCubic));
        HOTween.To(_sprite, _scaleUpTime, new TweenParms()
            .Prop("scale", new Vector3(1, 1, 1))
            .Ease(EaseType.EaseOutCubic));

        enabled = true;
    }

    public void ShrinkStar()
    {
        HOTween.To(_lvlT, _scaleDownTime, new TweenParms()
            .Prop("localScale", Vector3.zero)
            .Ease(EaseType.EaseInCubic));
        HOTween.To(_sprite, _scaleDownTime, new TweenParms()
            .Prop("scale", Vector3.zero)
            .Ease(EaseType.EaseInCubic)
            .OnComplete(ScaleDownComplete));
    }

    private void ScaleDownComplete()
    {
        // Disabling the component stops Update, so rotation ends only after the shrink has
        // finished.
        enabled = false;
    }

    void Update()
    {
        _t.Rotate(0, 0, _rotationSpeed * Time.deltaTime, Space.Self);
    }

    public void SetLevel(int lvl)
    {
        _lvl.Text = lvl.ToString();
    }
}
