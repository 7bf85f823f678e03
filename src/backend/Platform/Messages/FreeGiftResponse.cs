using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorsavoLib.Messages;
using TorsavoLib;

/// <summary>
/// Server response listing gifts. json optionally carries tournament scores.
/// </summary>
public class FreeGiftResponse : ValidatingMessage
{
    public List<FreeGifts> freeGifts;
    public string guid;
    public string deviceId;
    public string json;

    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    public Dictionary<string, TournamentUserScore> ParseTournamentUserScore()
    {
        // Returns null when json is empty.
        if (!string.IsNullOrEmpty(json))
        {
            return HelperMethods.ParseJson<Dictionary<string, TournamentUserScore>>(json);
        }

        return null;
    }

    /// <summary>
    /// Order is guid,deviceId, then one entry per gift, then rid, then json if present. Changing
    /// the order changes the message.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(',');
        sb.Append(deviceId);

        if (freeGifts != null) 
        {
            for(int i = 0; i < freeGifts.Count; ++i) 
            {
                sb.Append(',');
                // FreeGifts builds into its own static builder, so this nested call does not clear
                // the outer sb.
                sb.Append(freeGifts[i].GetHashMessage());
            }
        }
               
        sb.Append(',');
        sb.Append(rid.ToString("d"));

        // A null json and an empty json give the same message.
        if (!string.IsNullOrEmpty(json)) 
        {
            sb.Append(',');
            sb.Append(json);
        }

        return sb.ToString();
    }
}

public class FreeGifts
{
    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    public FreeGifts()
    {
        // New gifts are stamped with device UTC time, not server time.
        createdDate = DateTime.UtcNow;
        claimed = false;
    }

    public string sku;
    public int realPrizeId;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong realQuantity;

    /// <summary>
    /// Unique GUID of recipient player.
    /// </summary>
    /// <value>The guid.</value>
    public string guid { get; set; }

    /// <summary>
    /// Unique ID for a particular gift
    /// </summary>
    /// <value>The gift guid.</value>
    public string giftGuid { get; set; }

    /// <summary>
    /// Version number of the Gift.
    /// </summary>
    /// <value>The version number.</value>
    public int? versionNumber { get; set; }

    /// <summary>
    /// Time that Gift was created.
    /// </summary>
    /// <value>The created date.</value>
    public DateTime createdDate { get; set; }

    /// <summary>
    /// Treasure Prize ID - matches up with Theme ID
    /// </summary>
    /// <value>The prize identifier.</value>
    public int prizeId { get; set; }

    /// <summary>
    /// How much time, coins, or whatever
    /// </summary>
    /// <value>The quantity.</value>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong quantity { get; set; }

    /// <summary>
    /// Prize Description.
    /// </summary>
    /// <value>The gift description.</value>
    public string giftDescription { get; set; }

    /// <summary>
    /// Flag that the gift has been claimed or not.
    /// </summary>
    /// <value><c>true</c> if claimed; otherwise, <c>false</c>.</value>
    public bool claimed { get; set; }

    /// <summary>
    /// Flag indicating gift comes from developer and is unclawbackable.
    /// </summary>
    public bool isAdmin { get; set; }

    /// <summary>
    /// Flag indicating gift comes from tournament.
    /// </summary>
    public bool isTournament { get; set; }

    /// <summary>
    /// Flag indicating gift comes from a progressive green checkmark
    /// </summary>
    public bool isProgressive { get; set; }

    /// <summary>
    /// Identifier where the Gift came from.
    /// </summary>
    /// <value>
    /// <c>static</c> if came from a static source (a message or something)
    /// 
    /// <c>anonymous</c> if came from another player with the Gift Machine unlocked
    /// 
    /// <c>facebookGuid</c> if came from another player with the Gift Machine locked
    /// 
    /// <c>system</c> if came from irrelevant sources, like for clawbacks or whatever
    /// </value>
    public string giftSource { get; set; }

    public string senderFirstName { get; set; }
    public string senderLastName { get; set; }
    public string senderSnId { get; set; }
    public string senderAvatarUrl { get; set; }

