/*
 * Replaces the scale tween: it spawns _animPrefab as a child when awoken and destroys that child
 * on Stop. It never destroys itself, so its lifetime depends on whatever destroys this object.
 */
using UnityEngine;

public class SymbolLandAnimatorWithPrefab : SymbolLandAnimator
{
    public Transform _animPrefab;
    private Transform _animInstance;

    protected override void DoAnimate()
    {
        if(_animPrefab != null)
        {
            _animInstance = Utils.InstantiateAsChild(_animPrefab, transform);
        }
    }

    public override void Stop()
    {
        if(_animInstance != null)
        {
            Destroy(_animInstance.gameObject);
        }
    }
}
