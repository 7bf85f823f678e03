using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using TorsavoLib;
using TorsavoLib.Messages;

/// <summary>
/// Field initializers give the defaults for a fresh log.
/// </summary>
[Serializable]
public class PersistedDataLog
{
    /// <summary>
    /// Number of actions taken since last load.
    /// </summary>
    public int numActions;
    public int fileId;
    public int version;

    public bool notifications = true;
    
    public bool seenAgeGateScreen = true;

    public bool playedTournament;
    public bool seenTournamentUnlockedDialog;
    
    public int defaultTournamentLevel = 7;

    public DateTime canSelectAgeAgainTime;
    
    public DateTime fbConxNextTime;
    public int fbTries;

    public int nextOptionalVersionForDialog;
    
    public string firstName; //stores the name given by Facebook
    
    public string lastPromoId;
    public DateTime lastPromoSeenTime;
    public int lastPromoSeenTimes;
    
    public List<string> lastPromoIdL;
    public List<DateTime> lastPromoSeenTimeL;
    public List<int> lastPromoSeenTimesL;
    public List<DateTime> firstPromoSeenTimeL;

    public HashSet<string> purchasedPromos;

    public Dictionary<string, int> betAmounts;

    public string lastSlotMachine;
    public Dictionary<string, DateTime> seenPromoLog = new Dictionary<string, DateTime>();
    public DateTime lastSendFeedback;
    
    public DateTime nextDauDate;

    public int memoryWarnings;

    public int ratedApp;     // Indicator if rate app button is clicked, on iOS opens up apple website. Values can be 0 or 1
    public DateTime lastReviewAppTime;  // When was the last time the review app popup was displayed.
    public int currentReviewAppInterval;  // Spaces in-between review app popup.
    public bool alreadySeenThisVersionReviewScreen = false;   // Indicates if user has seen/actioned (click no thanks or yes to rate us out) in this version.
    
    public Dictionary<string, System.DateTime> lastDynamicTuningActivationTime = new Dictionary<string, System.DateTime>();
    public Dictionary<string, int> dynamicTuningActivations = new Dictionary<string, int>();

    public int serverTypeOverride = 3;
    
    public IncentivizedPush.IncentivizedPushStatus incPuStatus;
    public int incPuSeenCount;
    public DateTime incPuSeenTime = DateTime.MinValue;

    public DateTime giftBoxAdLastShownTime;

    public DateTime lastVipSyncShown;
    public int numVipSyncShown;

    public DateTime lastVipDecayShown;
    
    public bool allThemesUnlocked;

    //wins that have not yet been shown to the user via notifs
    public List<WinNotif> winNotifs;

    //jackpots that depend on a given win, so we can display them all at the same time only on big wins
    public Dictionary<string, double> jackpotAmounts;

    //jackpot themeid -> winnotif id, will be deleted once jackpotAmounts is emptied
    public Dictionary<string, string> jackpotThemeToKey;
    
    //max value of the tiers shown
    public int winNotifTier;

    //last win notif timestamp received from server
    public DateTime newestWinNotifTimestamp;
    
    public DateTime lastTierReset = default(DateTime);

    public static PersistedDataLog GetLog()
    {
        // Returns null when either the persister or its log is missing.
        return DataPersister.instance != null && DataPersister.instance._log != null ? DataPersister.instance._log : null;
    }
}

[Serializable]
public class PersistedData : PersistedDataSaveFile
{
    public string guid;
    public int versionNumber = -1;
    public DateTime updateDate;
    public int platform;

    public string fbUserId;

    public DateTime startedDate;
    [Obsolete("Prefer to use startedDate, unless you need to know exactly when the data was created (which may not be startedPlaying date)")]
    public DateTime createdDate;  // Date data was first created on server (not necessarily when they first played)

    public int numSessions;
    public int numActions;
    public int numSpins;
    public ulong numChanges;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble xpAmount;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt xpLevel;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble numCoins;

    public double numCoinsEver;

    public HashSet<int> completedObjectives;
    public Dictionary<string, int> purchasedSkus;
    
    public int numPurchases;
    public int numPurchasesVerified;
    public double lifetimeUsdSpendVerified;
    public int numFriends;

    public int bonusWheelSpinResult;

