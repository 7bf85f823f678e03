/*
 * A pickable option with an id and a multiplier. Clicks reach OnClick only while StartPick has
 * armed it, and each accepted click disarms it, so one arming yields at most one event.
 */
using System;

using UnityEngine;

public class OptionPickScreenButton : MonoBehaviour
{
    public string _pickOptionId;
    public FreeSpinsWithMultipliers.Multipliers _multiplier;
    private bool _readyForPicking;

    public event Action<OptionPickScreenButton> OnClick;

    public void OnClickEvent()
    {
        if (!_readyForPicking)
            return;

        _readyForPicking = false;

        if (OnClick != null)
            OnClick(this);
    }

    public void StartPick()
    {
        _readyForPicking = true;
    }

    public void EndPick()
    {
        _readyForPicking = false;
    }
}
