using System;
using UnityEngine;

public class DailyHourlyGiftController : MonoBehaviour
{
    [SerializeField] private Bonus _bonus;
    [SerializeField] private DailyGiftController _dailyGiftController;
    public static DailyHourlyGiftController _instance = null;

    void Start()
    {
        _instance = this;
    }

    void Update()
    {
        if (TuningDataManager.instance == null) return;
        if (!TuningDataManager.instance._tuningDataDownloaded) { return; }

        // check bonus status when the user isn't stuck on the "collect bonus" screen
        if (!_bonus._CollectingBonus || _bonus._showingBonus)
        {
            _bonus.BUpdate();
        }
        _dailyGiftController.BUpdate();
    }

    public void CollectBonuses()
    {
        if (AudioPlayer.instance != null) { AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick); }

        if (_bonus != null && _bonus._IsBonusReady)
        {
            _bonus.GetBonus(transform, CoinSpewType.Normal, null);
        }
    }

    public void SpawnBonusWindow(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
    {
        GameObject go = Instantiate(Resources.Load(GameSettings.instance._footprint.dailyBonus)) as GameObject;
        go.transform.localScale = Vector3.one;
        go.GetComponent<DailyHourlyWindow>().SetValues(baseAmt, bonusAmt, returnAmt, isHourly);
    }

    public void OpenDailyBonus()
    {
        if (_dailyGiftController._IsGiftReady)
        {
            if (!TuningDataManager.instance._tuningDataDownloaded)
            {
                FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
                return;
            }

            float amt = (float)TuningDataManager._data.dailyBase;
            float returningBonusAmt = 0;
#if !SWEEPSTAKE
            DateTime now = ServerTimeManager.instance.GetServerTimeLocal(false).Date;

            if (DataPersister.instance._data.lastDayPlayed.Date == now.AddDays(-1).Date)
            {
                returningBonusAmt = (amt) * ((float)TuningDataManager._data.dailyReturningMultiplier - 1);
            }
#endif

            float vipBonusAmt = 0;

            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
            {
                vipBonusAmt = (amt + returningBonusAmt) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
                vipBonusAmt -= amt;
                vipBonusAmt -= returningBonusAmt;
            }

            SpawnBonusWindow(amt, vipBonusAmt, returningBonusAmt, false);
        }
    }

    public void OpenHourlyBonus()
    {
        if (_bonus._IsBonusReady)
        {
            if (!TuningDataManager.instance._tuningDataDownloaded)
            {
                FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
                return;
            }

            float amt = (float)TuningDataManager._data.hourlyBase;
            float returningBonusAmt = 0;
#if !SWEEPSTAKE
            if (DataPersister.instance._data.daysPlayedInARow > 0)
            {
                returningBonusAmt = (amt) * ((float)TuningDataManager._data.hourlyReturningMultiplier - 1);
            }
#endif
            float vipBonusAmt = 0;

            if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
            {
                vipBonusAmt = (amt + returningBonusAmt) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
                vipBonusAmt -= amt;
                vipBonusAmt -= returningBonusAmt;
            }

            _bonus.GetBonus(transform, CoinSpewType.Normal, null);
        }
    }
}
