/*
 * Plays a sound just before the reels spin: the spin sound when the spin button was the last
 * pressed, otherwise the max-bet sound. If the max-bet sound has no clip at Awake, the spin sound
 * stands in; a sound with no clip is skipped.
 */
using UnityEngine;

public class CustomSlotMachineButtonSound : MonoBehaviour
{
    public FCSoundClip _maxBetSound;
    public FCSoundClip _spinSound;

    SlotMachine _sm;

    void Awake()
    {
        _sm = SlotMachine.instance;
        _sm.OnBeforeSpinReels += OnBeforeSpinReels;

        if (_maxBetSound._audioClip == null)
        {
            _maxBetSound = _spinSound;
        }
    }

    void OnBeforeSpinReels()
    {
        bool isSpin = _sm._uiManagerSlotMachine._latestButtonPressed == _sm._uiManagerSlotMachine._spinButton;
        var sound = isSpin ? _spinSound : _maxBetSound;

        if (sound._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(sound, soundGroup: AudioPlayer.SoundGroup.Important);
        }
    }
}
