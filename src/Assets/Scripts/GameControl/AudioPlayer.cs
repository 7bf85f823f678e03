/*
 * Plays game audio through pooled AudioSource components, one queue per sound group, and uses
 * coroutines for per-source fades, pitch ramps and mixer-level fades. A public play method checks
 * its clip and starts the PlaySoundClip coroutine. That coroutine drops a second request for the
 * same clip name within one frame, waits any delay, borrows a source from the group's queue,
 * configures and starts it, polls until it stops, fires the callbacks, then resets the source and
 * puts it back. The Music group shares a single source, so a new track first fades the old one out
 * and then fades itself in. A group plays nothing until SetGroupEnabled has registered it as
 * enabled. Mixer fades move the exposed musicVolume and sfxVolume parameters between -80 and the
 * levels read in Awake, while source fades share one AudioFadeController per source so that a
 * newer fade cancels an older one.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;


/// <summary>
/// This handles all audio in the game.
/// AudioSources are kept in separate pool queues.
/// Users can play an audioclip with an FCSoundClip or FCMusicClip, both of which hold on to an AudioClip
/// and a MixerGroup type.
/// It is also possible to set the group volume using SetGroupVolume(), or to
/// fade it with FadeMixer().
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    /// <summary>
    /// Bundles the settings of one play request and is the argument type of OnSoundPlay and
    /// OnSoundStop; the play methods below take the same settings as separate parameters instead.
    /// </summary>
    public class PlayParams
    {
        public float volume;                 //< 0.0-1.0
    public AudioClip clip;               //< clip to play, Should be null if clipName is not null
    public string clipName;              //< string name of the clip, Should be null if clip is not null
    public bool loop;                    //< Whether or not to loop the clip forever, or play once
    public float delay;                  //< Start playing this many seconds after being triggered
    public bool music;                   //< in music or sfx group
    public float pitch;
    public float jumpToTimeInClip;
    public float pan;
    }

    /// <summary>
    /// Each value is a dictionary key for the pools and enabled flags, and PlaySoundClip also casts
    /// it to AudioSource.priority, where Unity treats 0 as highest. Music therefore outranks
    /// Important, which outranks EverythingElse, so renumbering these members changes playback
    /// priority.
    /// </summary>
    public enum SoundGroup
    {
        Music = 0,
        Important = 1,
        EverythingElse = 2
    }

    /// <summary>
    /// Members without an explicit value take the previous value plus one, so the UI block runs
    /// from None = 0 to UI_Unlock_Unlock = 7. Inserting a member in the middle of a range shifts
    /// every later implicit value in that range.
    /// </summary>
    public enum SoundType
    {
        None,
        UI_ButtonClick,
        UI_SpinButtonClick,
        UI_Unlock_Music,
        UI_Unlock_KeyHit,
        UI_Unlock_LockSpin,
        UI_Unlock_Popup,
        UI_Unlock_Unlock,

        Menu_BounceClosed = 100,
        Menu_SlideClosedOut,
        Menu_SlideOpenIn,
        Menu_ThemeSelectorClick,
        Menu_Music,
        Menu_Music_2,
        Menu_Gift,
        Menu_Coins,
		Menu_PageSlideLeft,
		Menu_PageSlideRight,

        BuyScreen_PinDrop = 200,
        BuyScreen_Shuffle,

        Collection_PickedPiece = 600,
        Bonus_SymbolHit = 700,
        Bonus_SuspenseSequence,
        Bonus_SuspenseEndBust,
        Bonus_SuspenseEndWin,
        Expanding_Symbol,
        Bonus_SymbolHit1,
        Bonus_SymbolHit2,
        Bonus_SymbolHit3,

        FrenzyMode_Music,
        ReelSpinLoop,
        ReelStop,

        Pachinko_Basket_Low = 750,
        Pachinko_Basket_Medium,
        Pachinko_Basket_High,
        Pachinko_Ball_Recharge,

        /// <summary>
        /// Jackpot_Start = 800 through Jackpot_StarExplode = 806 leaves no gap before Reward_Coins
        /// = 807. A member added after Jackpot_StarExplode would therefore take 807 and share its
        /// value with Reward_Coins.
        /// </summary>
        Jackpot_Start = 800,
        Jackpot_ChestOpen,
        Jackpot_ChestClose,
        Jackpot_ShimmerLoop,
        Jackpot_DiceRollStart,
        Jackpot_DiceRollEnd,
        Jackpot_StarExplode,

        Reward_Coins = 807,
        Reward_Stars,
        Reward_VIP,
        Reward_MaxBet,
        Reward_Key,

        BigWin = 875,

        /// <summary>
        /// This range counts up implicitly from 900 to CoinAccentLoop = 932, which leaves 933 to
        /// 949 free before BoostAccent = 950. Line order, not the name, sets each value, so
        /// GenericBigWin1 is 912 but GenericBigWin0 is 926.
        /// </summary>
        WinAccent1 = 900,
        WinAccent2,
        WinAccent3,
        WinAccents,
        WinAccentBig,
        CoinAccent,
        CoinAccentEnd,
        StarAccent,
        WinLineWhoosh,
        StarAccentEnd,
        CoinHit,
        BonusFlyBy,

        GenericBigWin1,
        GenericBigWin2,
        GenericBigWin3,
        GenericBigWin4,
        GenericBigWin5,
        GenericBigWin6,
        Bonus_PickGood_1,
        Bonus_PickGood_2,
        Bonus_PickGood_3,
        Bonus_PickGood_4,
        Bonus_PickGood_5,

        Bonus_PickBad_1,
        Bonus_PickBad_2,
        Bonus_PickBad_3,

        GenericBigWin0,

        GenericBigWinStart,
        GenericBigWin7,
        GenericBigWin8,
        GenericBigWin9,

		CoinAccentStart,
		CoinAccentLoop,

		BoostAccent = 950,

        BonusWheel_BgMusic = 970,
        BonusWheel_ButtonClickChime,
        BonusWheel_DailyUpgradeAppearLand,
        BonusWheel_PaddleClickSingle,
        BonusWheel_PrizeSelectEnding,
        BonusWheel_SpinButtonTextAppear,
        BonusWheel_WheelSpinSequence,
        BonusWheel_WheelTiltWhoosh,

        #region Sounds
        /// <summary>
        /// From here on, each hundred-block starts with MusicLoop through Pachinko_Peg_Bounce at
        /// offsets 0 to 6, so Reel_Stop_2100 is 2104. The Special_ members after them do not share
        /// offsets between blocks: Special_ScatterHit_1 is 1117 in the 1100 block but 1809 in the
        /// 1800 block.
        /// </summary>
        MusicLoop_1000 = 1000,
        BonusGame_MusicLoop_1000 = 1001,
        WinAccents_1000 = 1002,
        Reel_Start_1000 = 1003,
        Reel_Stop_1000 = 1004,
        Reel_FinalStop_1000 = 1005,
        Pachinko_Peg_Bounce_1000 = 1006,
        Expanding_Symbol_1000 = 1007,

        MusicLoop_1100 = 1100,
        BonusGame_MusicLoop_1100 = 1101,
        WinAccents_1100 = 1102,
        Reel_Start_1100 = 1103,
        Reel_Stop_1100 = 1104,
        Reel_FinalStop_1100 = 1105,
        Pachinko_Peg_Bounce_1100 = 1106,
        Special_ToFreeSpins_1100 = 1107,
        Special_FromFreeSpins_1100 = 1108,
        Special_WildHit_1100 = 1109,
        Special_SpinLoop_1100 = 1110,
        Special_ReelSpinLoop_1100 = 1111,
        Special_SuspenseSequence_1100 = 1112,
        Special_BigWin_1100 = 1113,
        Special_BigWinMusic_Medium_1100 = 1114,
        Special_BigWinMusic_Big_1100 = 1115,
        Special_BigWinMusic_Huge_1100 = 1116,
        Special_ScatterHit_1_1100 = 1117,
        Special_ScatterHit_2_1100 = 1118,
        Special_ScatterHit_3_1100 = 1119,
        Special_ToBonusGame_1100 = 1120,
        Special_BonusHit_1_1100 = 1121,
        Special_BonusHit_2_1100 = 1122,
        Special_BonusHit_3_1100 = 1123,
        Special_Bg_Long_1100 = 1124,
        Special_Bg_Short_1100 = 1125,
        Special_Mid7Hit_1100 = 1126,
        Special_WildFull_1100 = 1127,

        MusicLoop_1200 = 1200,
        BonusGame_MusicLoop_1200 = 1201,
        WinAccents_1200 = 1202,
        Reel_Start_1200 = 1203,
        Reel_Stop_1200 = 1204,
        Reel_FinalStop_1200 = 1205,
        Pachinko_Peg_Bounce_1200 = 1206,

        MusicLoop_1300 = 1300,
        BonusGame_MusicLoop_1300 = 1301,
        WinAccents_1300 = 1302,
        Reel_Start_1300 = 1303,
        Reel_Stop_1300 = 1304,
        Reel_FinalStop_1300 = 1305,
        Pachinko_Peg_Bounce_1300 = 1306,
        Special_ToFreeSpins_1300 = 1307,
        Special_FromFreeSpins_1300 = 1308,
        Special_WildHit_1300 = 1309,
        Special_SpinLoop_1300 = 1310,
        Special_ReelSpinLoop_1300 = 1311,
        Special_SuspenseSequence_1300 = 1312,
        Special_BigWin_1300 = 1313,
        Special_BigWinMusic_Medium_1300 = 1314,
        Special_BigWinMusic_Big_1300 = 1315,
        Special_BigWinMusic_Huge_1300 = 1316,
        Special_ScatterHit_1_1300 = 1317,
        Special_ScatterHit_2_1300 = 1318,
        Special_ScatterHit_3_1300 = 1319,
        Special_ToBonusGame_1300 = 1320,
        Special_BonusHit_1_1300 = 1321,
        Special_BonusHit_2_1300 = 1322,
        Special_BonusHit_3_1300 = 1323,
        Special_FreeSpinsMusicLoop_1300 = 1324,
        Special_ExpandingWild_1300 = 1325,

        MusicLoop_1400 = 1400,
        BonusGame_MusicLoop_1400 = 1401,
        WinAccents_1400 = 1402,
        Reel_Start_1400 = 1403,
        Reel_Stop_1400 = 1404,
        Reel_FinalStop_1400 = 1405,
        Pachinko_Peg_Bounce_1400 = 1406,

        MusicLoop_1500 = 1500,
        BonusGame_MusicLoop_1500 = 1501,
        WinAccents_1500 = 1502,
        Reel_Start_1500 = 1503,
        Reel_Stop_1500 = 1504,
        Reel_FinalStop_1500 = 1505,
        Pachinko_Peg_Bounce_1500 = 1506,
        Special_ToFreeSpins_1500 = 1507,
        Special_FromFreeSpins_1500 = 1508,
        Special_WildHit_1500 = 1509,
        Special_SpinLoop_1500 = 1510,
        Special_ReelSpinLoop_1500 = 1511,
        Special_SuspenseSequence_1500 = 1512,
        Special_BigWin_1500 = 1513,
        Special_BigWinMusic_Medium_1500 = 1514,
        Special_BigWinMusic_Big_1500 = 1515,
        Special_BigWinMusic_Huge_1500 = 1516,
        Special_ScatterHit_1_1500 = 1517,
        Special_ScatterHit_2_1500 = 1518,
        Special_ScatterHit_3_1500 = 1519,
        Special_ToBonusGame_1500 = 1520,
        Special_BonusHit_1_1500 = 1521,
        Special_BonusHit_2_1500 = 1522,
        Special_BonusHit_3_1500 = 1523,
        Special_FreeSpinsMusicLoop_1500 = 1524,

        MusicLoop_1600 = 1600,
        BonusGame_MusicLoop_1600 = 1601,
        WinAccents_1600 = 1602,
        Reel_Start_1600 = 1603,
        Reel_Stop_1600 = 1604,
        Reel_FinalStop_1600 = 1605,
        Pachinko_Peg_Bounce_1600 = 1606,

        MusicLoop_1700 = 1700,
        BonusGame_MusicLoop_1700 = 1701,
        WinAccents_1700 = 1702,
        Reel_Start_1700 = 1703,
        Reel_Stop_1700 = 1704,
        Reel_FinalStop_1700 = 1705,
        Pachinko_Peg_Bounce_1700 = 1706,
        Special_ToFreeSpins_1700 = 1707,
        Special_FromFreeSpins_1700 = 1708,
        Special_WildHit_1700 = 1709,
        Special_SpinLoop_1700 = 1710,
        Special_ReelSpinLoop_1700 = 1711,
        Special_SuspenseSequence_1700 = 1712,
        Special_BigWin_1700 = 1713,
        Special_BigWinMusic_Medium_1700 = 1714,
        Special_BigWinMusic_Big_1700 = 1715,
        Special_BigWinMusic_Huge_1700 = 1716,
        Special_ScatterHit_1_1700 = 1717,
        Special_ScatterHit_2_1700 = 1718,
        Special_ScatterHit_3_1700 = 1719,
        Special_ToBonusGame_1700 = 1720,
        Special_BonusHit_1_1700 = 1721,
        Special_BonusHit_2_1700 = 1722,
        Special_BonusHit_3_1700 = 1723,
        Special_Bg_Long_1700 = 1724,
        Special_Bg_Short_1700 = 1725,
        Special_Mid7Hit_1700 = 1726,
        Special_FreeSpinsMusicLoop_1700 = 1727,

        MusicLoop_1800 = 1800,
        BonusGame_MusicLoop_1800 = 1801,
        WinAccents_1800 = 1802,
        Reel_Start_1800 = 1803,
        Reel_Stop_1800 = 1804,
        Reel_FinalStop_1800 = 1805,
        Pachinko_Peg_Bounce_1800 = 1806,
        Special_ToFreeSpins_1800 = 1807,
        Special_FromFreeSpins_1800 = 1808,
        Special_ScatterHit_1_1800 = 1809,
        Special_WildHit_1800 = 1810,
        Special_SpinLoop_1800 = 1811,
        Special_ReelSpinLoop_1800 = 1812,
        Special_BigWin_1800 = 1813,
        Special_BigWinMusic_Medium_1800 = 1814,
        Special_BigWinMusic_Big_1800 = 1815,
        Special_BigWinMusic_Huge_1800 = 1816,
        Special_SuspenseSequence_1800 = 1817,
        Special_ScatterHit_2_1800 = 1818,
        Special_ScatterHit_3_1800 = 1819,
        Special_FreeSpinsMusicLoop_1800 = 1820,

        MusicLoop_1900 = 1900,
        BonusGame_MusicLoop_1900 = 1901,
        WinAccents_1900 = 1902,
        Reel_Start_1900 = 1903,
        Reel_Stop_1900 = 1904,
        Reel_FinalStop_1900 = 1905,
        Pachinko_Peg_Bounce_1900 = 1906,
        Special_ToFreeSpins_1900 = 1907,
        Special_FromFreeSpins_1900 = 1908,
        Special_WildHit_1900 = 1909,
        Special_SpinLoop_1900 = 1910,
        Special_ReelSpinLoop_1900 = 1911,
        Special_SuspenseSequence_1900 = 1912,
        Special_BigWin_1900 = 1913,
        Special_BigWinMusic_Medium_1900 = 1914,
        Special_BigWinMusic_Big_1900 = 1915,
        Special_BigWinMusic_Huge_1900 = 1916,
        Special_ScatterHit_1_1900 = 1917,
        Special_ScatterHit_2_1900 = 1918,
        Special_ScatterHit_3_1900 = 1919,
        Special_ToBonusGame_1900 = 1920,
        Special_BonusHit_1_1900 = 1921,
        Special_BonusHit_2_1900 = 1922,
        Special_BonusHit_3_1900 = 1923,
        Special_FreeSpins_1900 = 1924,

        MusicLoop_2000 = 2000,
        BonusGame_MusicLoop_2000 = 2001,
        WinAccents_2000 = 2002,
        Reel_Start_2000 = 2003,
        Reel_Stop_2000 = 2004,
        Reel_FinalStop_2000 = 2005,
        Pachinko_Peg_Bounce_2000 = 2006,
        Special_ToFreeSpins_2000 = 2007,
        Special_FromFreeSpins_2000 = 2008,
        Special_WildHit_2000 = 2009,
        Special_SpinLoop_2000 = 2010,
        Special_ReelSpinLoop_2000 = 2011,
        Special_SuspenseSequence_2000 = 2012,
        Special_BigWin_2000 = 2013,
        Special_BigWinMusic_Medium_2000 = 2014,
        Special_BigWinMusic_Big_2000 = 2015,
        Special_BigWinMusic_Huge_2000 = 2016,
        Special_ScatterHit_1_2000 = 2017,
        Special_ScatterHit_2_2000 = 2018,
        Special_ScatterHit_3_2000 = 2019,
        Special_ToBonusGame_2000 = 2020,
        Special_BonusHit_1_2000 = 2021,
        Special_BonusHit_2_2000 = 2022,
        Special_BonusHit_3_2000 = 2023,
        Special_FreeSpins_2000 = 2024,

        MusicLoop_2100 = 2100,
        BonusGame_MusicLoop_2100 = 2101,
        WinAccents_2100 = 2102,
        Reel_Start_2100 = 2103,
        Reel_Stop_2100 = 2104,
        Reel_FinalStop_2100 = 2105,
        Pachinko_Peg_Bounce_2100 = 2106,
        Special_ToFreeSpins_2100 = 2107,
        Special_FromFreeSpins_2100 = 2108,
        Special_WildHit_2100 = 2109,
        Special_SpinLoop_2100 = 2110,
        Special_ReelSpinLoop_2100 = 2111,
        Special_SuspenseSequence_2100 = 2112,
        Special_BigWin_2100 = 2113,
        Special_BigWinMusic_Medium_2100 = 2114,
        Special_BigWinMusic_Big_2100 = 2115,
        Special_BigWinMusic_Huge_2100 = 2116,
        Special_ScatterHit_1_2100 = 2117,
        Special_ScatterHit_2_2100 = 2118,
        Special_ScatterHit_3_2100 = 2119,
        Special_ToBonusGame_2100 = 2120,
        Special_BonusHit_1_2100 = 2121,
        Special_BonusHit_2_2100 = 2122,
        Special_BonusHit_3_2100 = 2123,
        Special_FreeSpins_2100 = 2124,        
        Special_Animation_Full_Land_2100 = 2125,
        Special_Animation_Splash_Off_2100 = 2126,
        Special_Animation_Splash_On_2100 = 2127,
        Special_TigerHit_1_2100 = 2128,
        Special_TigerHit_2_2100 = 2129,
        Special_TigerHit_3_2100 = 2130,
        Special_TigerWin_2100 = 2131,

        MusicLoop_2200 = 2200,
        BonusGame_MusicLoop_2200 = 2201,
        WinAccents_2200 = 2202,
        Reel_Start_2200 = 2203,
        Reel_Stop_2200 = 2204,
        Reel_FinalStop_2200 = 2205,
        Pachinko_Peg_Bounce_2200 = 2206,
        Special_ToFreeSpins_2200 = 2207,
        Special_FromFreeSpins_2200 = 2208,
        Special_WildHit_2200 = 2209,
        Special_SpinLoop_2200 = 2210,
        Special_ReelSpinLoop_2200 = 2211,
        Special_SuspenseSequence_2200 = 2212,
        Special_BigWin_2200 = 2213,
        Special_BigWinMusic_Medium_2200 = 2214,
        Special_BigWinMusic_Big_2200 = 2215,
        Special_BigWinMusic_Huge_2200 = 2216,
        Special_ScatterHit_1_2200 = 2217,
        Special_ScatterHit_2_2200 = 2218,
        Special_ScatterHit_3_2200 = 2219,
        Special_ToBonusGame_2200 = 2220,
        Special_FreeSpins_2200 = 2221,
        Special_MultiplierReveal_01_2200 = 2222,
        Special_MultiplierReveal_02_2200 = 2223,
        Special_MultiplierReveal_03_2200 = 2224,
        Special_RedPacked_01_2200 = 2225,
        Special_RedPacked_02_2200 = 2226,

        MusicLoop_2300 = 2300,
        BonusGame_MusicLoop_2300 = 2301,
        WinAccents_2300 = 2302,
        Reel_Start_2300 = 2303,
        Reel_Stop_2300 = 2304,
        Reel_FinalStop_2300 = 2305,
        Pachinko_Peg_Bounce_2300 = 2306,

        MusicLoop_2400 = 2400,
        BonusGame_MusicLoop_2400 = 2401,
        WinAccents_2400 = 2402,
        Reel_Start_2400 = 2403,
        Reel_Stop_2400 = 2404,
        Reel_FinalStop_2400 = 2405,
        Pachinko_Peg_Bounce_2400 = 2406,

        MusicLoop_2500 = 2500,
        BonusGame_MusicLoop_2500 = 2501,
        WinAccents_2500 = 2502,
        Reel_Start_2500 = 2503,
        Reel_Stop_2500 = 2504,
        Reel_FinalStop_2500 = 2505,
        Pachinko_Peg_Bounce_2500 = 2506,

        MusicLoop_2600 = 2600,
        BonusGame_MusicLoop_2600 = 2601,
        WinAccents_2600 = 2602,
        Reel_Start_2600 = 2603,
        Reel_Stop_2600 = 2604,
        Reel_FinalStop_2600 = 2605,
        Pachinko_Peg_Bounce_2600 = 2606,

        MusicLoop_2700 = 2700,
        BonusGame_MusicLoop_2700 = 2701,
        WinAccents_2700 = 2702,
        Reel_Start_2700 = 2703,
        Reel_Stop_2700 = 2704,
        Reel_FinalStop_2700 = 2705,
        Pachinko_Peg_Bounce_2700 = 2706,

        MusicLoop_2800 = 2800,
        BonusGame_MusicLoop_2800 = 2801,
        WinAccents_2800 = 2802,
        Reel_Start_2800 = 2803,
        Reel_Stop_2800 = 2804,
        Reel_FinalStop_2800 = 2805,
        Pachinko_Peg_Bounce_2800 = 2806,

        MusicLoop_2900 = 2900,
        BonusGame_MusicLoop_2900 = 2901,
        WinAccents_2900 = 2902,
        Reel_Start_2900 = 2903,
        Reel_Stop_2900 = 2904,
        Reel_FinalStop_2900 = 2905,
        Pachinko_Peg_Bounce_2900 = 2906,

        MusicLoop_3000 = 3000,
        BonusGame_MusicLoop_3000 = 3001,
        WinAccents_3000 = 3002,
        Reel_Start_3000 = 3003,
        Reel_Stop_3000 = 3004,
        Reel_FinalStop_3000 = 3005,
        Pachinko_Peg_Bounce_3000 = 3006,

        MusicLoop_3100 = 3100,
        BonusGame_MusicLoop_3100 = 3101,
        WinAccents_3100 = 3102,
        Reel_Start_3100 = 3103,
        Reel_Stop_3100 = 3104,
        Reel_FinalStop_3100 = 3105,
        Pachinko_Peg_Bounce_3100 = 3106,

        MusicLoop_3200 = 3200,
        BonusGame_MusicLoop_3200 = 3201,
        WinAccents_3200 = 3202,
        Reel_Start_3200 = 3203,
        Reel_Stop_3200 = 3204,
        Reel_FinalStop_3200 = 3205,
        Pachinko_Peg_Bounce_3200 = 3206,

        MusicLoop_3300 = 3300,
        BonusGame_MusicLoop_3300 = 3301,
        WinAccents_3300 = 3302,
        Reel_Start_3300 = 3303,
        Reel_Stop_3300 = 3304,
        Reel_FinalStop_3300 = 3305,
        Pachinko_Peg_Bounce_3300 = 3306,

        MusicLoop_3400 = 3400,
        BonusGame_MusicLoop_3400 = 3401,
        WinAccents_3400 = 3402,
        Reel_Start_3400 = 3403,
        Reel_Stop_3400 = 3404,
        Reel_FinalStop_3400 = 3405,
        Pachinko_Peg_Bounce_3400 = 3406,

        MusicLoop_3500 = 3500,
        BonusGame_MusicLoop_3500 = 3501,
        WinAccents_3500 = 3502,
        Reel_Start_3500 = 3503,
        Reel_Stop_3500 = 3504,
        Reel_FinalStop_3500 = 3505,
        Pachinko_Peg_Bounce_3500 = 3506,

        MusicLoop_3600 = 3600,
        BonusGame_MusicLoop_3600 = 3601,
        WinAccents_3600 = 3602,
        Reel_Start_3600 = 3603,
        Reel_Stop_3600 = 3604,
        Reel_FinalStop_3600 = 3605,
        Pachinko_Peg_Bounce_3600 = 3606,

        MusicLoop_3700 = 3700,
        BonusGame_MusicLoop_3700 = 3701,
        WinAccents_3700 = 3702,
        Reel_Start_3700 = 3703,
        Reel_Stop_3700 = 3704,
        Reel_FinalStop_3700 = 3705,
        Pachinko_Peg_Bounce_3700 = 3706,

        MusicLoop_3800 = 3800,
        BonusGame_MusicLoop_3800 = 3801,
        WinAccents_3800 = 3802,
        Reel_Start_3800 = 3803,
        Reel_Stop_3800 = 3804,
        Reel_FinalStop_3800 = 3805,
        Pachinko_Peg_Bounce_3800 = 3806,

        MusicLoop_3900 = 3900,
        BonusGame_MusicLoop_3900 = 3901,
        WinAccents_3900 = 3902,
        Reel_Start_3900 = 3903,
        Reel_Stop_3900 = 3904,
        Reel_FinalStop_3900 = 3905,
        Pachinko_Peg_Bounce_3900 = 3906,

        MusicLoop_4000 = 4000,
        BonusGame_MusicLoop_4000 = 4001,
        WinAccents_4000 = 4002,
        Reel_Start_4000 = 4003,
        Reel_Stop_4000 = 4004,
        Reel_FinalStop_4000 = 4005,
        Pachinko_Peg_Bounce_4000 = 4006

        #endregion
    };

    public static readonly float CLASSIC_COIN_SOUND_LENGTH = 0.17f;


    public Action<PlayParams> OnSoundPlay;
    public Action<PlayParams> OnSoundStop;
	
    //group volume controled by Options menu
    [Range(0,1)]
    public float _masterVolumeSound = 1f;
    /// <summary>
    /// Awake overwrites this with the mixer's musicVolume parameter, so any Inspector value is
    /// lost. FadeMixerCor fades the Music group up to this level and fades every other group up to
    /// _maxSFXVolume.
    /// </summary>
    public float _maxMusicVolume;
    public float _maxSFXVolume;

    //dictionaries for each sound group
    Dictionary<SoundGroup, Queue<AudioSource>> _sources = new Dictionary<SoundGroup, Queue<AudioSource>>();
    /// <summary>
    /// Empty after Awake; a group gets an entry only through SetGroupEnabled. PlaySoundClip drops
    /// every request for a group whose entry is missing or false.
    /// </summary>
    Dictionary<SoundGroup, bool> _groupEnabled = new Dictionary<SoundGroup, bool>();
    /// <summary>
    /// Number of AudioSources that CreateAudioSources builds per group. The 20 Important sources
    /// allow up to 20 overlapping effects, and further requests are dropped while all of them are
    /// busy. Music has one source shared by every track. Awake never builds EverythingElse, so that
    /// group has no queue.
    /// </summary>
    Dictionary<SoundGroup, int> _poolSizes = new Dictionary<SoundGroup, int>(){
        {SoundGroup.EverythingElse, 0},
		{SoundGroup.Important, 20}, 
        {SoundGroup.Music, 1}
    };
    /// <summary>
    /// Maps a looping clip's name to the source most recently started with it, so a second looping
    /// play of the same clip replaces the entry. StopSoundClipCor removes entries, and
    /// ChangePitchOfLoopingClipCor runs only while the name is present.
    /// </summary>
    Dictionary<string, AudioSource> _loopingSounds = new Dictionary<string, AudioSource>();

    //fade controllers to stop sounds
    Dictionary<AudioSource, AudioFadeController> _fadeControllers = new Dictionary<AudioSource, AudioFadeController>();
    /// <summary>
    /// PlaySoundClip sets this on each Music request. FadeAudioSource compares against it to skip
    /// fades of the music while the persisted sounds setting is off.
    /// </summary>
    public AudioSource _musicAudioSource;
    public bool _musicFaded = false;

    /// <summary>
    /// Assigned in Awake; if a second AudioPlayer wakes, it replaces the first one here.
    /// </summary>
    public static AudioPlayer instance;

    /// <summary>
    /// Must expose float parameters named musicVolume and sfxVolume, because Awake, SetGroupVolume,
    /// GetGroupVolume and the mixer fades read and write them by those names.
    /// </summary>
    public AudioMixer _masterMixer;

    //mixer groups
    public AudioMixerGroup _sfxDefaultMixerGroup;
    /// <summary>
    /// These group fields are the targets of the name mapping in PlaySoundClip. A clip's mixer
    /// group is matched by name and replaced by the matching field here, so the clip's own group
    /// object is never assigned directly.
    /// </summary>
    public AudioMixerGroup _musicDefaultMixerGroup;
    public AudioMixerGroup _importantDefaultMixerGroup;
    public AudioMixerGroup _coinSoundsMixerGroup;
    public AudioMixerGroup _secondaryMusicMixerGroup;

    [HideInInspector]
    public AudioPlayerGlobalAudio _globalAudio;

    /// <summary>
    /// Cached result of loading the FirstMusic resource. It is null until LoadLobbyMusic finishes,
    /// and stays null if the resource is not an AudioClip.
    /// </summary>
    AudioClip _lobbyMusic;

    /// <summary>
    /// Maps a clip name to the Time.time of its latest play request, so PlaySoundClip can ignore a
    /// second request for that name in the same frame. Only ClearSoundsPlayingDictionary removes
    /// entries.
    /// </summary>
    Dictionary<string, float> _soundsPlayingDictionary = new Dictionary<string, float>();

    /// <summary>
    /// Runs once on load: it keeps this object alive across scene loads, empties the tables, builds
    /// the Music and Important pools, and reads the mixer's current group volumes to use as fade-up
    /// targets.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        instance = this;

        // Clearing must come before CreateAudioSources, because Dictionary.Add throws when a group
        // key already exists.
        _groupEnabled.Clear();
        _sources.Clear();
        _fadeControllers.Clear();

        //necessary until the UI stops using them.
        CreateAudioSources(SoundGroup.Music);
        CreateAudioSources(SoundGroup.Important);

        // Read only once here, so later changes made through SetGroupVolume do not move the level
        // that FadeMixerCor fades up to.
        _masterMixer.GetFloat("musicVolume", out _maxMusicVolume);
        _masterMixer.GetFloat("sfxVolume", out _maxSFXVolume);

        if (!Application.isPlaying)
            return;
    }

    void Start()
    {
    }

    //create a queue of audio source components and add them to the (1) fadeController dictionary,
    //and the (2) sources dictionary.  Queue is used to fetch first available AudioSource, and 
    //used again when source is finished playing a clip.
    void CreateAudioSources(SoundGroup group)
    {
        // Each pool slot becomes one child GameObject with an AudioSource. The name uses the queue
        // count before the enqueue, so the Important pool is named "audio source: Important 0"
        // through "audio source: Important 19".
        var newSourceQueue = new Queue<AudioSource>();
        // Add throws if the group already has a queue, so each group can be created only once per
        // Awake.
        _sources.Add(group, newSourceQueue);
        for (int i = 0; i < _poolSizes[group]; i++)
        {
            var newSourceObject = new GameObject("audio source: " + group + " " + newSourceQueue.Count);
            // Parenting the source objects to this object makes them persist across scene loads
            // together with it.
            newSourceObject.transform.parent = transform;
            var source = newSourceObject.AddComponent<AudioSource>();
            newSourceQueue.Enqueue(source);

            // Each pooled source gets its own fade controller; StopSoundClipCor refuses to fade
            // any source that lacks one.
            _fadeControllers.Add(source, new AudioFadeController());
        }
    }

    /// <summary>
    /// Forgets every recorded request time, so the next request for any clip passes the same-frame
    /// check.
    /// </summary>
    public void ClearSoundsPlayingDictionary()
    {
        _soundsPlayingDictionary.Clear();
    }

    /// <summary>
    /// Works in two passes. The first call starts loading the clip and returns. LoadLobbyMusic
    /// calls back here once both the clip and MusicController exist, and that call, or any later
    /// one, hands the cached clip to MusicController.
    /// </summary>
    public void PlayLobbyMusic()
    {
        // Loading starts only when no clip is cached and no load is running, so calls made during
        // a load never start a second load.
        if(_lobbyMusic == null && _loadLobbyMusicCor == null)
        {
            _loadLobbyMusicCor = LoadLobbyMusic();
            StartCoroutine(_loadLobbyMusicCor);
        }
        else 
        {
            FCMusicClip clip = new FCMusicClip();
            clip._audioClip = _lobbyMusic;

            MusicController.instance.Play(clip, false, 0, 100, 1f);
        }
    }

    /// <summary>
    /// Holds the running load coroutine; a non-null value means a load is in progress.
    /// </summary>
    IEnumerator _loadLobbyMusicCor;

    IEnumerator LoadLobbyMusic() 
    {
        // Loads asynchronously from a Resources folder, yielding one frame per check until isDone
        // so the load does not block a frame.
        ResourceRequest goRequest = Resources.LoadAsync("FirstMusic");

        while(!goRequest.isDone)
        {
            yield return 1;
        }

        // The as cast gives null when the asset is missing or is not an AudioClip.
        _lobbyMusic = goRequest.asset as AudioClip;  

        // Waits for MusicController to exist, because PlayLobbyMusic plays through its instance.
        while(MusicController.instance == null)
        {
            yield return 1;
        }

        // The coroutine field is still set at this point, so this call skips the load branch and
        // plays. Clearing the field afterwards allows a later call to reload if the clip is still
        // null.
        PlayLobbyMusic();
        _loadLobbyMusicCor = null;
    }

    #region sound coroutines

    /// <summary>
    /// Core play routine shared by every play method: it filters repeats, waits, borrows a source,
    /// configures and starts it, optionally fades music, polls until playback ends, fires
    /// callbacks, and returns the source to its queue. A request that finds its group disabled or
    /// its queue empty ends without playing and without calling any callback.
    /// </summary>
    IEnumerator PlaySoundClip(AudioClip clip, SoundGroup group, bool looping, AudioMixerGroup mixer, float delay, Action<AudioSource> sourceCb, float jumpToTimeInClip, float pan, float pitch, float volume, Action<AudioSource> finishCb = null, Action<AudioSource> almostFinishCb = null, float stopAfterTime = 0.0f)
    {
        if (clip == null)
        {
            yield break;
        }

        //If sound is already playing, ignore the call to play
        if (_soundsPlayingDictionary.ContainsKey(clip.name))
        {
            // Time.time is identical for every call within one frame, so two requests for one clip
            // name in one frame play only once. The check uses names, so different clips that
            // share a name also collapse into one.
            if (_soundsPlayingDictionary [clip.name] == Time.time)
            {
                //Already playing this frame, return
                yield break;
            }
            // The time is recorded before the delay and group checks, so a request dropped later
            // still blocks same-name requests for the rest of this frame.
            _soundsPlayingDictionary [clip.name] = Time.time;
        } else
        {
            _soundsPlayingDictionary [clip.name] = Time.time;
        }

        //delay can be used to line up sounds

        if (delay > 0f)
        {
            // The group checks run after this wait, so disabling a group during the delay cancels
            // the sound.
            yield return new WaitForSeconds(delay);
        }

        // A group with no enabled entry, such as one never passed to SetGroupEnabled, or with no
        // queue, such as EverythingElse, ends here.
        if (!_groupEnabled.ContainsKey(group) || !_sources.ContainsKey(group))
        {
            yield break;
        }

        if (!_groupEnabled[group])
        {
            yield break;
        }

        //get a source, if available
        if (_sources[group].Count > 0)
        {
            // Dequeuing marks the source as busy; it goes back on the queue only after playback
            // ends, at the bottom of this method.
            AudioSource source = _sources[group].Dequeue();

            bool playClip = true;

            //if we're dealing with music, make sure we don't
            //pound whatever is already being played (unless its the same...)
            if (group == SoundGroup.Music)
            {
                // The Music source is put straight back, so the queue always offers its single
                // source and every music request reuses that same AudioSource.
                _sources[group].Enqueue(source);
                if (source.isPlaying && source.clip == clip)
                {
                    // Requesting the track that is already playing leaves it running untouched.
                    // The callbacks, the stop timer and the looping entry below still apply.
                    playClip = false;
                }

                //fade out a different clip that is still playing
                if (source.isPlaying && source.clip != clip)
                {
                    // Fades the old track out over 0.5 s. At 60 frames per second, t grows by
                    // about 0.033 per frame and reaches 1 after about 30 frames. Lerp clamps t, so
                    // the last step lands exactly on 0.
                    float time = 0f;
                    float totalTime = 0.5f;
                    float t = 0f;
                    float startVolume = source.volume;
                    float endVolume = 0f;

                    while (t < 1f)
                    {
                        time += Time.deltaTime;
                        t = time / totalTime;

                        source.volume = Mathf.Lerp(startVolume, endVolume, t);
                        yield return 1;
                    }

                    // Stopping after the fade frees the source for the new clip assigned below.
                    source.Stop();
                }

                _musicAudioSource = source;
            }
            
            if (playClip)
            {
                source.clip = clip;

                //priority
                source.priority = (int)group;

                //mixers
                if (mixer == null)
                {
                    //If mixer is null, set it to the default grouo's mixer group

                    if (group == SoundGroup.Music)
                    {
                        // Without a mixer, Music goes to the music group and every other group
                        // goes to the sfx group. The Important group field is used only when a
                        // clip's mixer is named for it.
                        source.outputAudioMixerGroup = _musicDefaultMixerGroup;
                    } else
                    {
                        source.outputAudioMixerGroup = _sfxDefaultMixerGroup;
                    }

                } else
                {
                    //if the user wants to use one of the secondary music mixers.

                    switch (mixer.name)
                    {
                    // The clip's mixer group is matched by name only and replaced with this
                    // player's own field. A group named Coin Sounds from any mixer is therefore
                    // routed to _coinSoundsMixerGroup.
                    case "Important SFX":
                        {
                            mixer = _importantDefaultMixerGroup;
                            break;
                        }
                    case "Music":
                        {
                            mixer = _musicDefaultMixerGroup;
                            break;
                        }
                    case "SFX":
                        {
                            mixer = _sfxDefaultMixerGroup;
                            break;
                        }

                    case "Coin Sounds":
                        {
                            mixer = _coinSoundsMixerGroup;
                            break;
                        }
                    case "Secondary Music":
                        {
                            mixer = _secondaryMusicMixerGroup;
                            break;
                        }

                    // Any other name is sent to the sfx group rather than to the clip's own group.
                    default:
                        {
                            mixer = _sfxDefaultMixerGroup;
                            break;
                        }
                    }

                    source.outputAudioMixerGroup = mixer;
                }

                // The requested volume is scaled linearly by the master volume, so 0.8 with a
                // master of 0.5 gives 0.4. The product is fixed when playback starts, so later
                // master changes do not reach sounds already playing.
                source.volume = volume * _masterVolumeSound;

                //loop it?
                source.loop = looping;

                //pan left or right
                source.panStereo = pan;

                //pitch
                source.pitch = pitch;

                // Converts the start offset from seconds to a sample index: 2.5 s at 44100 Hz
                // gives 110250. Only positive offsets set the position.
                if (jumpToTimeInClip > 0)
                {
                    source.timeSamples = Mathf.RoundToInt(clip.frequency * jumpToTimeInClip);
                }

                //Play
                source.Play();
            }

            //Allow custom edits to this source
            if (sourceCb != null)
            {
                // The callback runs after Play, or without a new Play when the same music track
                // was already running, so edits made in it override the settings above.
                sourceCb(source);
            }

            //mixer, stop the sound
            if (stopAfterTime > 0)
            {
                // Schedules a cut after stopAfterTime seconds. With a fade time of 0,
                // StopSoundClipCor's first step sets the volume to 0 and stops the source, which
                // ends the wait loop below. Passing looping lets that coroutine remove the
                // _loopingSounds entry.
                FadeAudioSource(source, 0f, 0f, stopAfterTime, looping);
            }

            //If its a looping sound, we want to keep track of it
            if (looping)
            {
                //we can only have one instance of a particular sound at a time
                if (_loopingSounds.ContainsKey(clip.name))
                {
                    // Only the newest source per clip name is tracked, so an earlier looping
                    // source playing the same clip can no longer be found by name.
                    _loopingSounds [clip.name] = source;
                } else
                {
                    _loopingSounds.Add(clip.name, source);
                }
            }

            //typical fade up
            if (playClip && group == SoundGroup.Music)
            {
                // Fades the new track in over 1 s, from silence up to the volume set above. When
                // the same track was already playing, playClip is false and there is no fade.
                float time = 0f;
                float totalTime = 1f;
                float t = 0f;
                float startVolume = 0f;
                float endVolume = source.volume;

                while (t < 1f)
                {
                    time += Time.deltaTime;
                    t = time / totalTime;

                    source.volume = Mathf.Lerp(startVolume, endVolume, t);
                    yield return 1;
                }
            }

            // dl is the counted playback time at which almostFinishCb fires. For a 10 s clip it is
            // 0.1 + 10 - 1.5 = 8.6, about 1.4 s before the end. Clips of 2 s or less never call
            // almostFinishCb.
            float dl = 0.1f;

            //If we want to trigger a callback when the clip is close to being finished, then wait until
            //the clip is (1-2) seconds away from being finished
            bool waitForAlmostFinishedCb = false;
            if (clip != null)
            {
                if (clip.length > 2 && almostFinishCb != null)
                {
                    waitForAlmostFinishedCb = true;
                    dl += clip.length - 1.5f;
                } else
                {
                    dl = clip.length;
                }
            }

            float currentTime = 0f;
            bool almostFinishCbCalled = false;

            //wait until the clip is done playing
            while (source.isPlaying)
            {
                // Adds 0.1 per wait instead of reading the clip position, so currentTime only
                // approximates playback time. A looping source keeps this loop running until
                // something stops it, such as a fade to 0 or stopAfterTime.
                yield return new WaitForSeconds(0.1f);

                currentTime += 0.1f;

                if (waitForAlmostFinishedCb && !almostFinishCbCalled && currentTime >= dl)
                {
                    if (almostFinishCb != null)
                    {
                        almostFinishCb(source);
                    }

                    almostFinishCbCalled = true;
                }
            }

            // If playback ended before dl was reached, for example when the clip was stopped
            // early, the almost-finished callback still fires once here, before finishCb.
            if (waitForAlmostFinishedCb && !almostFinishCbCalled)
            {
                if (almostFinishCb != null)
                {
                    almostFinishCb(source);
                }
            }

            // finishCb runs while the source still holds its clip and mixer group, before they are
            // cleared below.
            if (finishCb != null)
            {
                finishCb(source);
            }

            // Clearing the clip and mixer group before requeuing leaves the pooled source neutral.
            // Volume, pitch, pan and loop are set again when the source next plays a clip.
            source.clip = null;
            source.outputAudioMixerGroup = null;
            //enqueue it back into sources
            _sources[group].Enqueue(source);
        } else
        {
            yield break;
        }
    }

    /// <summary>
    /// Fades one source to finalVolume over fadeTime after waiting delay seconds, and stops the
    /// source when the target is 0 and the fade ran to the end. The source's AudioFadeController
    /// flag lets a newer fade on the same source cancel an older one.
    /// </summary>
    IEnumerator StopSoundClipCor(AudioSource source, float fadeTime, float finalVolume, float delay, bool looping)
    {
        if (source == null)
        {
            yield break;
        }

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        //if we're dealing with a looping sound, remove it from the 
        //dictionary of looping sounds
        if (looping && _loopingSounds.ContainsKey(source.clip.name))
        {
            // The entry is removed by clip name, so it is dropped even if it now points at another
            // source playing the same clip.
            _loopingSounds.Remove(source.clip.name);
        }

        //Perform a fade out
        if (!_fadeControllers.ContainsKey(source))
        {
            // Only sources built by CreateAudioSources have a controller; any other source is
            // never faded.
            yield break;
        }

        AudioFadeController controller = _fadeControllers[source];
        if (controller.fading)
        {
            // Clearing the flag makes the running fade's loop condition false on its next step.
            // The one-frame wait gives that fade its step before this fade claims the flag.
            controller.fading = false;
            yield return 1;	//wait one frame, to restart fade on the same clip
        }

        controller.fading = true;

        float currentTime = 0f;
        float t = 0f;
        float startVolume = source.volume;

        // A fadeTime of 0 makes t infinite on the first step, and Lerp clamps it, so the volume
        // jumps straight to finalVolume. The loop also ends early if the source stops or another
        // fade clears the flag.
        while (t < 1f && source.isPlaying && controller.fading)
        {
            currentTime += Time.deltaTime;
            t = currentTime / fadeTime;
            source.volume = Mathf.Lerp(startVolume, finalVolume, t);
            yield return 1;
        }

        // Stops only when fading to silence and this fade was not cancelled; a fade to a non-zero
        // level leaves the source playing at that level.
        if (finalVolume == 0f && controller.fading && source.isPlaying)
        {
            source.Stop();
        }

        controller.fading = false;
    }

    /// <summary>
    /// Ramps pitch linearly over fadeTime, so going from 1.0 to 1.5 over 2 s passes 1.25 at 1 s.
    /// Pitch ramps have no cancel flag, so two ramps on one source both write every frame until
    /// each finishes.
    /// </summary>
    IEnumerator ChangePitchOfLoopingClipCor(AudioSource source, float fadeTime, float newPitch, float startDelay)
    {
        if (startDelay > 0)
        {
            yield return new WaitForSeconds(startDelay);
        }

        // Proceeds only while some looping sound with this clip name is still tracked, which a
        // stop removes. The check is by name, not by this particular source.
        if (!_loopingSounds.ContainsKey(source.clip.name))
        {
            yield break;
        }

        float currentTime = 0f;
        float t = 0f;
        float startPitch = source.pitch;

        while (t < 1f && source.isPlaying)
        {
            currentTime += Time.deltaTime;
            t = currentTime / fadeTime;
            source.pitch = Mathf.Lerp(startPitch, newPitch, t);
            yield return 1;
        }
    }

    #endregion

    #region Public Methods

    #region Fade Looping Sound

    /// <summary>
    /// Public entry point for fading or stopping one source: it checks the source and its clip,
    /// then starts StopSoundClipCor and returns immediately.
    /// </summary>
    public void FadeAudioSource(AudioSource source, float fadeTime, float finalVolume = 0f, float delay = 0f, bool looping = false)
    {
        if (source == null || source.clip == null)
        {
            FC.Debug.LogError("AudioPlayer.FadeAudioSource: AudioSource or clip is null!");
            return;
        }

        // While the persisted sounds flag is false, fades of the current music source are skipped,
        // so the music source keeps whatever volume it has.
        if (source == _musicAudioSource && DataPersister.instance._data.sounds == false)
        {
            return;
        }

        StartCoroutine(StopSoundClipCor(source, fadeTime, finalVolume, delay, looping));
    }

    /// <summary>
    /// Only the source and its clip are checked here; whether the clip is a tracked looping sound
    /// is checked in the coroutine, after startDelay.
    /// </summary>
    public void ChangePitchOfLoopingClip(AudioSource source, float fadeTime, float newPitch, float startDelay)
    {
        if (source == null || source.clip == null)
        {
            FC.Debug.LogError("AudioPlayer.ChangePitchOfLooopingCLip: AudioSource or clip is null!");
            return;
        }

        StartCoroutine(ChangePitchOfLoopingClipCor(source, fadeTime, newPitch, startDelay));
    }

    /// <summary>
    /// Plays in the Important group with default volume, pitch and pan. A looping clip is cut after
    /// time seconds, while a non-looping clip ignores time and plays once to its end.
    /// </summary>
    public void PlaySoundEffectForTime(FCSoundClip fcClip, float time)
    {
        PlaySoundEffect(fcClip, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, fcClip._looping ? time : 0f);
    }
    #endregion

    #region Sound Effect

    /// <summary>
    /// Play a sound effect using an FCSoundClip.
    /// volume is separate from the existing volume of the Unity Audio Source or clip volume.
    /// Simple volume gives a LINEAR volume, not a logarithmic one!!
    /// </summary>
    /// <param name="fcClip">FCSoundClip.</param>
    /// <param name="delay">Delay in seconds before clip plays.</param>
    /// <param name="volume">volume between 0 and 1.</param>
    /// <param name="sourceCb">callback, gets called with the source once it has started, for custom edits.</param>
    /// <param name="finishCb">callback, gets called when the source stops.</param>
    /// <param name="jumpToTimeInClip">Jump to time in clip.</param>
    /// <param name="pitch">Pitch.</param>
    /// <param name="pan">Pan, between -1 and 1.</param>
    /// <param name="almostFinishCb">Almost finish callback. (within 1-2 seconds of the clip finishing</param>
    /// <param name="soundGroup">Sound group to play in.</param>
    /// <param name="stopAfterTime">If greater than 0, the sound is stopped after this many seconds.</param>

	public void PlaySoundEffect
		(
              FCSoundClip fcClip, 
              float delay = 0.0f, 
              float volume = 1f, 
              Action<AudioSource> sourceCb = null, 
              Action<AudioSource> finishCb = null, 
              float jumpToTimeInClip = 0.0f, 
              float pitch = 1.0f, 
              float pan = 0.0f, 
              Action<AudioSource> almostFinishCb = null, 
              SoundGroup soundGroup = SoundGroup.Important, 
              float stopAfterTime = 0
         )
    {
        // fcClip itself must not be null, because its field is read here. The mixer and the
        // looping flag come from the clip.
        if (fcClip._audioClip == null)
        {
            FC.Debug.LogError(string.Format("AudioPlayer.PlaySoundEffect: No AudioClip attached to FCSoundClip"));
            return;
        }

        // Returns at once. The coroutine does the filtering, so a dropped request produces no
        // error and no callback.
        StartCoroutine(PlaySoundClip(fcClip._audioClip, soundGroup, fcClip._looping, fcClip._mixer, delay, sourceCb, jumpToTimeInClip, pan, pitch, volume, finishCb, almostFinishCb, stopAfterTime));
    }

    /// <summary>
    /// Play music using and FCMusicClip.
    /// </summary>
    /// <param name="fcClip">Music clip.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="volume">Volume.</param>
    /// <param name="jumpToTimeInClip">Jump to time in clip.</param>
    /// <param name="sourceCb">Source cb.</param>
    /// <param name="pitch">Pitch.</param>
    /// <param name="pan">Pan.</param>
    public void PlayMusic(FCMusicClip fcClip, float delay = 0f, float volume = 1, float jumpToTimeInClip = 0f, Action<AudioSource> sourceCb = null, float pitch = 1f, float pan = 0.0f)
    {
        // Always plays in the Music group with looping on and without finish or almost-finished
        // callbacks, so the track runs until a fade or stop ends it.
        if (fcClip._audioClip == null)
        {
            FC.Debug.LogError(string.Format("AudioPlayer.PlayMusic: No AudioClip attached to FCMusicClip"));
            return;
        }

        StartCoroutine(PlaySoundClip(fcClip._audioClip, SoundGroup.Music, true, fcClip._mixer, delay, sourceCb, jumpToTimeInClip, pan, pitch, volume, null, null, 0f));
    }

    /// <summary>
    /// Specify an array of AudioClips of the same group, mixer, and looping, and it will pick one at random to play.
    /// </summary>
    /// <param name="fcClips">Fc clips.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="volume">Volume.</param>
    /// <param name="sourceCb">Source cb.</param>
    /// <param name="finishCb">Finish cb.</param>
    /// <param name="jumpToTimeInClip">Jump to time in clip.</param>
    /// <param name="pitch">Pitch.</param>
    /// <param name="pan">Pan.</param>
    /// <param name="almostFinishCb">Almost finish cb.</param>
    public void PlayRandomSoundEffect
	(
		FCSoundClip[] fcClips, 
		float delay = 0.0f, 
		float volume = 1f, 
		Action<AudioSource> sourceCb = null, 
		Action<AudioSource> finishCb = null, 
		float jumpToTimeInClip = 0.0f, 
		float pitch = 1.0f, 
		float pan = 0.0f, 
		Action<AudioSource> almostFinishCb = null
	)
    {
        if ((fcClips == null) || (fcClips.Length == 0))
            return;

        // Random.Range with int arguments excludes the maximum, so with three clips the index is
        // 0, 1 or 2 with equal chance.
        int randomClip = UnityEngine.Random.Range(0, fcClips.Length);
        FCSoundClip fcClip = fcClips[ randomClip];

        // Only the picked entry is checked; if its clip is null, the call logs and plays nothing
        // rather than trying another entry.
        if (fcClip._audioClip == null)
        {
            FC.Debug.LogError(string.Format("AudioPlayer.PlayRandomSoundEffect: No AudioClip attached to FCSoundClip"));
            return;
        }

        // Always plays in the Important group and passes no stopAfterTime, unlike PlaySoundEffect.
        StartCoroutine(PlaySoundClip(fcClip._audioClip,SoundGroup.Important, fcClip._looping, fcClip._mixer,
            delay, sourceCb, jumpToTimeInClip, pan, pitch, volume, finishCb, almostFinishCb, 0f));
    }

    #endregion

    #region SetGroup

    /// <summary>
    /// Enables or disables a sound group.
    /// </summary>
    /// <param name="soundGroup">Sound group.</param>
    /// <param name="status">If set to <c>true</c> status.</param>
    /// <param name="fadeMixer">If set to <c>true</c> fade mixer.</param>
    public void SetGroupEnabled(SoundGroup soundGroup, bool status, bool fadeMixer = true)
    {
        // The first call for a group stores status and then returns at the equality check below,
        // so registering a group never fades its mixer. Only later changes of status fade it, over
        // 1 s.
        if (!_groupEnabled.ContainsKey(soundGroup))
        {
            _groupEnabled.Add(soundGroup, status);
        }

        if (_groupEnabled[soundGroup] == status)
        {
            return;
        }

        // Disabling blocks new play requests only; sounds already playing continue unless the
        // mixer fade silences them.
        _groupEnabled[soundGroup] = status;

        if (fadeMixer)
        {
            FadeMixer(1f, status, soundGroup);
        }
    }

    /// <summary>
    /// Sets the group volume.  
    /// NOTE: this is not for volume within the game.  this is primarily for fading in and out sound groups.
    /// please see _masterVolumeSound for general volume
    /// </summary>
    /// <param name="soundGroup">Sound group.</param>
    /// <param name="volume">Volume.</param>
    public void SetGroupVolume(SoundGroup soundGroup, float volume)
    {
        // Writes the exposed mixer parameter, in the units where the fades treat -80 as silent.
        // EverythingElse has no case and is ignored.
        switch (soundGroup)
        {
        case SoundGroup.Music:
            {
                _masterMixer.SetFloat("musicVolume", volume);
                break;
            }
        case SoundGroup.Important:
            {
                _masterMixer.SetFloat("sfxVolume", volume);
                break;
            }
        }
    }

    /// <summary>
    /// A group that was never registered reads as disabled, which matches PlaySoundClip refusing
    /// it.
    /// </summary>
    public bool GetGroupEnabled(SoundGroup soundGroup)
    {
        if (_groupEnabled.ContainsKey(soundGroup))
        {
            return _groupEnabled[soundGroup];
        }

        return false;
    }

    /// <summary>
    /// Returns the mixer parameter when it can be read. Otherwise it logs and returns volume, which
    /// for EverythingElse is still 0 and otherwise holds whatever the failed GetFloat left in it.
    /// </summary>
    public float GetGroupVolume(SoundGroup soundGroup)
    {
        float volume = 0f;

        switch (soundGroup)
        {
        case SoundGroup.Music:
            {
                if (_masterMixer.GetFloat("musicVolume", out volume))
                {
                    return volume;
                }

                break;
            }

        case SoundGroup.Important:
            {
                if (_masterMixer.GetFloat("sfxVolume", out volume))
                {
                    return volume;
                }

                break;
            }
        }

        FC.Debug.LogError(string.Format("Could not get volume for sound group {0}", soundGroup.ToString()));
        return volume;
    }

    #endregion

    #region fade

    /// <summary>
    /// Fades the mixer volume of a sound group up or down.
    /// </summary>
    /// <param name="time">Fade time in seconds.</param>
    /// <param name="fadeUp">If set to <c>true</c> fades up, otherwise down.</param>
    /// <param name="group">Sound group to fade.</param>
    public void FadeMixer(float time, bool fadeUp, SoundGroup group = SoundGroup.Music)
    {
        // Starts the fade and returns immediately. Mixer fades are not tracked, so two fades on
        // one group both write the parameter every frame.
        StartCoroutine(FadeMixerCor(time, fadeUp, group));
    }

    IEnumerator FadeMixerCor(float fadeTime, bool fadeUp, SoundGroup group)
    {
        //note: this maxVolume thung assumes that the volume in the usermixer nodes is set to 0
        //note:  use SetGroupVolume instead of setting it manually.
        float maxVolume;

        // Every group other than Music uses the sfx level, but SetGroupVolume writes only Music
        // and Important.
        if (group == SoundGroup.Music)
        {
            maxVolume = _maxMusicVolume;
        } else
        {
            maxVolume = _maxSFXVolume;
        }

        // Fading up goes from -80 to the level read in Awake; fading down goes from the current
        // level to -80. Fading up over 1 s to a level of 0 gives -40 at 0.5 s, and it always
        // restarts from -80 even when the group is already audible.
        float finalVolume = fadeUp ? maxVolume : -80f;

        float time = 0f;
        float t = 0f;
        float startVolume = fadeUp ? -80f : GetGroupVolume(group);

        while (t < 1f)
        {
            time += Time.deltaTime;
            t = time / fadeTime;

            // Lerp clamps t, so the last frame sets exactly finalVolume even when t passes 1, and
            // a fadeTime of 0 gets there in one frame.
            SetGroupVolume(group, Mathf.Lerp(startVolume, finalVolume, t));
            yield return 1;
        }
    }

    #endregion
    #endregion
}
