/*
 * Plays the free-games intro as a timed coroutine, then closes itself. Awake fills the count and
 * theme texts from SlotMachine once. Show activates the object and runs ShowCor, whose last tween
 * calls Hide. The other iWindow members are stubs or fixed answers, so a backdrop click cannot
 * close this screen and close callbacks are ignored.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the free games start screen.
/// </summary>
[RequireComponent(typeof(LightsBonusSounds))]
public class StaticFreeSpinStartScreen : MonoBehaviour, iWindow
{
    public GameObject _startEffectParticlesParent;
    public ParticleSystem[] _startEffectParticles;

    public TextMeshProUGUI _bonusText;
    public Image _blackHaze;

    public TextMeshProUGUI _freeSpinsTotalText;
    public TextMeshProUGUI _themeNameText;
    public CanvasGroup _bodyTexts;
    public TextMeshProUGUI _startText;
    public bool _useFreeGamesVoiceOvers = false;

    private Vector3 _offScreenTextPosRight = new Vector3(1700f, 384.00f, 0.00f);
    private Vector3 _offScreenTextPosLeft = new Vector3(-700f, 384.00f, 0.00f);

    private int _freeGames;
    private bool _shown = false;
    private AudioPlayerGlobalAudio _globalAudio;
    private LightsBonusSounds _sounds;

    public void Awake()
    {
        // The count is read in Awake, so the text and the optional voice-over reflect the number
        // of free spins at that moment, not at Show.
        _freeGames = SlotMachine.instance._model._numFreeSpins;
        if (_freeSpinsTotalText != null)
        {
            _freeSpinsTotalText.text = _freeGames.ToString();
        }

        if (_themeNameText != null)
        {
            _themeNameText.text = SlotMachine.instance._themeConfig._name;
        }

        _globalAudio = AudioPlayer.instance._globalAudio;
        _sounds = GetComponent<LightsBonusSounds>();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _shown = true;
        StartCoroutine(ShowCor());
    }

    private IEnumerator ShowCor()
    {
        _bonusText.gameObject.SetActive(true);
        // From() makes this a fade-in: alpha starts at 0 and tweens back to the colour's current
        // alpha.
        DOTween.ToAlpha(() => _bonusText.color, x => _bonusText.color = x, 0f, 0.5f).From();

        _blackHaze.gameObject.SetActive(true);
        DOTween.ToAlpha(() => _blackHaze.color, x => _blackHaze.color = x, 0f, 1f).From();

        AudioPlayer.instance.PlaySoundEffect(_globalAudio._lights_VO_bonus, 0f, 1, null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
        yield return new WaitForSeconds(0.5f);

        // From Show, the particles appear at 0.5 s, the bonus text leaves and the body texts enter
        // at 2.5 s, the start text enters at 5.5 s, and the final fade runs from 6.5 s, so the
        // screen hides itself about 7.5 s after Show.
        _startEffectParticlesParent.SetActive(true);

        yield return new WaitForSeconds(2f);

        var totalParticles = _startEffectParticles.Length;
        for (int i = 0; i < totalParticles; i++)
        {
            // Turning off emission stops new particles while those already alive play out.
            _startEffectParticles[i].enableEmission = false;
        }

        UITools.TweenTextOutLeft(_bonusText.transform, 1f);
        DOTween.ToAlpha(() => _bonusText.color, x => _bonusText.color = x, 0f, 1f).OnComplete(() => { _bonusText.gameObject.SetActive(false); });

        //Enable freespins texts
        _bodyTexts.gameObject.SetActive(true);
        UITools.TweenTextInFromRight(_bodyTexts.transform);
        DOTween.To(() => _bodyTexts.alpha, x => _bodyTexts.alpha = x, 0f, 1f).From();

        MusicController.instance.Play(_sounds._bonusBgm, false);

        //play the FREEGAMES WON!
        if (_useFreeGamesVoiceOvers)
        {
            // Only counts of 7, 12 and 50 have a voice-over; any other count logs an error and
            // plays nothing.
            var vo = GetFreeGameTotalSound(_freeGames);
            if (vo != null && vo._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(vo, 0, 1, null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
            }
        }

        yield return new WaitForSeconds(3f);

        _startText.gameObject.SetActive(true);

        UITools.TweenTextOutLeft(_bodyTexts.transform, 1f);
        DOTween.To(() => _bodyTexts.alpha, x => _bodyTexts.alpha = x, 0f, 1f).OnComplete(() => { _bodyTexts.gameObject.SetActive(false); });

        UITools.TweenTextInFromRight(_startText.transform);
        DOTween.ToAlpha(() => _startText.color, x => _startText.color = x, 0f, 1f).From();

        yield return new WaitForSeconds(1f);

        // The start voice-over plays while the start text doubles in size and fades out, alongside
        // the haze fade-out.
        AudioPlayer.instance.PlaySoundEffect(_sounds._startVO, 0, 1, null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
        DOTween.ToAlpha(() => _startText.color, x => _startText.color = x, 0f, 1f);
        _startText.transform.DOScale(2f, 1);
        // Hide runs when the haze fade-out finishes, which ends the sequence.
        DOTween.ToAlpha(() => _blackHaze.color, x => _blackHaze.color = x, 0f, 1f).OnComplete(() =>
        {
            Hide();
        });
    }

    private FCSoundClip GetFreeGameTotalSound(int freeGames)
    {
        switch (freeGames)
        {
            case 7:
                return _sounds._youWon7FreeGames;
            case 12:
                return _sounds._youWon12FreeGames;
            case 50:
                return _sounds._youWon50FreeGames;
            default:
                Debug.LogError("StaticFreeSpinsStartScreen.GetFreeGameTotalSound: No sound file for " + freeGames + " free games!");
                return null;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        _shown = false;
    }

    public virtual void SetBlackStatus(bool status) { }

    public bool StillShowTopBar() { return false; }

    public void HideImmediately() { }

    /// <summary>
    /// The screen closes only through Hide.
    /// </summary>
    public bool CanCloseFromBlackClick()
    {
        //This will always be false as you can't close this dialog.
        return false;
    }

    /// <summary>
    /// Reports the flag that Show sets and Hide clears.
    /// </summary>
    public bool Shown() { return _shown; }

    public void AddOnCloseCallback(System.Action cb)
    {
        // unnecessary
    }

    public bool IsBlackEnabled() { return false; }
    public void LostFocus() { }
    public void GainedFocus() { }
}
