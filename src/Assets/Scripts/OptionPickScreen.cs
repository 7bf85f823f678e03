/*
 * A window for picking one option. Show scales it in after a delay, then enables extra objects and
 * arms every button. The first accepted click raises OnOptionSelect, plays the select sound and
 * starts a 2.8-second closing timer. When the timer runs out, _isRunning clears and Hide is
 * allowed to scale the window out and restore the saved music. Awake records the static instance
 * and Start subscribes to the buttons.
 */
using System;

using System.Collections.Generic;
using Holoville.HOTween;
using ObjectExtension = FC.ObjectExtension;
using UnityEngine;
using Debug = FC.Debug;

public class OptionPickScreen : MonoBehaviour, iWindow
{
    public float _delayBeforeShow = 2f;
    /// <summary>
    /// Reset to 2.8 seconds by Show; Update counts it down only after an option has been selected.
    /// </summary>
    private float _closingDelay = 2.8f;
    public List<OptionPickScreenButton> _buttons;
    public GameObject[] _enableOnShow;

    public FCSoundClip _selectSound;
    public FCSoundClip _showSound;
    public FCSoundClip _hideSound;
    public FCMusicClip _music;

    public static OptionPickScreen _instance;

    /// <summary>
    /// If true, this window is running and we shouldn't let the player close it yet.
    /// </summary>
    public bool _isRunning
    {
        get { return __isRunning; }
    }

    private bool _optionSelected;
    private bool __isRunning;
    private bool _closing;
    /// <summary>
    /// Set when the show tween completes and cleared by Hide; Hide needs this set and the closing
    /// timer finished.
    /// </summary>
    private bool _isReady;

    public void Show()
    {
        __isRunning = true;
        _optionSelected = false;
        _closing = false;
        _closingDelay = 2.8f;

        var t = transform;
        t.localScale = new Vector3(1f, 0f, 1f);

        // Grows the y scale from 0 to 1 with an overshoot, after _delayBeforeShow. Buttons can be
        // picked only once this completes.
        HOTween.To(t, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Delay(_delayBeforeShow).Ease(EaseType.EaseOutBack).OnComplete(() =>
        {
            foreach (var o in _enableOnShow)
                o.SetActive(true);

            _buttons.ForEach(b => b.StartPick());

            _isReady = true;
        }));

        // The show sound and bonus music play only when their clips are assigned.
        if (_showSound._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(_showSound);
        }

        if (_music._audioClip != null)
        {
            MusicController.instance.PlayBonusMusic(_music);
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        foreach (var b in _buttons)
        {
            b.OnClick += ButtonOnClick;
        }
    }

    private void Update()
    {
        if (_closing)
        {
            // Measured in real frame time, so at 60 frames per second the 2.8 seconds last about
            // 168 frames.
            _closingDelay -= Time.deltaTime;
            if (_closingDelay <= 0f)
            {
                __isRunning = false;
            }
        }
    }

    public event Action<OptionPickScreenButton> OnOptionSelect;

    private void ButtonOnClick(OptionPickScreenButton btn)
    {
        // Only the first click selects an option; later clicks are ignored apart from the
        // disarming below.
        if (!_optionSelected)
        {
            _optionSelected = true;

            if (OnOptionSelect != null)
            {
                OnOptionSelect(btn);
            }

            if (_selectSound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(_selectSound);
            }

            _closing = true;
        }

        // Every button is disarmed, including the one that already disarmed itself on click.
        _buttons.ForEach(b => b.EndPick());
    }

    public virtual void SetBlackStatus(bool status)
    {
        if (status)
            UiManager.instance.SetBlackStatus(true, true);
        else
            UiManager.instance.SetBlackStatus(false, true);
    }

    public bool StillShowTopBar()
    {
        return false;
    }

    public bool CanCloseFromBlackClick()
    {
        return false;
    }

    /// <summary>
    /// Returns early until the show tween has finished and the closing timer has run out, so an
    /// early call does nothing and has to be made again.
    /// </summary>
    public void Hide()
    {
        if (!_isReady)
            return;

        if (__isRunning)
            return;

        _isReady = false;
        foreach (var o in _enableOnShow)
            o.SetActive(false);

        var t = transform;
        // Collapses in 0.1 seconds. The saved music is restored only when Show started bonus
        // music.
        HOTween.To(t, 0.1f, new TweenParms().Prop("localScale", new Vector3(1f, 0f, 1f)).Ease(EaseType.Linear).OnComplete(() =>
        {
            if (_music._audioClip != null)
            {
                MusicController.instance.PlaySavedMusic();
            }

            if (_hideSound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(_hideSound);
            }
        }));
    }

    public void HideImmediately()
    {

    }

    /// <summary>
    /// Reports the window as shown until the closing delay has passed after a selection.
    /// </summary>
    public bool Shown()
    {
        return _isRunning;
    }

    public void AddOnCloseCallback(Action cb)
    {

    }

    public bool IsBlackEnabled()
    {
        return false;
    }
    public void LostFocus()
    {

    }
    public void GainedFocus()
    {

    }
}
