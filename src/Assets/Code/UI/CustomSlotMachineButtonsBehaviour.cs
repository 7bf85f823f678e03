/*
 * Coordinates highlighting and blinking across the slot machine's buttons in answer to slot
 * machine events. Awake subscribes to the machine's load, spin, payout and free-spins-summary
 * events and to the paytable closing, then finds each button's CustomSlotMachineButton and listens
 * to its clicks. A spin dims the buttons; a payout either relights them at once when nothing is
 * won, or blinks spin and max bet while a timer matched to the credit count-up runs, after which
 * they relight. Update keeps the spin button pressed and blinking for as long as auto-spin lasts.
 */
using UnityEngine;

public class CustomSlotMachineButtonsBehaviour : MonoBehaviour
{
    /// <summary>
    /// The buy button blinks when the balance covers fewer than this many bets.
    /// </summary>
    const int _BUY_BUTTON_BLINK_WAGER = 10;

    const float _BUY_BUTTON_ON_TIME = 1.5f;
    const float _BUY_BUTTON_OFF_TIME = 0.5f;

    const float _SPIN_BUTTON_AUTOSPIN_ON_TIME = 1f;
    const float _SPIN_BUTTON_AUTOSPIN_OFF_TIME = 1f;

    const float _SPIN_BUTTONS_ON_TIME = 0.4f;
    const float _SPIN_BUTTONS_OFF_TIME = 0.6f;

    CustomSlotMachineButton _spin;
    CustomSlotMachineButton _maxBet;
    CustomSlotMachineButton _buyCoins;
    CustomSlotMachineButton _payTable;
    CustomSlotMachineButton _betCycle;
    CustomSlotMachineButton _betPlus;
    CustomSlotMachineButton _betMinus;

    SlotMachine _slotMachine;

    /// <summary>
    /// True from a winning payout until the count-up time passes or a button click cuts it short.
    /// </summary>
    bool _winCountUp;
    float _winCountUpTime;
    float _winCountUpTimeTotal;

    bool _prevAutoSpin;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnEarlyLoad += OnEnterSlotMachine;
        _slotMachine.OnSpinStarted += OnSpinStarted;
        _slotMachine.OnReelsStopped += OnReelsStopped;
        _slotMachine.OnPayout += OnPayout;
        _slotMachine.OnBeforeFreeSpinsSummary += OnBeforeFreeSpinsSummary;
        
        UiManager.instance._onPaytableClosed += OnCloseHelpScreen;

