using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Only dt, as written by AppendSpecial, goes into the hash message; rid, d and hash are left out.
/// </summary>
public class ServerTime : EncryptedMessage
{
    public DateTime dt;
    public string d;
    
    // Empty constructor needed for serialization
    public ServerTime()
    {
        this.dt = DateTime.UtcNow;
    }

    /// <summary>
    /// One builder is shared by all instances and cleared before each use, so two threads hashing
    /// at once would mix their text.
    /// </summary>
    private static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.AppendSpecial(dt);
        return sb.ToString();
    }
    public override string ToString()
    {
        return string.Format("rid={0}, dt={1}, d={2}, hash={3}", rid, dt, d, hash);
    }
}

/// <summary>
/// The hash message order is g, s, k, t, b, v, d, m, which is not declaration order. Any change to
/// order, separators or number formatting changes the hash.
/// </summary>
public class LeaderboardScore : ValidatingMessage
{    
    public string g { get; set; }        // guid
    public double s { get; set; }        // score
    public string k { get; set; }        // key
    public string t { get; set; }        // theme
    public double b { get; set; }        // bet
    public string d { get; set; }        // display name
    public int v { get; set; }           // checksum version
    public string m { get; set; }        // machine
    
    // Empty constructor needed for serialization
    public LeaderboardScore() { }

    private static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(g);
        sb.Append(",");
        // "r" keeps enough digits for the text to parse back to the same double.
        sb.Append(s.ToString("r"));	// This is to get around a float-to-text conversion issue
        sb.Append(",");
        sb.Append(k);
        sb.Append(",");
        sb.Append(t);
        sb.Append(",");
        // b uses default double formatting, unlike s.
        sb.Append(b);
        sb.Append(",");
        sb.Append(v);
        sb.Append(",");
        sb.Append(d);
        sb.Append(",");
        sb.Append(m);
        return sb.ToString();
    }
    public override string ToString()
    {
        return string.Format("key({0}) score({1:N0}) guid({2}) bet({3:N0})", k, s, g, b);
    }
}

// Corresponds to server response on score submittal
public class LeaderboardRank
{
    public string g { get; set;}        // guid
    public string n { get; set; }       // name
    public string f { get; set; }       // fb id
    public double s { get; set; }       // score
    public long r { get; set; }         // rank (locale specific)
    public ulong p { get; set; }        // prize
    public ulong x { get; set; }        // xp prize

    public string guestPicture { get; set; }
    public bool fakeRank { get; set; }

    public override string ToString()
    {
        return string.Format("{0:N0}: score({1:N0}) guid({2}) coinPrize({3:N0}) xpPrize({4:N0})", r, s, g, p, x);
    }

    /// <summary>
    /// String == is ordinal and case-sensitive.
    /// </summary>
    public bool IsCurrentPlayer()
    {
        return g == DataPersister.instance._data.guid;
    }
}

public class LeaderboardResponse
{
    public List<LeaderboardRank> r;    // leaderboard ranks (up to 100)
    public ulong p;                  // prize pool size
    public ulong c;                  // player count
    public double e;                 // end time, in seconds from now (use server time for accurate calcs)
    
    public string k;                   // key this belongs too
    public LeaderboardResponse() {}
    public override string ToString()
    {
        string str = string.Empty;
        str += string.Format("Pool: {0:N0} Players: {1} Seconds: {2} ", p, c, e);

        if (r == null || r.Count == 0)
        {
            str = "No ranks! ";
        }
        else
        {
            for (int i = 0; i < r.Count; ++i)
            {
                if (r[i].IsCurrentPlayer()) str += "PLAYER RANK: ";
                str += string.Format("r({0}): rank: {1} score: {2:N0} ", i, r[i].r, r[i].s);
            }
        }
        return str;
    }
}

// ...amongst other things
public class ProgressiveTournamentResponse : ValidatingMessage
{
    public ulong p;                  // prize pool size
    public FreeGifts g;              // gift to display if there is one
    public int s;                    // seconds until gift expires
    public string f;                 // last winning FBID
    public string n;                 // last winning Name
    public ulong w;                  // last winning amount
    public bool e;                   // has ended, told by server
    public DateTime t;                  // endTime of tournament

