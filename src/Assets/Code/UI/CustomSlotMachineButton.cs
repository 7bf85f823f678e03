/*
 * Drives a Unity UI Button's sprite, an optional fading overlay and an optional toggle object from
 * its pressed, highlighted and blinking state, and forwards clicks through OnClick. Awake takes
 * the target image's starting sprite as the normal sprite, hooks pointer down and up through an
 * EventTrigger, and checks whether the auto-spin sprite set is complete. Each Update advances the
 * blink timer, fades the overlay while the pressed override is on, then picks the sprite for the
 * current state, using the auto-spin set while the slot machine auto-spins. While the override is
 * on, SetHighlighted is ignored and presses leave the highlight alone.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

[RequireComponent(typeof(Button))]
public class CustomSlotMachineButton : MonoBehaviour
{
    /// <summary>
    /// The Image whose sprite is swapped every frame; whatever sprite it holds at Awake becomes the
    /// normal sprite.
    /// </summary>
    public Image _targetGraphic;

    public Sprite _pressedSprite;
    public Sprite _disabledSprite;
    public Sprite _disabledPressedSprite;

    public Sprite _normalSpriteAutoSpin;
    public Sprite _pressedSpriteAutoSpin;
    public Sprite _disabledSpriteAutoSpin;
    public Sprite _disabledPressedSpriteAutoSpin;

    public FCSoundClip[] _clickSounds;

    public GameObject _toggleObject;

    /// <summary>
    /// Optional overlay image; it is only changed while blinking with the pressed override on,
    /// where it fades out over 0.2 seconds after each blink flip.
    /// </summary>
    public Image _smoothTransition;

    /// <summary>
    /// When set, a pointer press clears the highlight, unless the pressed override is on.
    /// </summary>
    public bool _stopHighlightOnPress;

    Sprite _normalSprite;
    /// <summary>
    /// True only when all four auto-spin sprites are assigned; with any missing, the normal set is
    /// used even while auto-spinning.
    /// </summary>
    bool _useAutoSpinsSprites;

    bool _pressed;
    /// <summary>
    /// Set by a controller to make the button look pressed whatever the pointer does; _pressed only
    /// follows pointer down and up.
    /// </summary>
    bool _pressedOverride;

    /// <summary>
    /// Step 1 is the lit phase, timed against _onTime; step 0 is the dark phase, timed against
    /// _offTime. _blinkTime counts seconds in the current phase.
    /// </summary>
    int _blinkStep;
    float _blinkTime;
    float _onTime;
    float _offTime;

    public event Action<CustomSlotMachineButton> OnClick;

    public bool _blinking { get; private set; }
    public bool _highlighted { get; private set; }

    public Button _button { get; private set; }

    void Awake()
    {
        // Buttons start lit until a controller changes them.
        _highlighted = true;
        
        if (_targetGraphic != null)
        {
            _normalSprite = _targetGraphic.sprite;
        }

        if (_smoothTransition != null)
        {
            _smoothTransition.sprite = _normalSprite;
        }
        
        _button = GetComponent<Button>();

        if (_button != null)
        {
            _button.onClick.AddListener(() =>
            {
                // Forward event to CustomSlotMachineButtonsBehaviour
                if (OnClick != null)
                {
                    OnClick(this);
                }
            });
        }

        // An existing EventTrigger is reused and its entries kept; the two new entries are
        // appended.
        EventTrigger eventTrigger = GetComponent<EventTrigger>();

        if (eventTrigger == null)
        {
            eventTrigger = gameObject.AddComponent<EventTrigger>();
        }

        AddEventTrigger(eventTrigger, OnPointerDown, EventTriggerType.PointerDown);
        AddEventTrigger(eventTrigger, OnPointerUp, EventTriggerType.PointerUp);

        _useAutoSpinsSprites =
            _normalSpriteAutoSpin != null &&
            _pressedSpriteAutoSpin != null &&
            _disabledSpriteAutoSpin != null &&
            _disabledPressedSpriteAutoSpin != null;
    }

    void Update()
    {
        // Code for letting the background light pop up

        if (_smoothTransition != null)
        {
            if (_blinking)
            {
                _blinkTime += Time.deltaTime;

                // Example: StartBlinking(0.4, 0.6) gives 0.4 seconds lit, then 0.6 seconds dark,
                // repeating.
                float blinkTimeToCompare = _blinkStep == 1 ? _onTime : _offTime;

                if (_blinkTime >= blinkTimeToCompare)
                {
                    // Resetting to zero drops the frame's overshoot, so each phase lasts its set
                    // time rounded up to a whole frame.
                    _blinkTime = 0;
                    _blinkStep = _blinkStep == 1 ? 0 : 1;
                    _highlighted = _blinkStep == 1;
                }

                // After a flip, the overlay shows the look of the phase just left at alpha 1 -
                // t/0.2, so at 0.05 seconds alpha is 0.75, and from 0.2 seconds on it is hidden.
                if (_pressedOverride)
                {
                    if (_highlighted)
                    {
                        if (_blinkTime < 0.2f)
                        {
                            _smoothTransition.sprite = _disabledPressedSprite;
                            _smoothTransition.color = new Color(1, 1, 1, 1 - (_blinkTime / 0.2f));
                        }
                        else
                        {
                            _smoothTransition.color = new Color(1, 1, 1, 0);
                        }
                    }
                    else
                    {
                        if (_blinkTime < 0.2f)
                        {
                            _smoothTransition.sprite = _pressedSprite;
                            _smoothTransition.color = new Color(1, 1, 1, 1 - (_blinkTime / 0.2f));
                        }
                        else
                        {
                            _smoothTransition.color = new Color(1, 1, 1, 0);
                        }
                    }
                }
            }
        }

        // Pressed looks win over unpressed ones; within each, highlighted picks the normal or
        // pressed sprite and unhighlighted the disabled variant.
        if (_pressed || _pressedOverride)
        {
            SetSprite(_useAutoSpinsSprites && SlotMachine.instance._isAutoSpinning ? _highlighted ? _pressedSpriteAutoSpin : _disabledPressedSpriteAutoSpin : _highlighted ? _pressedSprite : _disabledPressedSprite);
        }
        else
        {
            SetSprite(_useAutoSpinsSprites && SlotMachine.instance._isAutoSpinning ? _highlighted ? _normalSpriteAutoSpin : _disabledSpriteAutoSpin : _highlighted ? _normalSprite : _disabledSprite);
        }

        if (_toggleObject != null)
        {
            _toggleObject.SetActive(_highlighted);
        }
    }

    void OnPointerDown(PointerEventData eventData)
    {
        _pressed = true;

        if (!_pressedOverride && _stopHighlightOnPress)
        {
            _highlighted = false;
        }

        // The click sound plays on pointer down, so it plays even when the release lands off the
        // button and no click follows.
        PlayClickSound();
    }
    
    void OnPointerUp(PointerEventData eventData)
    {
        _pressed = false;
    }

    void AddEventTrigger(EventTrigger eventTrigger, UnityAction<PointerEventData> action, EventTriggerType triggerType)
    {
        EventTrigger.TriggerEvent triggerEvent = new();
        // The EventTrigger hands over BaseEventData; the cast holds because only pointer down and
        // up entries are added here.
        triggerEvent.AddListener((eventData) => action((PointerEventData) eventData));
        
        var entry = new EventTrigger.Entry
        {
            callback = triggerEvent,
            eventID = triggerType
        };
        
        eventTrigger.triggers.Add(entry);
    }

    /// <summary>
    /// Turning the override off hides the overlay at once so no half-faded sprite stays on screen.
    /// </summary>
    public void SetPressedOverride(bool val)
    {
        _pressedOverride = val;

        if (!val)
        {
            if (_smoothTransition != null)
            {
                _smoothTransition.color = new Color(1, 1, 1, 0);
            }
        }
    }

    /// <summary>
    /// Ignored while the override is on; otherwise it also ends blinking, so a later StartBlinking
    /// restarts in the lit phase.
    /// </summary>
    public void SetHighlighted(bool val)
    {
        if (!_pressedOverride)
        {
            _highlighted = val;
            _blinking = false;
        }
    }

    /// <summary>
    /// Only a fresh start resets the phase; calling again while blinking, as happens every frame
    /// during auto-spin, just updates the durations.
    /// </summary>
    public void StartBlinking(float on, float off)
    {
        if (!_blinking)
        {
            _highlighted = true;
            _blinkStep = 1;
            _blinkTime = 0;
        }

        _onTime = on;
        _offTime = off;
        _blinking = true;
    }

    /// <summary>
    /// The current highlight is kept as it was at the moment blinking stops.
    /// </summary>
    public void StopBlinking()
    {
        _blinking = false;
    }

    void SetSprite(Sprite newSprite)
    {
        // Skips reassigning an identical sprite, which Update would otherwise do every frame.
        if (_targetGraphic != null && _targetGraphic.sprite != newSprite)
        {
            _targetGraphic.sprite = newSprite;
        }
    }

    void PlayClickSound()
    {
        // An empty array plays nothing.
        if (_clickSounds.Length > 0)
        {
            AudioPlayer.instance.PlayRandomSoundEffect(_clickSounds);
        }
    }
}
