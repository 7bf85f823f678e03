/*
 * Two-state button that cross-fades paired on and off sprites and texts with linear HOTween color
 * tweens and reports each press through _onPressEvent.
 */
using Holoville.HOTween;
using System;
using UnityEngine;

public class ToggleButton : MonoBehaviour
{
    public tk2dSprite _onState;        // use _onState or _onStateSliced
    public tk2dSlicedSprite _onStateSliced;//use _onState or _onStateSliced
    public tk2dSprite _offState;       // use _offState or _offStateSliced
    public tk2dSlicedSprite _offStateSliced;//use _offState or _offStateSliced
    public bool _state = false;
    public TextBoxProxy _onStateText;
    public TextBoxProxy _offStateText;
    float _animationTime = 0.25f;

    public event Action<bool> _onPressEvent;

    /// <summary>
    /// The variable names are crossed: offColor ends up on the on-state visuals. With state true,
    /// the on parts fade to alpha 1 and the off parts to 0 over 0.25 s; with false it is the
    /// reverse. Targets left null are skipped.
    /// </summary>
    public void UpdateState(bool state)
    {
        _state = state;
        Color offColor = new Color(1f, 1f, 1f, 0f);
        Color onColor = new Color(1f, 1f, 1f, 1f);

        if (_state)
        {
            offColor.a = 1f;
            onColor.a = 0f;
        }
        AnimateColor(_offState, onColor, _animationTime);
        AnimateColor(_offStateSliced, onColor, _animationTime);
        AnimateColor(_offStateText, onColor, _animationTime);
        
        AnimateColor(_onState, offColor, _animationTime);
        AnimateColor(_onStateSliced, offColor, _animationTime);
        AnimateColor(_onStateText, offColor, _animationTime);
        
    }

    void ButtonPressed()
    {
        _state = !_state;
        UpdateState(_state);
        // Listeners receive the new state after the fade has begun.
        _onPressEvent(_state);
    }

    void AnimateColor(UnityEngine.Object target, Color clr, float time)
    {
        if (target != null)
        {
            // HOTween finds the target's color property by name, so each target type must expose
            // one.
            HOTween.To(target, time, new TweenParms().Prop("color", clr).Ease(EaseType.Linear));
        }
    }
}