    /// <summary>
    /// t is not hashed. g adds whatever FreeGifts.ToString returns, or nothing when it is null.
    /// </summary>
    public override string GetHashMessage()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(p);
        sb.Append(",");
        sb.Append(g);
        sb.Append(",");
        sb.Append(s);
        sb.Append(",");
        sb.Append(f);
        sb.Append(",");
        sb.Append(n);
        sb.Append(",");
        sb.Append(w);
        sb.Append(",");
        sb.Append(e);
        return sb.ToString();
    }

    public override string ToString()
    {
        // Tournament has ended, no more messages
        if (e) return string.Format("PROGRESSIVE TOURNAMENT HAS ENDED! GTFO!");

        return string.Format("Prizepool: {0:N0} Got gift? {1} Last winner: name: {2} FBID: {3} amount: {4} Gift expire seconds: {5}",
            p, g == null ? false : true, n, f, w, s);
    }
}

/// <summary>
/// The raw gifts string is hashed, not giftList, so the hash does not depend on how the gifts are
/// parsed.
/// </summary>
public class TournamentUserScore : ValidatingMessage
{
    public TournamentUserScore() { }

    private static StringBuilder sb = new StringBuilder();
    public string guid { get; set; }
    public string key { get; set; }
    public double score { get; set; }
    public long rank { get; set; }
    public bool final { get; set; }
    public DateTime endDate { get; set; }
    public ulong coinPrize { get; set; }
    public ulong xpPrize { get; set; }
    public string machine { get; set; }
    public string displayName { get; set; }
    // Only for deserialization of the incoming message
    public string gifts { get; set; }
    // The autogenerated parsing of in-message to list fails in older Android clients, do it manually now
    public List<FreeGifts> giftList { get; set; }

    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(",");
        sb.Append(key);
        sb.Append(",");
        sb.Append(score.ToString("r"));
        sb.Append(",");
        // "d" writes plain digits with no group separators.
        sb.Append(rank.ToString("d"));
        sb.Append(",");
        sb.Append(final);
        sb.Append(",");
        sb.AppendSpecial(endDate);
        sb.Append(",");
        sb.Append(coinPrize.ToString("d"));
        sb.Append(",");
        sb.Append(xpPrize.ToString("d"));
        sb.Append(",");
        sb.Append(gifts);
        sb.Append(",");
        sb.Append(machine);
        sb.Append(",");
        sb.Append(displayName);
        sb.Append(",");
        // rid comes from the base message and is always the last field.
        sb.Append(rid.ToString("d"));
        return sb.ToString();
    }

    public override string ToString()
    {
        // Argument 0 is null and never shown; the placeholders start at {1}.
        return string.Format("TournamentUserScore: tourneyKey({1}) score({2:N0}) rank({3:N0}) coinPrize({4:N0}) xpPrize({5:N0}) final:{6} doesNotHaveGifts:{7} gifts:{8}",
            null, key, score, rank, coinPrize, xpPrize, final, string.IsNullOrEmpty(gifts), gifts);
    }

    /////////////////////////////////////////
    // Helper methods
    /////////////////////////////////////////

    public FreeGiftResponse ParseGifts()
    {
        // Returns null when gifts is null or empty, and parses afresh on every call.
        return !string.IsNullOrEmpty(gifts) ? gifts.ParseJson<FreeGiftResponse>() : null;
    }
}

public class Tournament : ValidatingMessage
{
    //KEEP THIS IN SYNC WITH SERVER, and TournamentType types, && FreeGifts (for giftGuid)
    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    public string key { get; set; }             // type-shard-quarterstart, for server lookup of you score
    public string name { get; set; }            // server-return name, may not be what we display (multiple shards)
    public string displayName { get; set; }     // displayable name (client specific)
    public string image { get; set; }           // client image to display in lobby
    public string theme { get; set; }           // theme to launch into
    public double durationMinutes { get; set; } // duration of tournament in minutes, minus join time
    public bool special { get; set; }           // special event mode, used to randomly schedule events
    public double startSeconds { get; set; }    // seconds until start time (plus or minus), server doesn't keep track of game join time, client just ignores
    public double endSeconds { get; set; }      // seconds until end time
    public DateTime startTime { get; set; }     // start time
    public DateTime endTime { get; set; }       // end time
    public int unlockLevel { get; set; }        // used to unlock tournament access
    public ulong numPlayers { get; set; }       // player count
    public ulong prizePool { get; set; }        // prize pool size
    public ulong xpPool { get; set; }
    public string guid { get; set; }            // player guid
    public double yourScore { get; set; }       // first time it shows, this message is hashed so server shouldn't accept bad values
    public long yourRank { get; set; }          // first time it shows, this message is hashed so server shouldn't accept bad values
    public double yourBet { get; set; }         // first time it shows, this message is hashed and should set bet amount
    //if null, can only use the theme, if not, should only work on those games, no other cross promo
    //also if not null, they have to join (no free join), minimum bet overrides will need to exist per game, per tournament
    public string supportedThemes { get; set; }
    public double minBetAmount { get; set; }    // used by client to set min bet amount, client will enforce during tourney duration
    public bool forceJoin { get; set; }         //likely so the game can unlock itself and users dont get tourneyJoin errors back from server
    public float gemsOnReels { get; set; }
    public float bigWinPoints { get; set; }
    public bool ianPointMode { get; set; }      // for games with bigwins, awarding points only on bigwins, or all spins
    public float betAnte { get; set; }

