/*
 * Holds the debug panel's text fields, which OptionsScreen adopts in Awake, and forwards each
 * debug button's method name to OptionsScreen.instance through SendMessage.
 */
using UnityEngine;

public class OptionsScreenDebugButtons : MonoBehaviour
{
    public TextBoxProxy _cudlr;
    public TextBoxProxy _server;
    public TextBoxProxy _reelEdit;
    public TextBoxProxy _pdcv;
    public TextBoxProxy _latestBoard;
    public TextBoxProxy _freeIap;
    public TextBoxProxy _toggleDynTuningMsg;

    public void DebugButtonPressed(string call)
    {
        OptionsScreen.instance.SendMessage(call);
    }
}
