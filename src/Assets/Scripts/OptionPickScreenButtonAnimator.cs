/*
 * Plays pick feedback for the option button on the same object. Start subscribes to its OnClick,
 * so only clicks the button accepts trigger the effect. Each one spawns the optional effect prefab
 * under _fxParent and plays the optional symbol animation.
 */
using FC;

using UnityEngine;

public class OptionPickScreenButtonAnimator : MonoBehaviour
{
    public Transform _pickFxPrefab;
    public Transform _fxParent;
    public SymbolAnimation _animation;

    private void Start()
    {
        var option = GetComponent<OptionPickScreenButton>();
        if (option != null)
        {
            option.OnClick += OnClick;
        }
    }

    private void OnClick(OptionPickScreenButton btn)
    {
        if (_pickFxPrefab != null)
        {
            Utils.InstantiateAsChild(_pickFxPrefab, _fxParent);
        }

        if (_animation != null)
        {
            _animation.Play();
        }
    }
}