    public bool music;
    public bool sounds;

    public DateTime bct = DateTime.MinValue;
    public int bonusGamesPlayed;
    public int scatterMatches;
    public int bigWins;
    public int wins;

    public double totalCoinsBet;
    public double maxCoinsYesterday;
    public double maxCoinsToday;
    public double maxCoinsEver;

    public List<string> claimedGifts;

    public int clientGameVersion;
    public int gameVersion;
    public int lastReviewAppVersion;  // Version number when was the last time the review app was scrolled over

    public DateTime lastDayPlayed;
    public int daysPlayedInARow;

    public int prizeWheelSpins;
    public string deviceId;
    public bool shady;

    public List<string> iapReceipts;  // receipts that haven't been verified
    public int iapRIdx; // index of the last receipt we sent

    public List<int> timedActivityCounts;

    public HashSet<string> owedSkus;

    public List<string> sentGiftKeys;
    public List<DateTime> sentGiftDates;

    public List<string> claimedGiftKeys;
    public List<DateTime> claimedGiftDates;

    public int snFriendInvites;

    public string pendingClientGifts;
    public string lastAdId;

    public Dictionary<string, double> clawbackData;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat keyCount;
    public HashSet<string> unlockedMachines;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat vipPoints;
    public DateTime lastPurchaseDate;
    public string lastSku;
    public DateTime lastVipDecayAppliedDate;

    public DateTime vipAllThemesUnlockStart;
    public int vipAllThemesUnlockHours;

    public Dictionary<string, System.DateTime> lastDynamicTuningActivationTime = new Dictionary<string, System.DateTime>();
    public Dictionary<string, int> dynamicTuningActivations = new Dictionary<string, int>();

    public GenericKeyValueCollection genericKeyValueCollection = new GenericKeyValueCollection();
    public PromoAction[] passivePromoActions;

    public string gameId;

    /// <summary>
    /// Date that play was restricted due to geographical location. Intent is to allow player to play again periodically to re-check location.
    /// Old versions of game may exist which don't write this to the server. This can cause the user
    /// to store the wrong value during the save process due to a mismatched offline save and online data. As a consequence,
    /// the date may be nulled out and not sent from the client, ending up with a MinValue date on the server.
    /// </summary>
    public DateTime oocDate;

    public int utcTimeOffset;

    public PersistedData()
    {
    }

    /// <summary>
    /// The all-themes flag overrides per-machine unlock state.
    /// </summary>
    public bool IsMachineUnlocked(string id)
    {
        // We dont save vip themes to server but always send it which needs to override local unlock statuses
        if (GameSettings.instance._allThemesUnlocked)
            return true;

        // A null set counts as nothing unlocked.
        return unlockedMachines != null && unlockedMachines.Contains(id);
    }

    public override string GetGuid()
    {
        return guid;
    }

    public override string GetSaveInfo()
    {
        return string.Format("level({0}) xp({1}) numActions({2}) numChanges({3}) guid({4})", xpLevel, xpAmount, numActions, numChanges, guid);
    }

    /// <summary>
    /// Builds a new array on each add, so references to the old array don't see the new action.
    /// </summary>
    public void AddPassivePromoAction(PromoAction action)
    {
        if (passivePromoActions == null)
        {
            passivePromoActions = new PromoAction[] { action };
        }
        else
        {
            var paList = passivePromoActions.ToList();
            paList.Add(action);
            passivePromoActions = paList.ToArray();
        }
    }

    /// <summary>methods that don't affect payload</summary>
    public static StringBuilder sb = new StringBuilder();

    /// <summary>
    /// Order and the conditional appends are part of the message; moving or renaming any field
    /// changes the result.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        var everything = false;

        // everything is always true here, so every guarded field is included and AppendSpecial
        // gets false.
        everything = true;
        sb.Append(',');
        sb.Append(versionNumber);

        // "r" keeps full precision and "F0" rounds to whole numbers: 1234.56 gives "1234.56" or
        // "1235".
        string decFormat = !DataPersister.instance._loadedData && DataPersister.instance._log.version < 63 ? "r" : "F0";


