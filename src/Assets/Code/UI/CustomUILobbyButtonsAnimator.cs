/*
 * Plays the lobby buttons' animations one at a time in rotation. Awake collects the
 * CustomUIAnimation components found on the options, VIP and buy buttons, skipping any that are
 * absent. While animations are on, Update advances a timer; after ROTATION_TIME seconds it stops
 * the current animation and plays the next, wrapping to the start of the list. Entering the lobby
 * turns the timer on and picks a random starting index; entering the slot machine freezes the
 * timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomUILobbyButtonsAnimator : MonoBehaviour
{
    const float ROTATION_TIME = 5;

    tk2dFcButtonWrapper _vipButton;
    tk2dFcButtonWrapper _buyButton;
    RectTransform _optionsButton;
    tk2dFcButtonWrapper _backButton;
    RectTransform _expManager;
    
    CreditBalance _balance;

    List<CustomUIAnimation> _animations = new();
    bool _prevFullLoaded;

    int _currAnimIndex;
    /// <summary>
    /// Minus one means nothing has played yet, so the first Update plays the animation at the
    /// current index.
    /// </summary>
    int _prevAnimIndex = -1;

    float _timePlayed;
    bool _doAnimations = true;

    void Awake()
    {
        SlotMachine.instance.OnEarlyLoad += OnEnterSlotMachine;
        UiManager.instance._onLobbyShow += OnEnterLobby;

        _optionsButton = LobbyTopBar.instance._optionsButton as RectTransform;

        if (_optionsButton != null)
        {
            CustomUIAnimation comp = _optionsButton.GetComponent<CustomUIAnimation>();

            if (comp != null)
            {
                _animations.Add(comp);
            }
        }

        _vipButton = LobbyBottomBar.instance._vipButton;

        if (_vipButton != null)
        {
            CustomUIAnimation comp = _vipButton.GetComponent<CustomUIAnimation>();

            if (comp != null)
            {
                _animations.Add(comp);
            }
        }

        _buyButton = LobbyBottomBar.instance._buyButton;

        if (_buyButton != null)
        {
            CustomUIAnimation comp = _buyButton.GetComponent<CustomUIAnimation>();

            if (comp != null)
            {
                _animations.Add(comp);
            }
        }
    }

    void Update()
    {
        if (!_prevFullLoaded && Brain._fullyLoaded)
        {
            OnEnterLobby();
        }

        _prevFullLoaded = Brain._fullyLoaded;

        if (_doAnimations)
        {
            _timePlayed += Time.deltaTime;
        }

        if (_timePlayed >= ROTATION_TIME)
        {
            _prevAnimIndex = _currAnimIndex;

            _currAnimIndex++;

            // Example: with three animations, index 2 wraps back to 0.
            if (_currAnimIndex >= _animations.Count)
            {
                _currAnimIndex = 0;
            }
        }

        // Play, the timer reset and the index record happen only when the new index is in range.
        if (_currAnimIndex != _prevAnimIndex)
        {
            if (_prevAnimIndex >= 0 && _prevAnimIndex < _animations.Count && _animations[_prevAnimIndex] != null)
            {
                _animations[_prevAnimIndex].Stop();
            }
            if (_currAnimIndex < _animations.Count && _animations[_currAnimIndex] != null)
            {
                _animations[_currAnimIndex].Play();

                _prevAnimIndex = _currAnimIndex;
                _timePlayed = 0;
            }
        }
    }

    void OnEnterLobby()
    {
        _doAnimations = true;
        // The integer Random.Range excludes the upper bound, giving 0 to Count - 1, or 0 for an
        // empty list.
        _currAnimIndex = UnityEngine.Random.Range(0, _animations.Count);
    }

    void OnEnterSlotMachine()
    {
        _doAnimations = false;
    }
}