    public bool isClientOnly { get; set; }

    public bool bypassGiftLimits { get; set; }

    /// <summary>methods that don't affect payload</summary>
    public override string ToString()
    {
        return string.Format("playerGuid({0}) giftGuid({1}) prize({2} x {3}) admin({4}) tourney({5}) giftSource({6}) desc({7}) claimed({8}) progressive({9})",
            guid, 
            giftGuid,
            quantity,
            (TreasurePrizeType)prizeId, 
            isAdmin,
            isTournament,
            giftSource,
            giftDescription,
            claimed,
            isProgressive);
    }

    /// <summary>
    /// Order is fixed. The optional tail is added only when set, for example "...,src" becomes
    /// "...,src,True" when progressive.
    /// </summary>
    public string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(',');
        sb.Append(giftGuid);
        sb.Append(',');
        // A null versionNumber appends nothing, leaving ",," in the message.
        sb.Append(versionNumber);
        sb.Append(',');
        sb.AppendSpecial(createdDate);
        sb.Append(',');
        sb.Append(prizeId);
        sb.Append(',');
        // Cast to ulong so the plain number is written rather than the obscured wrapper.
        sb.Append((ulong)quantity);

        sb.Append(',');
        sb.Append(giftDescription);
        sb.Append(',');
        // Bools are appended as "True" or "False".
        sb.Append(claimed);
        sb.Append(',');
        sb.Append(isAdmin);

        sb.Append(',');
        sb.Append(giftSource);
        if (isProgressive)
        {
            sb.Append(',');
            sb.Append(isProgressive);
        }

        // realPrizeId and realQuantity are included only together with sku.
        if (sku.IsNotEmpty())
        {
            sb.Append(',');
            sb.Append(sku);
            sb.Append(',');
            sb.Append(realPrizeId);
            sb.Append(',');
            sb.Append((ulong)realQuantity);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Callback for when we claim a gift from the gift machine or pending.
    /// Should be called after playerguid check - we could be claiming someone else's gift and should give no credit.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, bool save = true)
    {
        FC.Debug.Log(string.Format("FreeGifts.ClaimGiftComplete: {0}, success={1}", giftGuid, claimSuccess));
        ClaimGiftComplete(claimSuccess, FreeGiftManager.instance, Brain.instance, save);
    }

    /// <summary>
    /// claimed, the tournament claim and the server claim happen even when claimSuccess is false.
    /// Only the analytics event and the save depend on it.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, FreeGiftManager freeGiftManager, Brain brain, bool save)
    {
        claimed = true;

        if (isTournament)
        {
            freeGiftManager.ClaimTournamentGift(this);
        }

        // Client-only gifts should not go through claimedGifts list or ClaimFreeGiftOnServer.
        if (isClientOnly)
        {
            freeGiftManager.RemovePendingClientGift(this);
        }
        else
        {
            brain._pd.claimedGifts.Add(giftGuid);
            // The quantity is sent only for progressive gifts; every other gift sends 0.
            freeGiftManager.ClaimFreeGiftOnServer(giftGuid, isProgressive ? (ulong)quantity : 0);
        }

        //analytics event
        if (claimSuccess)
        {
            // Source precedence: progressive over admin over tournament, else "facebook".
            string gift_source = isAdmin ? TrackingEventSub5.admin.ToString() : isTournament ? TrackingEventSub5.tournament.ToString() : "facebook";
            if (isProgressive)
            {
                gift_source = TrackingEventSub5.progressive.ToString();
            }
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
            {
                sub2 = TrackingEventSub2.gift,
                sub3 = ((TreasurePrizeType)prizeId).ToString(),
                sub5 = gift_source,
                sub4 = "client",
                sub6 = TrackingEventSub6.claim.ToString(),
                val = quantity,
                txt_val = giftGuid + ", " + giftDescription,
                target_fbId = senderSnId,
                cnt = 1,
            });

            if (save)
            {
                DataPersister.instance.SaveData();
            }
        }

    }
}
