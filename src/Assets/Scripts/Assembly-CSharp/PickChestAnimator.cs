/*
 * Fires the Animator's "in" and "out" triggers when a ProgressivePickChest on the same GameObject
 * raises its start or hide events. While it is subscribed, the chest skips its own scale-in tween
 * and its deactivation.
 */
using UnityEngine;

public class PickChestAnimator : MonoBehaviour
{
    private Animator _animator;

    private ProgressivePickChest _chest;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _chest = GetComponent<ProgressivePickChest>();
        if (_chest != null)
        {
            _chest.OnStartAnimate += ChestOnStartAnimate;
            _chest.OnHideAnimate += ChestOnHideAnimate;
        }
    }

    private void PlayIn()
    {
        _animator.SetTrigger("in");
    }

    private void PlayOut()
    {
        _animator.SetTrigger("out");
    }

    public void OnAnimationCompleteEvent(string eventName)
    {
    }

    private void ChestOnStartAnimate(ProgressivePickChest chest)
    {
        PlayIn();
    }

    private void ChestOnHideAnimate(ProgressivePickChest chest)
    {
        PlayOut();
    }
}
