/*
 * Routes analytics events through the single entry point UploadEvent. While isEnabled is false it
 * drops every event; otherwise it handles events whose mmpName is "IAP" as purchases, uploads the
 * event to RemoteSaves when asked, and logs purchases through SocialNetworkFacebook. For a
 * purchase it records the SKU with IAPManager, saves persisted data and reports revenue to Adjust.
 * TrackingEvent is the payload: a flat set of properties that callers fill with object
 * initializers, with gameId, machine and release_version stamped by the constructor. Properties
 * marked JsonIgnore steer routing or flag the event but are left out of the serialized payload.
 */
using System;
using UnityEngine;

public static class TrackingEngine {
    /// <summary>
    /// Raised by InitTokens on the first UploadEvent call that gets past the isEnabled check; once
    /// true, InitTokens is not called again.
    /// </summary>
    static bool _initialized;

    /// <summary>
    /// Checked first in UploadEvent; while false every event is dropped, including the purchase
    /// recording and the Adjust revenue report.
    /// </summary>
    public static bool isEnabled = true;
    public static bool isSandbox = true;

    /// <summary>
    /// Runs lazily from UploadEvent rather than at startup; in the code shown it only raises the
    /// flag.
    /// </summary>
    static void InitTokens() {
        _initialized = true;
    }

    /// <summary>
    /// sendToOurTrackingSystem only decides the RemoteSaves upload; the IAP handling above it and
    /// the purchase log below it run either way.
    /// </summary>
    public static void UploadEvent(TrackingEvent e, bool sendToOurTrackingSystem = true) {
        if (!isEnabled)
            return;

        // All four guards must pass for the purchase to be recorded and reported to Adjust; before
        // DataPersister, its data or IAPManager exist, this block is skipped, yet the LogPurchase
        // call at the end still runs for the same IAP event.
        if (e.mmpName != null && e.mmpName == "IAP" && DataPersister.instance != null && DataPersister.instance._data != null && IAPManager.instance != null) {
            IAPManager.instance.AddPurchasedSkuVerified(e.sku, e.usd, e.txt_val);
            // Saves straight after AddPurchasedSkuVerified so the recorded SKU is written out
            // before the revenue report and the uploads that follow.
            DataPersister.instance.SaveData(true, false);

            com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
            // Revenue comes from e.usd and is always labelled USD, so callers must put a dollar
            // amount in usd, not a local-currency price.
            adjustEvent.setRevenue(e.usd, "USD");
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);
        }

        if (!_initialized)
            InitTokens();

        if (sendToOurTrackingSystem)
            RemoteSaves.instance.UploadUserEvent(e);

        // This check is independent of the guarded block above, so every IAP event that gets past
        // isEnabled is logged here even when the purchase was not recorded.
        if (!String.IsNullOrEmpty(e.mmpName) && e.mmpName == "IAP")
            SocialNetworkFacebook.LogPurchase(e);
    }
}

public class TrackingEvent {
    /// <summary>
    /// Each of the three constructors chains here, so every event carries the game id, the slot
    /// machine current at construction time and the cached major version.
    /// </summary>
    public TrackingEvent() {
        gameId              = "jbc";
        machine             = HelperMethods.CurrentSlotMachineName;
        release_version     = release_version_cached;
    }

    public TrackingEvent(TrackingEventCategory cat) : this() {
        this.cat            = cat;
    }

    public TrackingEvent(TrackingEventCategory cat, TrackingEventType evt) : this() {
        this.cat            = cat;
        this.evt            = evt;
    }

    static int release_version_cached;
    /// <summary>
    /// Runs once, before the first TrackingEvent is built. BaseVersion is split on '.' and only the
    /// leading part is parsed, so "4.10.2" gives 4. If the leading part is not an integer,
    /// int.Parse throws, and that failure resurfaces as a TypeInitializationException on each later
    /// use of the type.
    /// </summary>
    static TrackingEvent() {
        var versionStr = AppVersion.BaseVersion.Split('.');
        release_version_cached = int.Parse(versionStr[0]);
    }

