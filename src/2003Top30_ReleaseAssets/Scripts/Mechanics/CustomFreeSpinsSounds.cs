/*
 * Adds free-spins music and a transition sound, each hooked up only when its clip is assigned.
 * With music set, free spins switch MusicController to that clip, and the main music resumes when
 * they end. With the sound set, the machine's win-accent query is answered false. The sound then
 * plays half a second after any spin result that awards free spins.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomFreeSpinsSounds : MonoBehaviour
{
    public FCMusicClip _freeSpinsMusic;
    public FCSoundClip _toFreeSpins;

    private SlotMachine _slotMachine;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        if (_freeSpinsMusic._audioClip != null)
        {
            _slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
            _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        }
        if (_toFreeSpins._audioClip != null)
        {
            _slotMachine.ShouldPlayFreeSpinsWinAccent += ShouldPlayFreeSpinsWinAccent;
            _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        }
    }

    void OnDestroy()
    {
        // These clip checks mirror Awake, so only the handlers that were added are removed.
        if (_freeSpinsMusic._audioClip != null)
        {
            _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
            _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        }
        if (_toFreeSpins._audioClip != null)
        {
            _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
            _slotMachine.ShouldPlayFreeSpinsWinAccent -= ShouldPlayFreeSpinsWinAccent;
        }
    }

    bool ShouldPlayFreeSpinsWinAccent()
    {
        return false;
    }

    void OnStartFreeSpins(int numSpins)
    {
        // The clip is set before playback, so PlayFreeSpinsMusic uses it.
        MusicController.instance.SetFreeSpinsMusic(_freeSpinsMusic);
        MusicController.instance.PlayFreeSpinsMusic();
    }

    void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        if (summary._freeSpins != 0)
        {
            if (_toFreeSpins._audioClip != null)
                AudioPlayer.instance.PlaySoundEffect(_toFreeSpins, delay: .5f, soundGroup: AudioPlayer.SoundGroup.Important);
        }
    }

    void OnEndFreeSpins(double freeSpinPayout)
    {
        MusicController.instance.PlayMusic();
    }
}
