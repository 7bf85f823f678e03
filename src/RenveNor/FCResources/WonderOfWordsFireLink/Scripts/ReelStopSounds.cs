/*
 * Plays a voice-over when the reels stop. If the machine reports five in a row, it plays the
 * five-of-a-kind clip; otherwise, on a big win, it plays a clip chosen by the payout-to-bet ratio.
 * Awake fills any clip left empty from global audio, and the first three win-sound slots map in
 * order to the big, mega and epic voice-overs. The coroutine is attached to the machine's
 * reels-stop event and waits 0.7 seconds before the sound and 1 second after it.
 */
using System.Collections;
using UnityEngine;

public class ReelStopSounds : MonoBehaviour
{
    public FCSoundClip _5OfAKind;
    public GenericBigWinSounds.RangedSound[] _winSounds;
    SlotMachine _slotMachine;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
        if (_5OfAKind._audioClip == null)
        {
            _5OfAKind = AudioPlayer.instance._globalAudio._lights_VO_five_of_a_kind;
        }
        // Slots past index 2 that have no clip stay empty.
        for (int i = 0; i < _winSounds.Length; i++)
        {
            if (_winSounds[i]._clip._audioClip == null)
            {
                switch (i)
                {
                    case 0:
                        _winSounds[i]._clip = AudioPlayer.instance._globalAudio._lights_VO_big_win;
                        break;
                    case 1:
                        _winSounds[i]._clip = AudioPlayer.instance._globalAudio._lights_VO_mega_win;
                        break;
                    case 2:
                        _winSounds[i]._clip = AudioPlayer.instance._globalAudio._lights_VO_epic_win;
                        break;
                }
            }
        }
    }
    void OnDestroy()
    {
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
    }

    IEnumerator OnReelsStopBlocking()
    {
        // Five of a kind takes precedence, so no ranged sound plays in that case even on a big
        // win.
        if (_slotMachine.WonXInARow(5, true))
        {
            if (_5OfAKind._audioClip != null)
            {
                yield return new WaitForSeconds(0.7f);
                AudioPlayer.instance.PlaySoundEffect(_5OfAKind);
                yield return new WaitForSeconds(1.0f);
            }
        }
        else 
        {
            if (_slotMachine._model._gotBigWin)
            {
                yield return new WaitForSeconds(0.7f);
                // The ratio is worked out here because this class's GetRangedSound compares its
                // argument straight against _end; for example, a payout of 1000 on a bet of 40
                // gives 25.
                double winWager = _slotMachine._model._currentSpinResultSummary._totalPayout / _slotMachine._model._lastBetAmount;
                TryPlayRangedSound(_winSounds, winWager, true);
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    bool TryPlayRangedSound(GenericBigWinSounds.RangedSound[] sounds, double winWager, bool bigWin)
    {
        GenericBigWinSounds.RangedSound sound = GetRangedSound(sounds, winWager);
        if (sound != null)
        {
           AudioPlayer.instance.PlaySoundEffect(sound._clip);
            return true;
        }
        return false;
    }
    GenericBigWinSounds.RangedSound GetRangedSound(GenericBigWinSounds.RangedSound[] sounds, double winWager)
    {
        foreach (GenericBigWinSounds.RangedSound sound in sounds)
        {
            // The same first-match rule as in GenericBigWinSounds applies, so entries must run in
            // ascending _end order; a ratio past every bound with no -1 entry plays nothing.
            if (winWager < sound._end || sound._end == -1)
            {
                return sound;
            }
        }
        return null;
    }
}
