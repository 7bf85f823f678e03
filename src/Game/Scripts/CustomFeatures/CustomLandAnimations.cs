/*
 * Filters and adjusts symbol land animations, but only when this object also carries a
 * SymbolLandAnimationContainer. Awake hooks two callbacks on the SymbolLandAnimation singleton,
 * and OnDestroy removes them. The filter suppresses land animations for the CustomSymbolFreeSpins
 * symbol unless that mechanic has triggered, holds the position, and the symbol is at tall
 * position 0. The creation hook copies an attached tall symbol's mask id onto the new animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomLandAnimations : MonoBehaviour
{
    private SlotMachine _slotMachine;
    private bool _hasSymbolLandAnimations;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        // Cached so that OnDestroy unsubscribes only when Awake actually subscribed.
        _hasSymbolLandAnimations = GetComponent<SymbolLandAnimationContainer>() != null;

        if (_hasSymbolLandAnimations)
        {
            SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol += ShouldPlayAnimationForSymbol;
            SymbolLandAnimation.instance.OnAnimationCreated += OnAnimationCreated;
        }
    }

    private void OnDestroy()
    {
        if (_hasSymbolLandAnimations)
        {
            SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol -= ShouldPlayAnimationForSymbol;
            SymbolLandAnimation.instance.OnAnimationCreated -= OnAnimationCreated;
        }
    }

    private bool ShouldPlayAnimationForSymbol(int reelId, int col)
    {
        CustomSymbolFreeSpins custom = _slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();

        if (custom == null)
        {
            return true;
        }

        // The callback's column is offset by EXTRA_SYMBOLS_TOP to match the row indexing that
        // GetSymbolForPosition uses; for example, col 0 becomes row EXTRA_SYMBOLS_TOP.
        SlotReelSymbol symbol = _slotMachine.GetSymbolForPosition(reelId, col + SlotReelModel.EXTRA_SYMBOLS_TOP);

        if (symbol._symbolValue == custom._symbol)
        {
            // The _tallPos == 0 check lets only one segment of a tall symbol pass, so a tall
            // symbol does not animate once per segment.
            return custom._triggered && custom.ContainsSymbol(reelId, col) && symbol._tallPos == 0;
        }

        return true;
    }

    private void OnAnimationCreated(SymbolLandAnimator anim, SlotReelSymbol sym)
    {
        MaskedAnimation mask = anim.GetComponent<MaskedAnimation>();

        // Only symbols attached to a tall symbol get their mask id changed; other animators keep
        // whatever mask they were created with.
        if (mask != null && sym._attachedTallSymbol != null)
        {
            SymbolAnimation symAnim = sym._attachedTallSymbol.GetComponentInChildren<SymbolAnimation>();

            if (symAnim != null)
            {
                mask.SetMaskId(symAnim._maskId);
            }
        }
    }
}