    public Dictionary<string, bool> supportedThemeIds;

    public Tournament() { } 

    /// <summary>
    /// The hash message order is guid, yourBet, yourRank, yourScore, key, unlockLevel, theme,
    /// supportedThemes (only when non-empty), minBetAmount, forceJoin, gemsOnReels, bigWinPoints,
    /// ianPointMode, displayName, betAnte.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(",");
        // "{0:r}" matches ToString("r"), keeping every digit of the double.
        sb.AppendFormat("{0:r}", yourBet);              //preventing floating point to text conversion error
        sb.Append(",");
        sb.Append(yourRank);
        sb.Append(",");
        sb.AppendFormat("{0:r}", yourScore);            //preventing floating point to text conversion error
        sb.Append(",");
        sb.Append(key);
        sb.Append(",");
        sb.Append(unlockLevel);
        sb.Append(",");
        sb.Append(theme);
        if (!string.IsNullOrEmpty(supportedThemes))
        {
            sb.Append(supportedThemes);
            sb.Append(",");
        }
        sb.Append(minBetAmount);
        sb.Append(",");
        sb.Append(forceJoin);
        sb.Append(",");
        sb.Append(gemsOnReels);
        sb.Append(",");
        sb.Append(bigWinPoints);
        sb.Append(",");
        sb.Append(ianPointMode);
        sb.Append(",");
        sb.Append(displayName);
        sb.Append(",");
        sb.Append(betAnte);

        return sb.ToString();
    }

    public void SetupData()
    {
        // Turns the server's relative seconds into absolute local times. Call this once on
        // receipt, because a later call shifts both times forward by the time elapsed.
        endTime = DateTime.UtcNow.AddSeconds(endSeconds).ToLocalTime();
        startTime = DateTime.UtcNow.AddSeconds(startSeconds).ToLocalTime();
        if (!string.IsNullOrEmpty(supportedThemes))
        {
            // supportedThemes is a '-'-separated id list. Ids the game rejects are dropped, and
            // the rest are stored lower-case. Add throws if two ids match after lowering, as in
            // "a-A".
            var tempArray = supportedThemes.Split('-');
            supportedThemeIds = new Dictionary<string, bool>();
            if (tempArray != null && tempArray.Length > 0)
            {
                for (int i = 0; i < tempArray.Length; ++i)
                {
                    if (UiManager.instance.IsThemeValidForGame(tempArray[i]))
                    {
                        supportedThemeIds.Add(tempArray[i].ToLower(), true);
                    }
                }
            }
        }
    }
    public override string ToString()
    {
        return string.Format("{0} theme({1} {6}) endDate({2}) prizePool({3} yourRank({4:N0}) yourScore({5:N0}))", key, theme, endTime, prizePool, yourRank, yourScore, supportedThemes);
    }
    public bool IsTournamentValidForTheme(string id)
    {
        // theme must match id exactly, while supported ids ignore case. id must be non-null once
        // supportedThemeIds is set.
        if (theme == id || (supportedThemeIds != null && supportedThemeIds.ContainsKey(id.ToLower()))) return true;
        return false;
    }
    public bool IsProgressiveTournament()
    {
        // True for any key containing "pj" anywhere. key must be non-null.
        return key.Contains("pj");
    }
    public bool IsTournamentValidForGame()
    {
        // True only after SetupData kept at least one supported theme.
        return supportedThemeIds != null && supportedThemeIds.Count > 0;
    }

    /////////////////////////////////////////
    // Static methods
    /////////////////////////////////////////

    // key of 'type-theme-stamp'
    public static string GetThemeFromKey(string key)
    {
        // Empty segments are removed, so "a--b-c" gives "b". Unlike GetShardFromKey, a null key
        // throws here.
        var tempArray = key.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
        if (tempArray.Length >= 2) return tempArray[1];

        return string.Empty;
    }
    // key of 'type-shard-stamp'
    public static string GetShardFromKey(string key)
    {
        if (!string.IsNullOrEmpty(key))
        {
            var tempArray = key.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            // Example: "daily-7-1200" gives "7". Fewer than two segments gives "none".
            if (tempArray.Length >= 2) return tempArray[1];
        }

        return "none";
    }
    public static string GetCoinGiftGuid(string tourneyKey)
    {
        return string.Format("{0}-coin", tourneyKey);
    }
    public static string GetXpGiftGuid(string tourneyKey)
    {
        return string.Format("{0}-xp", tourneyKey);
    }
    public static string GetTournamentKeyFromGift(FreeGifts gift)
    {
        // Reverses GetCoinGiftGuid and GetXpGiftGuid, so "k-coin" gives "k". Every occurrence is
        // removed, so a key that itself contains "-coin" or "-xp" does not come back unchanged.
        return gift.giftGuid.Replace("-coin", string.Empty).Replace("-xp", string.Empty);
    }

    // Helper methods 
    public int GetLockLevel()
    {
        // An unlockLevel of 0 or less falls back to TournamentDataManager.LEVEL_TO_JOIN.
        return this.unlockLevel > 0 ? this.unlockLevel : TournamentDataManager.LEVEL_TO_JOIN;
    }
}