        sb.Append(',');
        sb.AppendSpecial(updateDate);
        sb.Append(',');
        sb.Append(platform);
        sb.Append(',');
        sb.Append(fbUserId);
        if (everything)
        {
            sb.Append(',');
            sb.AppendSpecial(startedDate);
        }
        sb.Append(',');
        sb.AppendSpecial(createdDate);
        sb.Append(',');
        sb.Append(numSessions);
        if (everything)
        {
            sb.Append(',');
            sb.Append(numActions);
        }
        sb.Append(',');
        sb.Append(numSpins);
        sb.Append(',');
        sb.Append(xpAmount.ToString(decFormat));
        sb.Append(',');
        sb.Append((int)xpLevel);
        sb.Append(',');
        sb.Append(numCoins.ToString(decFormat));
        sb.Append(",");
        sb.Append(numCoinsEver.ToString(decFormat));
        sb.Append(',');
        sb.AppendSpecial(completedObjectives, everything == false);
        sb.Append(',');
        sb.AppendSpecial(purchasedSkus);
        sb.Append(',');
        sb.Append(numPurchases);
        sb.Append(',');
        sb.Append(numFriends);
        sb.Append(',');
        sb.Append(music);
        sb.Append(',');
        sb.Append(sounds);
        sb.Append(',');
        sb.AppendSpecial(bct);
        sb.Append(',');
        sb.Append(bonusGamesPlayed);
        sb.Append(',');
        sb.Append(scatterMatches);
        sb.Append(',');
        sb.Append(bigWins);
        sb.Append(',');
        sb.AppendSpecial(claimedGifts);
        sb.Append(',');
        sb.Append(gameVersion);
        sb.Append(',');
        sb.Append(deviceId);
        // From here through lastReviewAppVersion, values are joined with no ',' between them.
        if (HelperMethods.IsSet(lastDayPlayed))
        {
            sb.AppendSpecial(lastDayPlayed);
            sb.Append(daysPlayedInARow);
        }
        if (shady)
        {
            // Appended as "True" only when set.
            sb.Append(shady);
        }
        if (iapReceipts != null)
        {
            sb.AppendSpecial(iapReceipts);
        }
        if (timedActivityCounts != null)
        {
            sb.AppendSpecial(timedActivityCounts);
        }
        sb.AppendSpecial(owedSkus, everything == false);

        // For example 1500, 200 and 300 become "1500200300".
        sb.Append(totalCoinsBet.ToString(decFormat));
        sb.Append(maxCoinsToday.ToString(decFormat));
        sb.Append(maxCoinsYesterday.ToString(decFormat));

        if (bonusWheelSpinResult != 0) // will requre more checks for when change values and should be after all time states change
        {
            sb.Append(bonusWheelSpinResult.ToString());
        }
        if (prizeWheelSpins > 0)
        {
            sb.Append(prizeWheelSpins);
        }
        if (iapRIdx > 0)
        {
            sb.Append(iapRIdx);
        }
        if (maxCoinsEver > 0)
        {
            sb.Append(maxCoinsEver.ToString(decFormat));
        }
        if (lastReviewAppVersion > 0)
        {
            sb.Append(lastReviewAppVersion);
        }

        // A null list is skipped entirely. An empty one still adds ','.
        if (sentGiftDates != null)
        {
            sb.Append(',');
            sb.AppendSpecial(sentGiftDates);
        }
        if (sentGiftKeys != null)
        {
            sb.Append(',');
            sb.AppendSpecial(sentGiftKeys);
        }
        if (claimedGiftDates != null)
        {
            sb.Append(',');
            sb.AppendSpecial(claimedGiftDates);
        }
        if (claimedGiftKeys != null)
        {
            sb.Append(',');
            sb.AppendSpecial(claimedGiftKeys);
        }

        if (snFriendInvites > 0)
        {
            sb.Append(',');
            sb.Append(snFriendInvites);
        }

        if (!String.IsNullOrEmpty(pendingClientGifts))
        {
            sb.Append(',');
            sb.Append(pendingClientGifts);
        }

        if (!String.IsNullOrEmpty(lastAdId))
        {
            sb.Append(',');
            sb.Append(lastAdId);
        }

        if (clawbackData != null && clawbackData.Count > 0)
        {
            sb.Append(',');
            sb.AppendSpecial(clawbackData);
        }

