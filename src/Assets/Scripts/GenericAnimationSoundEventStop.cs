/*
 * Fades out the current sound of a GenericAnimationSoundEvent on the same object over 0.2 seconds
 * when the slot machine raises its early-load event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GenericAnimationSoundEventStop : MonoBehaviour {

    GenericAnimationSoundEvent _event = null;

    /// <summary>
    /// Runs as a coroutine, waiting one frame at a time until the SlotMachine singleton exists
    /// before it subscribes.
    /// </summary>
    IEnumerator Start() { 
        while (SlotMachine.instance == null) {
            yield return null;
        }

        SlotMachine.instance.OnEarlyLoad += OnEnterSlotMachine;

        _event = GetComponent<GenericAnimationSoundEvent>();
    }

    void OnEnterSlotMachine() {
        if (_event != null && _event._soundSource != null) { 
            AudioPlayer.instance.FadeAudioSource(_event._soundSource, 0.2f, 0f, 0f, false);
        }
    }

}
