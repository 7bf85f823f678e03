/*
 * Moves shared top-bar widgets (credit balance, experience display, options button) between
 * placeholder transforms for the lobby and the slot machine as the game switches screens. Awake
 * gathers the placeholder transforms from both lobby bars and the slot machine UI and pairs each
 * widget with the ones named "slot-<name>-slotmachine" and "slot-<name>-lobby". On each switch the
 * widgets are reparented, the options button's "-lobby" and "-slotmachine" children are toggled,
 * the VIP button shows only in the lobby, and every CustomGameStateObjects gets the new state.
 * Update also runs the lobby setup when Brain._fullyLoaded turns true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomUILayout : MonoBehaviour
{
    Transform _vipButton;
    RectTransform _optionsButton;
    tk2dFcButtonWrapper _backButton;
    RectTransform _expManager;
    
    CreditBalance _balance;

    /// <summary>
    /// A placeholder pair for one widget; isValid goes false once either placeholder is missing or
    /// a placement fails, and never goes back, so that widget is not moved again.
    /// </summary>
    [Serializable]
    public class Slot
    {
        public RectTransform _slotMachine;
        public RectTransform _lobby;
        public bool isValid = true;
    }

    Slot _slotCreditBalance = new();
    Slot _slotExpManager = new();
    Slot _slotOptions = new();
    Slot _slotJackpot = new();

    List<Transform> _slots = new List<Transform>();

    void Awake()
    {
        SlotMachine.instance.OnEarlyLoad += OnEnterSlotMachine;
        UiManager.instance._onLobbyShow += OnEnterLobby;

        _slots.AddRange(LobbyTopBar.instance._uiSlots);
        _slots.AddRange(LobbyBottomBar.instance._uiSlots);
        _slots.AddRange(SlotMachine.instance._uiManagerSlotMachine._uiSlots);

        // For example, "credit_balance" looks for "slot-credit_balance-slotmachine" and
        // "slot-credit_balance-lobby" among the gathered transforms.
        LinkSlot(_slotCreditBalance, "credit_balance");
        LinkSlot(_slotExpManager, "exp_manager");
        LinkSlot(_slotJackpot, "jackpot");
        LinkSlot(_slotOptions, "options");

        _vipButton = LobbyTopBar.instance._vipButton;
        _optionsButton = LobbyTopBar.instance._optionsButton as RectTransform;
        _backButton = LobbyTopBar.instance._backButton;
        _expManager = ExpManager.instance.transform as RectTransform;
        
        _balance = LobbyTopBar.instance._creditBalance;
    }

    bool _prevFullLoaded;

    void Update()
    {
        // Fires on the frame the flag turns from false to true, including the very first Update if
        // it is already true then.
        if (!_prevFullLoaded && Brain._fullyLoaded)
        {
            OnEnterLobby();
        }

        _prevFullLoaded = Brain._fullyLoaded;
    }

    void OnEnterLobby()
    {
        if (_vipButton != null)
        {
            _vipButton.gameObject.SetActive(true);
        }

        _balance.OnReParent();

        // Balance and experience display are stretched to fill their placeholder; the options
        // button keeps its own anchors and size and is only placed on its anchor point.
        PlaceInSlot(_slotCreditBalance, _balance, false, true);
        PlaceInSlot(_slotExpManager, _expManager, false, true);
        PlaceInSlot(_slotOptions, _optionsButton, false, false);

        ExpManager.instance.OnReParent();

        StyleObject(_optionsButton, false);

        var objects = FindObjectsOfType<CustomGameStateObjects>();
        foreach (var obj in objects)
        {
            obj.SetState(CustomGameStateObjects.TargetState.Lobby);
        }
    }

    void OnEnterSlotMachine()
    {
        if (_vipButton != null)
        {
            _vipButton.gameObject.SetActive(false);
        }

        _balance.OnReParent();

        PlaceInSlot(_slotCreditBalance, _balance, true, true);
        PlaceInSlot(_slotExpManager, _expManager, true, true);
        PlaceInSlot(_slotOptions, _optionsButton, true, false);

        ExpManager.instance.OnReParent();

        StyleObject(_optionsButton, true);

        var objects = FindObjectsOfType<CustomGameStateObjects>();
        foreach (var obj in objects)
        {
            obj.SetState(CustomGameStateObjects.TargetState.SlotMachine);
        }
    }

    void LinkSlot(Slot slot, string comp)
    {
        // Find takes the first match by name; a match that is a plain Transform casts to null and
        // marks the slot invalid.
        slot._slotMachine = _slots.Find(a => a.name == "slot-" + comp + "-slotmachine") as RectTransform;
        slot._lobby = _slots.Find(a => a.name == "slot-" + comp + "-lobby") as RectTransform;

        if (slot._slotMachine == null)
        {
            slot.isValid = false;
        }
        if (slot._lobby == null)
        {
            slot.isValid = false;
        }
    }

    void PlaceInSlot(Slot slot, MonoBehaviour component, bool inSlotMachine, bool updateAnchors)
    {
        PlaceInSlot(slot, component.transform as RectTransform, inSlotMachine, updateAnchors);
    }

    void PlaceInSlot(Slot slot, RectTransform src, bool inSlotMachine, bool updateAnchors)
    {
        RectTransform parent = inSlotMachine ? slot._slotMachine : slot._lobby;

        // A missing widget or placeholder marks the slot invalid, so it is skipped on every later
        // switch as well.
        if (src == null || parent == null)
        {
            slot.isValid = false;
            return; 
        }

        if (!slot.isValid)
        {
            return;
        }

        src.SetParent(parent);
        src.anchoredPosition = new Vector2(0, 0);

        if (updateAnchors)
        {
            // Anchors spanning 0 to 1 with zero offsets make the widget fill its new parent
            // exactly.
            src.anchorMin = Vector2.zero;
            src.anchorMax = Vector2.one;
            src.offsetMin = Vector2.zero;
            src.offsetMax = Vector2.zero;
        }
    }

    void StyleObject(MonoBehaviour component, bool inSlotMachine)
    {
        StyleObject(component.transform, inSlotMachine);
    }

    void StyleObject(Transform tr, bool inSlotMachine)
    {
        if (tr == null)
        {
            return;
        }

        // Children whose names end in neither suffix are left as they are.
        for (int i = 0; i < tr.childCount; i++)
        {
            Transform child = tr.GetChild(i);

            if (child.name.EndsWith("-lobby"))
            {
                child.gameObject.SetActive(!inSlotMachine);
            }
            if (child.name.EndsWith("-slotmachine"))
            {
                child.gameObject.SetActive(inSlotMachine);
            }
        }
    }
}
