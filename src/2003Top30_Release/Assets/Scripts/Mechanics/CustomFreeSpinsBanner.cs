/*
 * Shows a big-win style banner announcing free spins when they start or are retriggered. Both
 * events go through ShowBanner. It picks one of four message templates by the retrigger flag and
 * the tournament style check, fills in the spin count, and passes the timings and rotator text to
 * BigWinText.
 */
using UnityEngine;

public class CustomFreeSpinsBanner : MonoBehaviour
{
    /// <summary>
    /// %FREE_SPINS% is replaced with the awarded count; 10 gives "10 FREE SPINS WON!".
    /// </summary>
    private const string _message = "%FREE_SPINS% FREE SPINS WON!";
    /// <summary>
    /// The sprite-tag variants are used when GuamStyleTournamentPoints returns true.
    /// </summary>
    private const string _messageGuam = "<sprite=0>%FREE_SPINS% DIAMOND SPINS!";
    private const string _rotatorText = "TAP TO START";

    private const string _messageFreeSpin = "+%FREE_SPINS% FREE SPINS!";
    private const string _messageFreeSpinGuam = "<sprite=0>+%FREE_SPINS% DIAMOND SPINS!";
    private const string _rotatorTextFreeSpin = "TAP TO CONTINUE";

    private const float _message1Time = 3f;
    private const float _message2Time = 3f;

    private SlotMachine _slotMachine;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnRetriggerFreeSpins += OnRetriggerFreeSpins;
    }

    void OnDestroy()
    {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnRetriggerFreeSpins -= OnRetriggerFreeSpins;
    }

    void OnStartFreeSpins(int numFreeSpins)
    {
        ShowBanner(numFreeSpins, false);
    }

    void OnRetriggerFreeSpins(int numFreeSpins)
    {
        ShowBanner(numFreeSpins, true);
    }

    void ShowBanner(int numFreeSpins, bool retrigger)
    {
        // No banner is shown while the machine is in the free-spins summary state.
        if (_slotMachine._state == SlotMachine.State.FreeSpinsSummary)
            return;
        
        // A zero award shows nothing.
        if (numFreeSpins != 0)
        {
            var guam = TournamentDataManager.instance.GuamStyleTournamentPoints();
            var msg = retrigger ? (guam ? _messageFreeSpinGuam : _messageFreeSpin) : (guam ? _messageGuam : _message);
            string customMessage = msg.Replace("%FREE_SPINS%", numFreeSpins.ToString());
            var message = new BigWinText.CustomBigWin.Message(customMessage);
            message._rotatorText = retrigger ? _rotatorTextFreeSpin : _rotatorText;
            message._source = BigWinText.CustomBigWin.Message.Source.FreeSpinsStart;
            message._message1Time = _message1Time;
            message._message2Time = _message2Time;
            BigWinText.instance.ShowCustomBanner(message, 2.5f);
        }
    }
}
