/*
 * Defines serialisable clip wrappers that pair an AudioClip with a mixer group; sound-effect clips
 * also carry a loop flag. AudioPlayerGlobalAudio is a component holding inspector-set sound and
 * music references, grouped under headers for the lobby and UI, level up, daily bonus, prizes,
 * default slot and bonus games, big wins, reel spins, and a bonus game. Its one method maps a
 * prize type to a reward sound; FullScreenPromo reaches it through
 * AudioPlayer.instance._globalAudio to play the coin reward.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class FCSoundClip
{
    public AudioClip _audioClip;
    /// <summary>
    /// Mixer group the clip is routed through, set per clip in the inspector.
    /// </summary>
    public AudioMixerGroup _mixer;
    public bool _looping;
}

[Serializable]
public class FCMusicClip
{
    public AudioClip _audioClip;
    public AudioMixerGroup _mixer;
}

public class AudioPlayerGlobalAudio : MonoBehaviour
{
    [Header("Lobby and UI")]
    public FCSoundClip _lobbyAmbience;
    public FCMusicClip _inGameAmbience;
    public FCSoundClip _menuSlideOpenIn;
    public FCSoundClip _menuSlideClosedOut;
    public FCSoundClip _uiButtonClick;
    public FCSoundClip _themeLockedSound;
    public FCSoundClip _themeEnterSound;

    public FCSoundClip _unlockKeyHit;
    public FCSoundClip _unlockPopUp;
    public FCSoundClip _unlockMusic;
    public FCSoundClip _unlockLockSpin;
    public FCSoundClip _unlockUnlock;
    /// <summary>
    /// Each array field holds several variants for one event instead of a single clip.
    /// </summary>
    public FCSoundClip[] _starAccent;
    public FCSoundClip[] _coinHit;
    public FCSoundClip _coinAccentStart;
    public FCSoundClip _coinAccentEnd;
    public FCSoundClip _coinAccentLoop;

    [Header("Level Up Sounds")]
    public FCMusicClip _levelUpMainMusic;
    public FCSoundClip _levelUpSecondaryMusic;
    public FCSoundClip _levelUpTrigger;
    public FCSoundClip _levelUpReward;

    [Header("Daily Bonus Sounds")]
    public FCMusicClip _dailyBonusMusic;
    public FCSoundClip _dailyBonusTrigger;
    /// <summary>
    /// A single fail woosh, set against an array of win wooshes on the next lines.
    /// </summary>
    public FCSoundClip _dailyBonusWooshFail;
    public FCSoundClip[] _dailyBonusWooshWins;
    public FCSoundClip _dailyBonusWooshTotal;
    public FCSoundClip _dailyBonusCounter;
    public FCSoundClip _dailyBonusCollect;

    [Header("Prize Sounds")]
    public FCSoundClip _rewardCoins;
    public FCSoundClip _rewardXp;
    public FCSoundClip _rewardVip;
    public FCSoundClip _rewardMaxBet;
    public FCSoundClip _rewardKey;

    [Header("Default Slot Machine Sounds")]
    public FCSoundClip[] _defaultReelSpinLoops;
    public FCSoundClip _defaultReelStart;
    public FCSoundClip _defaultReelStop;
    public FCSoundClip _defaultSuspenseSound;
    public FCSoundClip _defaultExpandingWildSound;
    /// <summary>
    /// Bonus and scatter hits are arrays, and the wild hit is a single clip.
    /// </summary>
    public FCSoundClip[] _defaultBonusSymbolHits;
    public FCSoundClip[] _defaultScatterSymbolHits;
    public FCSoundClip _defaultWildSymbolHit;
    public FCSoundClip _defaultToScatterSound;
    public FCSoundClip _defaultToBonusSound;
    public FCSoundClip _bigWinSound;
    public FCSoundClip[] _winLineWoosh;
    public FCSoundClip _jackpotWinner;

    [Header("Default Bonus Game Sounds")]
    public FCSoundClip[] _goodPickSounds;
    public FCSoundClip[] _badPickSounds;

    public FCSoundClip[] _pachinkoPegHit;
    public FCSoundClip[] _pachinkoBasketHit;

    [Header("Generic Big Win Sounds")]
    public GenericBigWinSounds.RangedSound [] _rangedWinSounds;
    public GenericBigWinSounds.RangedSound [] _rangedBigWinSounds;


    [Header("Reel Spin Sounds")]
    public FCSoundClip _lights_SFX_Riser_1;
    public FCSoundClip _lights_bonus_land;
    public FCSoundClip _lights_scatter_land;
    public FCSoundClip _lights_wild_land;
    public FCSoundClip _lights_normal_stop;
    public FCSoundClip _lights_shing;
    public FCSoundClip _lights_bonus_trigger;
    public FCSoundClip _lights_scatter_trigger;
    public FCSoundClip _lights_VO_bonus;
    public FCSoundClip _lights_VO_onemore;
    public FCSoundClip _lights_VO_chance;
    public FCSoundClip _lights_VO_doublewildchance;
    public FCSoundClip _lights_nudge_1;
    public FCSoundClip _lights_nudge_2;
    public FCSoundClip _lights_nudge_3;
    public FCSoundClip _lights_nudge_4;
    public FCSoundClip _lights_nudge_5;
    public FCSoundClip _lights_rumble;
    /// <summary>
    /// Ten numbered bonus voice clips follow as separate fields, not as an array.
    /// </summary>
    public FCSoundClip _lights_VO_1_Bonus;
    public FCSoundClip _lights_VO_2_Bonus;
    public FCSoundClip _lights_VO_3_Bonus;
    public FCSoundClip _lights_VO_4_Bonus;
    public FCSoundClip _lights_VO_5_Bonus;
    public FCSoundClip _lights_VO_6_Bonus;
    public FCSoundClip _lights_VO_7_Bonus;
    public FCSoundClip _lights_VO_8_Bonus;
    public FCSoundClip _lights_VO_9_Bonus;
    public FCSoundClip _lights_VO_10_Bonus;
    public FCSoundClip _lights_VO_Retrigger;
    public FCSoundClip _lights_VO_twomore;
    public FCSoundClip _lights_VO_bonus_to_wild;
    public FCSoundClip _lights_VO_five_of_a_kind;
    public FCSoundClip _lights_VO_big_win;
    public FCSoundClip _lights_VO_mega_win;
    public FCSoundClip _lights_VO_epic_win;
    public FCSoundClip _lights_VO_congratulations;
    public FCSoundClip _lights_cascade;
    public FCSoundClip _lights_rumble_v2;
    public FCSoundClip _lights_riser_end;
    public FCSoundClip _lights_rumble_v3;

    [Header("Lights Bonus Game Sounds")]
    public FCSoundClip _bonusEntranceBgm;
    /// <summary>
    /// Array of voice clips for announcing a bonus prize.
    /// </summary>
    public FCSoundClip [] _youWonXBonusPrizeVO;
    public FCSoundClip _textWooshIn;
    public FCSoundClip _textWooshOut;

    /// <summary>
    /// Each of the five listed prize types returns its own reward clip, so a new prize type needs a
    /// case here.
    /// </summary>
    public FCSoundClip GetSoundForPrize(TreasurePrizeType type)
    {
        switch (type)
        {
            case TreasurePrizeType.CoinVariableAmount: return _rewardCoins;
            case TreasurePrizeType.ExperienceVariableAmount: return _rewardXp;
            case TreasurePrizeType.VIPPoints: return _rewardVip;
            case TreasurePrizeType.MaxBet: return _rewardMaxBet;
            case TreasurePrizeType.Key: return _rewardKey;
        }

        // Any other value falls back to the coin reward sound; it never returns a clip from
        // outside the reward fields.
        return _rewardCoins;
    }
}
