/*
 * Plays one of an ordered set of click sounds when a bet button is pressed, choosing the clip from
 * the bet index the press is expected to lead to. Awake adds a PointerDown entry to the object's
 * EventTrigger. OnPointerDown predicts that index from the model's current index, maps it onto the
 * clip array and plays the chosen clip. No sound plays while the machine is spinning or free
 * spinning.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CustomBetButtonSounds : MonoBehaviour
{
    public bool _decreasing;
    public FCSoundClip[] _clickSounds;
    public bool _cycling = true;
    
    private SlotMachine _sm;
    
    void Awake()
    {
        _sm = SlotMachine.instance;
        EventTrigger evT = GetComponent<EventTrigger>();

        if (evT == null)
        {
            evT = gameObject.AddComponent<EventTrigger>();
        }
        AddEventTrigger(evT, OnPointerDown, EventTriggerType.PointerDown);
    }

    void OnPointerDown(PointerEventData eventData)
    {
        if (_clickSounds.Length == 0)
        {
            return;
        }

        if (_sm._isSpinning)
        {
            return;
        }

        if (_sm._model._isFreeSpinning)
        {
            return;
        }
        
        int newIndex = _sm._model._currentBetAmountIndex;

        // At max bet, a cycling button predicts a wrap to index 0, and a non-cycling decreasing
        // button predicts one step down. A non-cycling increasing button stays at max.
        if (_sm._model.IsMaxBetIndex())
        {
            // this different behavior for when we reach the max bet

            if (_cycling)
            {
                newIndex = 0;
            }
            else if (_decreasing) //special case to be able to improve negative feedback in custom theme with a short bet range, we need the feedback to start later on
            {
                newIndex--;
            }
        }
        else
        {
            newIndex = _sm._model._currentBetAmountIndex + (_decreasing ? -1 : 1);

            if (newIndex < 0)
            {
                newIndex = 0;
            }
        }

        // With more bet amounts than clips, the clips cover the top of the bet range. For 10
        // amounts and 6 clips, diff is 4: predicted index 7 maps to clip 3, and indices 0-4 all
        // map to clip 0.
        if (_sm._model._betAmounts.Length > _clickSounds.Length)
        {
            int diff = _sm._model._betAmounts.Length - _clickSounds.Length;

            if (newIndex < diff)
            {
                newIndex = 0;
            }
            else
            {
                newIndex -= diff;
            }
        }

        if (newIndex >= _clickSounds.Length)
        {
            newIndex = _clickSounds.Length - 1;
        }

        if (newIndex >= 0 && newIndex < _clickSounds.Length)
        {
            // A predicted index equal to the last bet index always plays the final clip.
            if (newIndex == _sm._model._betAmounts.Length - 1)
            {
                AudioPlayer.instance.PlaySoundEffect(_clickSounds[_clickSounds.Length - 1]);//old behavior where it starts to decrease later on 
            }
            else
            {
                AudioPlayer.instance.PlaySoundEffect(_clickSounds[newIndex]);
            }
        }
    }

    /// <summary>
    /// Wraps the typed action because EventTrigger passes BaseEventData; the cast assumes the entry
    /// receives pointer events.
    /// </summary>
    private void AddEventTrigger(EventTrigger evT, UnityAction<PointerEventData> action, EventTriggerType triggerType)
    {
        EventTrigger.TriggerEvent ter = new EventTrigger.TriggerEvent();
        ter.AddListener((eventData) => {
            action.Invoke((PointerEventData)eventData);
        });
        EventTrigger.Entry entry = new EventTrigger.Entry()
        {
            callback = ter,
            eventID = triggerType
        };
        evT.triggers.Add(entry);
    }
}
