/*
 * Receives tuning data, stores it in a static field and on Brain, and passes the server time on.
 * Subscriber callbacks fire only after any spin and any IAP screen are done.
 * ShouldDownloadTuningData limits downloads to one per hour unless the call is forced or the timer
 * is reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TuningDataManager : MonoBehaviour
{
    // The large jackpot prizes for each of the five jackpots
    public TextAsset _jackpotPrizeData = null;
    public TextAsset _jackpotPrizeDataPick2 = null;

    public static TuningData _data = null;
    public UiManager _uiManagerPrefab;

    public static TuningDataManager instance = null;    

    private event Action<TuningData> _onGotTuningDataEvent;
    public bool _tuningDataDownloaded = false;
    
    ///////////////////////////////////
    // System Methods 
    ///////////////////////////////////

    void Awake()
    {
        instance = this;
        _tuningDataDownloaded = false;
    }

    public void GotTuningData(TuningData data) {
        _tuningDataDownloaded = true;
        StartCoroutine(GotTuningDataCor(data));
    }

    private IEnumerator GotTuningDataCor(TuningData data) {
        Brain.instance._tuningData = data;
        _data = data;

        if (DataPersister.instance != null && DataPersister.instance._log != null)
        {
            DataPersister.instance._log.defaultTournamentLevel = _data.tournaments;
        }

        string promoRewardFlavorText = string.Empty;
        if (!string.IsNullOrEmpty(promoRewardFlavorText)
            && data != null
            && data.promoSkus != null)
        {
            for (int i = 0; i < _data.promoSkus.Length; i++)
            {
                if (!_data.promoSkus[i].Contains(promoRewardFlavorText))
                {
                    _data.promoSkus[i] = promoRewardFlavorText + _data.promoSkus[i];
                }
            }
        }

        ServerTimeManager.instance.SetServerTime(_data.serverTime);

        //if user is spinning dont do this callback, it will scare the user and alao mess with their jackpot prize!
        if (SlotMachine.instance != null) {
            // yield return 1 waits one frame, so callbacks are held until both spin flags clear.
            while (SlotMachine.instance._isSpinning || SlotMachine.instance._isHandlingEndOfSpin) {
                yield return 1;
            }
        }
        //If IAP SCreen is loaded, dont replace prizes until iap screen is gone
        while (IAPScreen.instance != null) {
            // The same frame-by-frame wait runs while an IAPScreen instance exists, so prizes are
            // not replaced beneath it.
            yield return 1;
        }
        if(_onGotTuningDataEvent != null)
            _onGotTuningDataEvent(_data);


        DownloadingAndErrorDialog dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingTuningData);
        if (dialogInst != null)
        {
            dialogInst.HideImmediately();
        }
    }

    public static float _nextTuningDataCheck = 0f;
    public static bool ShouldDownloadTuningData(bool force = false)
    {
        // Returns false while a check time is set and not yet reached; force skips that test.
        if (!force && _nextTuningDataCheck > 0f && Time.realtimeSinceStartup < _nextTuningDataCheck)
        {
            return false;
        }

        // Each true result pushes the next check 3600 seconds out, so a call at 100 s blocks
        // non-forced calls until 3700 s.
        _nextTuningDataCheck = Time.realtimeSinceStartup + 3600f;
        return true;
    }

    public void AddOnGotTuningDataCallback(Action<TuningData> cb) {
        // Removing first keeps a callback from being subscribed twice. The flag is set and _data
        // is stored before the coroutine's first wait, so a callback added during that wait runs
        // now and again when the event fires.
        _onGotTuningDataEvent -= cb;
        _onGotTuningDataEvent += cb;
        //if tuning data already DL'd, trigger callback to come back immediately
        if(_tuningDataDownloaded && _data != null)cb(_data);
    }

    /// <summary>
    /// Zero makes the next ShouldDownloadTuningData call return true.
    /// </summary>
    public static void ResetCheckTime() {
        _nextTuningDataCheck = 0f;
    }
}