public class TuningData
{
    // Device id
    public string deviceId;

    // The level targets of xp
    public string xpLevels;

    public string forceResults;

    // Local notifications
    public string[] localNotifs;
    public string[] localBonusChestNotifs;
    
    // A list of promo sku names that is preceded by the flavor text
    public string[] promoSkus;
    public string newIapPrefix;

    // purchaseButtonsData is used to drive what CoinPackages get
    // purchases in each of the job action buttons of an Iap screen
    public List<float> coinPurchaseData;
    public bool highDollarSku;

    // Version with which to prompt to rate the app
    public int rateAppVersion;

    public ObscuredFloat incentReviewCoinAmount;
    public int incentReviewMinLevel;

    // Tournament Local Notifications
    public string[] localTournamentNotifs;

    public Dictionary<string, string> slotDesignerTunings;

    public int levelCap;
    // Servers buy cap calc
    public int baseSkuValueForLevelCap;
    public int multiplierForLevelCap;

    // The server time we started the game with
    public DateTime serverTime;

	// VIP System
	public bool vip;						// vip system enabled or disabled
	public List<string> vipNames; 			// names of the levels
	public List<int> vipPointsToNextLevel; 	// points to get to next level
	public List<float> vipCoinPackageMult; 	// multiplier on coin packages for that level
    public List<float> vipPointMultiplier;  // points for bets that level
    public List<float> vipXpMultiplier;     // xp multiplier, may be unused
    public List<int> vipService;            // -1 =c client service only, 0 = none, 1+ = client service and server priority
	public List<float> vipDailyGiftMultiplier;
    public List<int> vipBonusKeysUnlocked;

    public string hourlyBonus;
    public string jackpotPrizesPick2;
    public float xpPowerMod;

    public DynamicTuning[] _dynamicTuningInfo;

    public ObscuredFloat hourlyBase;
    public ObscuredFloat hourlyReturningMultiplier;
    public ObscuredFloat dailyBase;
    public ObscuredFloat dailyReturningMultiplier;
    public ObscuredFloat hourlyCollectTime;
    public ObscuredFloat hourlyCollectTimePayer;
    public string betAmounts;
    public string xpPerBet;

    public int rng;
    public string dynamicLevelCapSpike;
    public int tournaments;                     //which tournament level should users auto join
    public bool showTourneyBetInterstitial;     // show if they exited Fire Link feature in tournament
    public Dictionary<string, string> tourneyBetInterstitialValues = null; //those values to display

    public Dictionary<string, ThemeTagData> _overrideThemeTags = null;
    public Dictionary<string, BetSetting> _betRangeOverrides = null;

    public int[] aNumbers;

    // Whether or not to use stricter rules for determining player currency validity
    public bool strictPdcv = true;
}
