/*
 * Keeps a scene-wide singleton that decides which music clip plays and when the music mixer fades.
 * Play records the outgoing clip as saved music and cancels any pending fade. It then hands the
 * clip to AudioPlayer unless that clip is already current. The convenience methods pick a clip
 * (theme, free spins, bonus or saved) and route it through Play. FadeMusic runs one delayed
 * coroutine that asks AudioPlayer to fade the music group. That coroutine is gated by a priority
 * where lower numbers win and each Play resets the level.
 */
using UnityEngine;
using System.Collections;
using System;

public class MusicController : MonoBehaviour
{
    public enum MusicType
    {
        Normal,
        Bonus,
        FreeSpins
    }

    /// <summary>
    /// Assigned in Awake, so the last MusicController to awake is the one reached through instance.
    /// </summary>
    public static MusicController instance;

    public event Action<float, float, float> OnFadeMusic;

    public bool _musicFaded { get; private set; }
    public bool _musicFadedVolume { get; private set; }

    /// <summary>
    /// Lowest priority value accepted so far; FadeMusic calls with a higher value are ignored until
    /// the next Play resets it.
    /// </summary>
    private int _priority;
    private FCMusicClip _freeSpinsMusic;

    private FCMusicClip _currentMusic;
    private FCMusicClip _savedMusic;

    private IEnumerator _fadeMusicCor;

    private SlotMachine _slotMachine;

    void Awake()
    {
        instance = this;

        _slotMachine = SlotMachine.instance;
    }

    public void SetSlotMachineRef(SlotMachine sm)
    {
        _slotMachine = sm;
    }

    public void SetFreeSpinsMusic(FCMusicClip music)
    {
        _freeSpinsMusic = music;
    }

    public void PlayFreeSpinsMusic(float delay = 0f)
    {
        if (_freeSpinsMusic != null)
        {
            Play(_freeSpinsMusic, false, delay);
        }
    }

    public void PlayMusic(float delay = 0f, bool forcePlay = false)
    {
        if (_slotMachine != null && _slotMachine._themeConfig != null && _slotMachine._themeConfig._music != null)
        {
            Play(_slotMachine._themeConfig._music, forcePlay, delay);
        }
    }

    public void PlayBonusMusic(FCMusicClip bonusGameMusic, float delay = 0)
    {
        if (bonusGameMusic != null)
        {
            Play(bonusGameMusic, true, delay);
        }
    }

    public void PlaySavedMusic()
    {
        if (_savedMusic != null)
        {
            Play(_savedMusic, false, 0f);

            _savedMusic = null;
        }
    }

    public void ResumeMusic()
    {
        // Play skips a clip equal to _currentMusic unless forced, so this branch only cancels a
        // pending fade and resets the priority to 100.
        if (_currentMusic != null)
        {
            Play(_currentMusic);
        }
        else if (_savedMusic != null)
        {
            Play(_savedMusic);
        }
        else
        {
            PlayMusic();
        }
    }

    public void Play(FCMusicClip music, bool forcePlay = false, float delay = 0f, int priority = 100, float volume = 1f)
    {
        if (!AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
        {
            return;
        }

        // Saved before the null and duplicate checks, so even a call that plays nothing overwrites
        // _savedMusic with the current clip.
        _savedMusic = _currentMusic;

        if (music == null)
        {
            return;
        }

        if (_fadeMusicCor != null)
        {
            StopCoroutine(_fadeMusicCor);
            _fadeMusicCor = null;
        }

        // Reset to the caller's level (100 by default) before the duplicate check, so later fades
        // at 100 or lower are accepted.
        _priority = priority;

        if (!forcePlay && music == _currentMusic)
        {
            return;
        }

        // Example: a volume of 0 becomes 0.01 and 1.5 becomes 1.
        volume = Mathf.Clamp(volume, 0.01f, 1f);
        _currentMusic = music;

        // we should not call this if audioclip is null, or else audioSource will never start playing if a musicclip without audioclip is set first
        if (music != null && music._audioClip != null)
        {
            AudioPlayer.instance.PlayMusic(music, delay, volume, 0f);
        }

        if (forcePlay)
        {
            // Forced plays fade the mixer back up at once after 0.1 s at priority 0, which blocks
            // any fade above 0 until the next Play.
            FadeMusic(0, true, 0.1f, 0);
        }
    }

    public void FadeMusic(float time, bool fadeUp = false, float delay = 0f, int priority = 0)
    {
        // Example: after Play at priority 100, a fade at 50 runs and lowers the level to 50, so a
        // following fade at 60 is ignored.
        if (priority > _priority)
        {
            return;
        }

        _priority = priority;

        if (_fadeMusicCor != null)
        {
            StopCoroutine(_fadeMusicCor);
            _fadeMusicCor = null;
        }

        _fadeMusicCor = FadeMusicCor(time, fadeUp, delay);
        StartCoroutine(_fadeMusicCor);

        if (OnFadeMusic != null)
        {
            // Listeners receive the target level, 1 or 0, immediately rather than after the delay
            // has passed.
            OnFadeMusic(time, fadeUp ? 1f : 0f, delay);
        }
    }

    private IEnumerator FadeMusicCor(float time, bool fadeUp, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        AudioPlayer.instance.FadeMixer(time, fadeUp, AudioPlayer.SoundGroup.Music);

        // Cleared on completion so later calls don't stop a coroutine that has already finished.
        _fadeMusicCor = null;
    }
}