    // main header
    public string               gameId                  { get; set; }
    public TrackingEventCategory cat                    { get; set; }
    public TrackingEventType    evt                     { get; set; }
    public TrackingEventSub1    sub1                    { get; set; }
    public TrackingEventSub2    sub2                    { get; set; }
    public string               sub3                    { get; set; }
    public string               sub4                    { get; set; }
    public string               sub5                    { get; set; }
    public string               sub6                    { get; set; }
    public double               val                     { get; set; }
    public double               val2                    { get; set; }
    public string               txt_val                 { get; set; }
    public double               cnt                     { get; set; }
    public string               playerGuid              { get; set; }
    public string               deviceId                { get; set; }
    public string               playerFbId              { get; set; }
    public string               target_playerGuid       { get; set; }
    public string               target_fbId             { get; set; }
    public string               fb_req_id               { get; set; }
    /// <summary>
    /// No constructor fills this, unlike release_version; it stays 0 unless a caller sets it.
    /// </summary>
    public int					version_number			{ get; set; }
    public int					release_version			{ get; set; }
    public string				platform				{ get; set; }
    public bool					is_payer				{ get; set; }
    public double				bank_balance			{ get; set; }
    public double				experience				{ get; set; }
    public int					level					{ get; set; }
    public int					themesUnlocked			{ get; set; }
    /// <summary>
    /// JsonIgnore keeps dev out of the serialized event.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public bool					dev						{ get; set; }

    /// <summary>
    /// Not serialized; UploadEvent reads it as a routing key, and the value "IAP" marks a purchase
    /// that must also carry sku, usd and txt_val.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public string               mmpName                 { get; set; }
    public bool                 success                 { get; set; }
    public float                secs                    { get; set; }
    public double               usd                     { get; set; } // transactionRealMoneyCost
    public double               discount                { get; set; } // transactionDiscount (%)
    /// <summary>
    /// SpinTracking fills these ulong counters with casts from float and double totals, so
    /// fractional amounts are truncated and negative sources do not map to meaningful values.
    /// </summary>
    public ulong                bet                     { get; set; } // transactionBet
    public ulong                spins                   { get; set; } // transactionSpins
    public ulong                wins                    { get; set; } // transactionWins
    public ulong                coin_source             { get; set; } // transactionCoinsSource
    public ulong                coin_sink               { get; set; } // transactionCoinsSink
    public ulong                exp_source              { get; set; } // transactionExperienceMeterSource
    public ulong                win_multiple            { get; set; } // transactionWinMultiple
    public ulong                win                     { get; set; } // transactionWin (single win amt)
    public ulong                value_add               { get; set; } // transactionValueAdd
    public ulong                vip_exp_source          { get; set; } // vipExperienceMeterSource
    public ulong                vip_exp_sink            { get; set; } // vipExperienceMeterSink
    public ulong                key_source              { get; set; } // transactionKeysSource
    public ulong                keys                    { get; set; } // transactionKeys
    public ulong                vip_bonus               { get; set; } // vipBonusLevel
    public ulong                vip_exp                 { get; set; } // vipExperiance
    public ulong                vip_lvl                 { get; set; } // vipLevel
    public string               tournament              { get; set; } // transactionTournament
    public int                  tournament_length       { get; set; } // transactionTournamentLength
    public ulong                tournament_score        { get; set; } // transactionTournamentScore
    public ulong                tournament_rank         { get; set; } // transactionTournamentRank
    public ulong                tournament_gems_source  { get; set; } // transactionTournamentGemsSource
    public string				tournament_key			{ get; set; } // tournamentKey
    public string				machine					{ get; set; } // transactionMachine
    public string				previous_machine		{ get; set; } // transactionPreviousMachine
    public string				feature					{ get; set; } // progressCounterType
    public string               reward_1                { get; set; } // transactionReward1
    public string               reward_2                { get; set; } // transactionReward2
    public string               store                   { get; set; } // transactionStore
    public string               sku                     { get; set; } // transactionSku
    public string               refer                   { get; set; }
    public string               promo                   { get; set; }
    public string               option                  { get; set; }
    public string               page                    { get; set; } //progressPageOrSlotMachine
    public string               dialog                  { get; set; }
    public string               action                  { get; set; }
    public string				TrackerToken			{ get; set; }
    public string				TrackerName				{ get; set; }
    public string				Network					{ get; set; }
    public string				Campaign				{ get; set; }
    public string				AdGroup					{ get; set; }
    public string				Creative				{ get; set; }
    public string				ClickLabel				{ get; set; }
    public string				AdjustDeviceId			{ get; set; }
    public string				AndroidId				{ get; set; }
    public string				segment					{ get; set; }
    public string				interaction				{ get; set; }
    public string				network					{ get; set; }
    public string				is_forced				{ get; set; }
}