        // VIP related. Mostly for grandfather handling.
        if ((float)vipPoints > 0f)
        {
            sb.Append(',');
            sb.Append((float)vipPoints);
        }
        if (HelperMethods.IsSet(lastPurchaseDate))
        {
            sb.Append(',');
            sb.AppendSpecial(lastPurchaseDate);
        }
        if (HelperMethods.IsSet(lastVipDecayAppliedDate))
        {
            sb.Append(',');
            sb.AppendSpecial(lastVipDecayAppliedDate);
        }
        if (HelperMethods.IsSet(vipAllThemesUnlockStart))
        {
            sb.Append(',');
            sb.AppendSpecial(vipAllThemesUnlockStart);
        }
        if (vipAllThemesUnlockHours > 0)
        {
            sb.Append(',');
            sb.Append(vipAllThemesUnlockHours);
        }

        if ((float)keyCount > 0f)
        {
            sb.Append(',');
            // Rounded to an int, so 2.6 keys hash as 3.
            sb.Append(UnityEngine.Mathf.RoundToInt((float)keyCount));
        }

        if (unlockedMachines != null && unlockedMachines.Count > 0)
        {
            sb.Append(',');
            sb.AppendSpecial(unlockedMachines, everything == false);
        }

        if (gameId.IsNotEmpty())
        {
            sb.Append(',');
            sb.Append(gameId);
        }

        return sb.ToString();
    }


    /// <summary>
    /// guid starts empty. startedDate uses the fallback form, so it falls back to device time
    /// without throwing when server time is unknown.
    /// </summary>
    public static PersistedData SetupNewData()
    {
        GameConsts C = Brain.instance._gameConsts;
        PersistedData data = new PersistedData();
        data.guid = String.Empty;
        data.deviceId = HelperMethods.DeviceId;
        data.platform = DataPersister.GetPlatform();

        data.gameId = "jbc";
        data.numSessions = 0;
        data.startedDate = ServerTimeManager.instance.GetServerTimeUtcNow(true);
        data.numChanges = 1;
        data.numCoins = GameSettings.instance.startCoins;
        data.numCoinsEver = data.numCoins;
        data.lastReviewAppVersion = 0;  // Initialize to no rating so rate app pop up appears

        data.keyCount = C.START_KEYS;

        data.numFriends = 0;

        data.maxCoinsEver = 0;
        data.maxCoinsToday = 0;
        data.maxCoinsYesterday = 0;

        data.xpLevel = 1;
        data.sounds = true;
        data.music = true;

        data.unlockedMachines = new HashSet<string>();
        // Seeds the unlocked set with the initial themes.
        C.INITIAL_THEMES.Map(c => data.unlockedMachines.Add(c));

        return data;
    }

    public void FixStartedPlayingDate()
    {
        startedDate = GetStartedPlayingDate();
    }

    /// <summary>
    /// Falls back from startedDate to createdDate and then to an estimate. Only the estimate branch
    /// writes startedDate.
    /// </summary>
    public DateTime GetStartedPlayingDate()
    {
        DateTime startedPlayingDate = DateTime.MinValue;

        if (HelperMethods.IsSet(startedDate))
        {
            startedPlayingDate = this.startedDate;
        }
        else if (HelperMethods.IsSet(createdDate))
        {
            startedPlayingDate = this.createdDate;
        }
        else // In the unlikely case where neither date is set, make a new date based on day they may have played
        {
            // One day per session: with 10 sessions, this is ten days before server now. It throws
            // if server time was never set.
            startedPlayingDate = ServerTimeManager.instance.GetServerTimeUtcNow(false).AddDays(-1 * numSessions);
            this.startedDate = startedPlayingDate;
        }

        // A Local or Unspecified kind is converted; a Utc kind is unchanged.
        return startedPlayingDate.ToUniversalTime();
    }

    public TimeSpan GetTimeSinceStartedPlaying()
    {
        // Reads startedDate as stored, without the fallbacks, and throws if server time was never
        // set.
        return ServerTimeManager.instance.GetServerTimeUtcNow(false).Subtract(this.startedDate);
    }

    public double GetDaysSinceStartedPlaying()
    {
        // For example, 36 hours gives 1.5.
        return GetTimeSinceStartedPlaying().TotalDays;
    }
}
