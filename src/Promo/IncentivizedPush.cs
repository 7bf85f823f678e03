/*
 * Asks the player to allow push notifications and registers the device once they agree. The static
 * constructor registers right away. GotTuningData clears the registered flag, then either
 * registers again or, once the slot machine exists, subscribes to big-win events. The window's Yes
 * and No buttons start coroutines that wait until the persisted log exists, record the answer and,
 * for Yes, register. _registeredForPush guards RegisterForPush so registration runs once until the
 * flag is cleared.
 */
using System;
using ZENLANIX;
using UnityEngine;
using System.Collections;

public static class IncentivizedPush
{
    private static int _incPushVariant = -1;
    private static bool _registeredForPush = false;
    public enum IncentivizedPushStatus
    {
        HaventSeen = 0,
        Yes = 1,
        No = 2,
    }

    static IncentivizedPush()
    {
        RegisterForPush();
    }

    private static void GotTuningData(TuningData tuning)
    {
        _incPushVariant = 0;

        PersistedDataLog log = PersistedDataLog.GetLog();
        FC.Debug.Log(string.Format("RegisterForPush.GotTuningData: _incPushVariant({0}) incPuStatus({1})", _incPushVariant, log.incPuStatus));

        // Clearing the flag lets the RegisterForPush below run even though the static constructor
        // already ran it.
        _registeredForPush = false;
        // Players who already said yes, or any variant below 1, go straight to registration and
        // skip the big-win prompt.
        if (log.incPuStatus == IncentivizedPushStatus.Yes || _incPushVariant < 1)
        {
            RegisterForPush();
            return;
        }

        if (SlotMachine.instance == null)
        {
            UiManager.instance.StartCoroutine(WaitForSlotMachine());
            return;
        }

        GotSlotMachine();
    }

    private static IEnumerator WaitForSlotMachine()
    {
        // Checks for the slot machine once every three frames.
        while (SlotMachine.instance == null)
        {
            yield return 1;
            yield return 1;
            yield return 1;
        }

        GotSlotMachine();
    }

    private static void GotSlotMachine()
    {
        if (_registeredForPush)
        {
            return;
        }
        //We wait to either monitor big wins to popup, or check if we should trigger when the slot machine is ready.  
        Brain.instance._slotMachineModel._onSlotMachineWinBig -= OnBigWin;
        Brain.instance._slotMachineModel._onSlotMachineWinBig += OnBigWin;

        if (TryShow(false, false))
        {
            PromoManager.instance.TryShowingLobbyPopUps(false);
        } 
    }

    private static void OnBigWin(int cnt)
    {
        TryShow(true);
    }

    public static bool TryShow(bool fromBigWin, bool reallyShow = true)
    {
        return false;
    }


    private static IEnumerator ShowIncentivizedPushWindowCor()
    {
        yield return new WaitForSeconds(3);
        UiManager.instance.ShowIncentivizedPushWindow();
    }

    internal static void Show(IncentivizedPushWindow _incentivizedPushWindow)
    {
        // Counts a view and creates the window only when none is open; the window sets instance in
        // its Awake.
        if (IncentivizedPushWindow.instance == null)
        {
            PersistedDataLog log = PersistedDataLog.GetLog();
            log.incPuSeenCount++;
            GameObject.Instantiate(_incentivizedPushWindow);
        }
    }

    internal static void RegisterForPush()
    {
        if (_registeredForPush)
        {
            return;
        }
        _registeredForPush = true;

        if (Brain.instance != null && Brain.instance._slotMachineModel != null)
        {
            // Registering detaches OnBigWin, so big wins stop calling TryShow.
            Brain.instance._slotMachineModel._onSlotMachineWinBig -= OnBigWin;
        }

        FC.Debug.Log("RegisterForPush! YES!");
        DeviceNotifs.RegisterForPushNotifications();
    }

    internal static void NoButtonOnClick()
    {
        UiManager.instance.StartCoroutine(NoButtonOnClickCor());
    }

    private static IEnumerator NoButtonOnClickCor()
    {
        // Waits for the persisted log, checking every four frames, before writing the answer.
        while (DataPersister.instance._log == null)
        {
            yield return 1;
            yield return 1;
            yield return 1;
            yield return 1;
        }
        PersistedDataLog log = PersistedDataLog.GetLog();
        log.incPuStatus = IncentivizedPushStatus.No;
        log.incPuSeenTime = DateTime.UtcNow;
    }

    internal static void YesButtonOnClick()
    {
        UiManager.instance.StartCoroutine(YesButtonOnClickCor());
    }

    private static IEnumerator YesButtonOnClickCor()
    {
        // Waits until every listed singleton and a non-empty player guid exist, checking every
        // four frames, so the answer and registration run only once these are loaded.
        while (DataPersister.instance == null || DataPersister.instance._data == null || DataPersister.instance._log == null || SpewManager.instance == null || CreditBalance.instanceTotalCredits == null || Brain.instance == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return 1;
            yield return 1;
            yield return 1;
            yield return 1;
        }

        PersistedDataLog log = PersistedDataLog.GetLog();
        log.incPuStatus = IncentivizedPushStatus.Yes;
        log.incPuSeenTime = DateTime.MinValue;

        RegisterForPush();
	}	

    public static void GiveReward()
    {

    }
}