        var sm = SlotMachine.instance._uiManagerSlotMachine;
        SetupButton(out _spin, sm._spinButton);
        SetupButton(out _maxBet, sm._maxBet);
        SetupButton(out _buyCoins, sm._buyCredits);
        SetupButton(out _payTable, sm._payTable);
        SetupButton(out _betCycle, sm._betCycle);
        SetupButton(out _betPlus, sm._betPlus);
        SetupButton(out _betMinus, sm._betMinus);
    }

    /// <summary>
    /// A null wrapper, or one without the component, leaves the field null; every later use checks
    /// for that.
    /// </summary>
    void SetupButton(out CustomSlotMachineButton customButton, tk2dFcButtonWrapper uiButton)
    {
        if (uiButton == null)
        {
            customButton = null;
            return;
        }

        customButton = uiButton.GetComponent<CustomSlotMachineButton>();

        if (customButton != null)
        {
            customButton.OnClick += ButtonClicked;
        }
    }

    void Update()
    {
        if (_winCountUp)
        {
            _winCountUpTime += Time.deltaTime;
            
            if (_winCountUpTime >= _winCountUpTimeTotal)
            {
                _winCountUp = false;

                if (_slotMachine._state == SlotMachine.State.HandlingResults) // May have been changed by clicking with mouse
                {
                    // Leaves the buy button alone so a blinking buy button keeps blinking; it is
                    // only lit here when not blinking.
                    SetAll(true, false);
                    
                    if (_buyCoins != null && !_buyCoins._blinking)
                    {
                        _buyCoins.SetHighlighted(true);
                    }
                }
            }
        }

        if (_spin != null)
        {
            // Runs every frame: StartBlinking only changes timings after its first call, so the
            // blink keeps cycling; when auto-spin ends, clearing the override each frame also
            // keeps the overlay hidden.
            if (_slotMachine._isAutoSpinning)
            {
                _spin.SetPressedOverride(true);
        
                _spin.StartBlinking(_SPIN_BUTTON_AUTOSPIN_ON_TIME, _SPIN_BUTTON_AUTOSPIN_OFF_TIME);
            }
            else
            {
                _spin.SetPressedOverride(false);
            }
        }
    }

    void OnEnterSlotMachine()
    {
        // Entering the machine lights every button, or none, according to the lights setting.
        SetAll(GameSettings.instance._isLights);
    }

    void OnCloseHelpScreen()
    {
        SetAll(true);
        
        if (_buyCoins != null && DoBlinkBuyButton())
        {
            _buyCoins.StartBlinking(_BUY_BUTTON_ON_TIME, _BUY_BUTTON_OFF_TIME);
        }
    }

    void OnSpinStarted()
    {
        // Dims every button, including buy, and ends any blinking on them.
        SetAll(false);

        if (_spin != null)
        {
            // Spin stays lit only during free spins with spins still left.
            if (_slotMachine._totalFreeSpins > 0 && _slotMachine._model._isFreeSpinning) // Free spins left
            {
                _spin.SetHighlighted(true);
            }
            else
            {
                _spin.SetHighlighted(false);
            }
        }
    }

    void OnReelsStopped()
    {
        
    }

    void OnPayout()
    {
        PayoutAnimation(_slotMachine._model._currentSpinResultSummary._totalPayout);
    }

    void OnBeforeFreeSpinsSummary(double po)
    {
        PayoutAnimation(po);
    }

    void PayoutAnimation(double totalPayout)
    {
        // buttons *must* be highlighted in this method, since referencing the totalPayout in the Update() above
        // (i.e. keeping _winCountUp true until the bottom bar text has stopped counting)
        // will not take in to account "free" paylines that don't cost bets to play
        
        if (totalPayout <= 0)
        {
            // No win: buttons relight at once, except buy, which then blinks when credits are low
            // and is lit otherwise.
            SetAll(true, false);
            
            if (_buyCoins != null && DoBlinkBuyButton())
            {
                _buyCoins.StartBlinking(_BUY_BUTTON_ON_TIME, _BUY_BUTTON_OFF_TIME);
            }
            else if (_buyCoins != null)
            {
                _buyCoins.SetHighlighted(true);
            }
        }
        else
        {
            if (_spin != null)
            {
                _spin.StartBlinking(_SPIN_BUTTONS_ON_TIME, _SPIN_BUTTONS_OFF_TIME);
            }
            if (_maxBet != null)
            {
                _maxBet.StartBlinking(_SPIN_BUTTONS_ON_TIME, _SPIN_BUTTONS_OFF_TIME);
            }
            
            // The timer length comes from the credit count-up time for this payout, so the buttons
            // relight when the count-up would end.
            _winCountUp = true;
            _winCountUpTime = 0;
            _winCountUpTimeTotal = CreditBalance.AnimationTimeForWinAmountSpew((double) totalPayout);
        }
    }

    void ButtonClicked(CustomSlotMachineButton btn)
    {
        // Stop winCountUp animation
        if (_winCountUp)
        {
            // A click during the count-up stops it on the machine and relights the buttons just as
            // Update does when the timer ends.
            _winCountUp = false;
            
            _slotMachine.StopCountUp();

            if (_slotMachine._state == SlotMachine.State.HandlingResults) // May have been changed by clicking with mouse
            {
                SetAll(true, false);
                    
                if (_buyCoins != null && !_buyCoins._blinking)
                {
                    _buyCoins.SetHighlighted(true);
                }
            }
        }

        // Disable spin button highlight
        if (btn == _spin)
        {
            // Ignored during auto-spin, since the spin button then carries the pressed override.
            btn.SetHighlighted(false);
        }
    }

    /// <summary>
    /// With effectBuyButton false the buy button and its blinking are untouched; buttons with the
    /// pressed override ignore the call.
    /// </summary>
    void SetAll(bool val, bool effectBuyButton = true)
    {
        if (_spin != null)
        {
            _spin.SetHighlighted(val);
        }
        if (_maxBet != null)
        {
            _maxBet.SetHighlighted(val);
        }
        if (_payTable != null)
        {
            _payTable.SetHighlighted(val);
        }
        if (_betCycle != null)
        {
            _betCycle.SetHighlighted(val);
        }
        if (_betPlus != null)
        {
            _betPlus.SetHighlighted(val);
        }
        if (_betMinus != null)
        {
            _betMinus.SetHighlighted(val);
        }
        if (effectBuyButton && _buyCoins != null)
        {
            _buyCoins.SetHighlighted(val);
        }
    }

    bool DoBlinkBuyButton()
    {
        // Example: 450 credits with a bet of 50 is 9 wagers, under 10, so it blinks; 500 credits
        // gives 10 and no blink. A bet of zero or less skips the division and blinks.
        var betAmount = _slotMachine._model.GetBetAmount();

        if (betAmount > 0)
        {
            var wagerCount = (double)CreditBalance.instanceTotalCredits._actualCredits / betAmount;
            var blink =  wagerCount < _BUY_BUTTON_BLINK_WAGER;

            return blink;
        }

        return true;
    }
}
