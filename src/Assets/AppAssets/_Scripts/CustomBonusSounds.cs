/*
 * Plays the _toBonusGame clip after any spin whose summary has a nonzero minigame play count, and
 * answers false to the machine's bonus-win accent query. The subscriptions made in Awake are
 * removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomBonusSounds : MonoBehaviour {
    public FCSoundClip _toBonusGame;

    private SlotMachine _slotMachine;
    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.ShouldPlayBonusGameWinAccent += ShouldPlayBonusGameWinAccent;
    }

    private void OnDestroy() {
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.ShouldPlayBonusGameWinAccent -= ShouldPlayBonusGameWinAccent;
    }

    bool ShouldPlayBonusGameWinAccent() {
        return false;
    }

    void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary) {
        if (summary._minigamePlays != 0) {
            AudioPlayer.instance.PlaySoundEffect(_toBonusGame);
        }
    }
}
