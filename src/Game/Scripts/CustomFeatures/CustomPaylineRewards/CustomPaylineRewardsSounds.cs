/*
 * Plays a sound when the reels stop blocking, if CustomPaylineRewards triggered on that spin, and
 * then waits two seconds inside the coroutine the event runs. Awake looks up the mechanic on the
 * model and subscribes to the event; OnDestroy unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomPaylineRewardsSounds : MonoBehaviour
{
    public FCSoundClip _sound;
    
    private CustomPaylineRewards _customPaylineRewards;
    private SlotMachine _slotMachine;
    
    private void Awake()
    {
        _slotMachine = SlotMachine.instance;

        _customPaylineRewards = _slotMachine._model.GetCustomMechanics<CustomPaylineRewards>();

        if (_customPaylineRewards == null)
        {
            FC.Debug.LogError("CustomPaylineRewards mechanics not found.");
        }

        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
    }

    private void OnDestroy()
    {
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
    }
    
    private IEnumerator OnReelsStopBlocking()
    {
        // Without the mechanic, the coroutine ends at once and adds no delay.
        if (_customPaylineRewards == null)
        {
            yield break;
        }

        if (_sound._audioClip != null && _customPaylineRewards._triggered)
        {
            AudioPlayer.instance.PlaySoundEffect(_sound, 0.5f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
            
            yield return new WaitForSeconds(2f);
        }
    }
}
