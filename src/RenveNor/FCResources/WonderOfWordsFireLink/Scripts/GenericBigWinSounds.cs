/*
 * Picks and plays a win sound scaled by the ratio of a win to the last bet. It listens to spin,
 * free-spin and minigame events from the slot machine singleton and to events from the big-win
 * text. Awake builds one ordered table from the global ranged win sounds plus the big-win sounds,
 * which are either machine-specific or global. Base-game wins search that combined table, while
 * free-spin and minigame totals search only the big-win table. The audio source of a playing sound
 * is kept in one of two fields, so a new spin, a click or disabling can fade it out.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericBigWinSounds : MonoBehaviour
{
    [System.Serializable]
    public class RangedSound
    {
        public FCSoundClip _clip;
        /// <summary>
        /// Exclusive upper bound of the win-to-bet ratio this entry covers; -1 means no bound, so
        /// such an entry matches any ratio that reaches it in the search.
        /// </summary>
        public float _end = -1;
    }
    /// <summary>
    /// When this array has any entries, they replace the global big-win sounds for both tables.
    /// </summary>
    public RangedSound[] _machineSpecialWinSounds;
    public bool _playSoundOnFreeSpinsAvailable = false;

    SlotMachine _slotMachine;
    BigWinText _bigWin;

    AudioSource _bigWinMusicSource;
    AudioSource _normalWinMusicSource;

    /// <summary>
    /// GetRangedSound returns the first entry that matches, so this array's order decides which
    /// sound wins: global ranged win sounds are searched first, then big-win sounds.
    /// </summary>
    RangedSound[] _allWinSounds;
    RangedSound[] _bigWinSounds;

    // Awake this instance.
    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _bigWin = BigWinText.instance;

        _slotMachine.OnBeforeDisable += OnBeforeDisable;
        _slotMachine.OnResetForSpin += OnResetForSpin;
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        _slotMachine.OnEndMinigame += OnEndMinigame;

        _slotMachine.ShouldPlayWinAccents += ShouldPlayWinAccents;

        _bigWin.ShouldPlayBigWinSound += BigWinShouldPlayBigWinSound;
        _bigWin.OnStopScoreAnimation += BigWinOnStopScoreAnimation;
        _bigWin.OnUserClicked += BigWinOnUserClicked;

        List<RangedSound> rangedSounds = new List<RangedSound>();
        if (AudioPlayer.instance._globalAudio._rangedWinSounds != null)
        {
            rangedSounds.AddRange(AudioPlayer.instance._globalAudio._rangedWinSounds);
        }

        if (_machineSpecialWinSounds.Length > 0)
        {
            _bigWinSounds = _machineSpecialWinSounds;
            rangedSounds.AddRange(_machineSpecialWinSounds);
        }
        else
        {
            _bigWinSounds = AudioPlayer.instance._globalAudio._rangedBigWinSounds;
            rangedSounds.AddRange(AudioPlayer.instance._globalAudio._rangedBigWinSounds);
        }

        // The list is added to in a fixed order, global ranged win sounds first, and that order
        // becomes the search order of _allWinSounds.
        _allWinSounds = rangedSounds.ToArray();
    }

    // Raises the destroy event.
    void OnDestroy()
    {
        _slotMachine.OnBeforeDisable -= OnBeforeDisable;
        _slotMachine.OnResetForSpin -= OnResetForSpin;
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        _slotMachine.OnEndMinigame -= OnEndMinigame;

        _slotMachine.ShouldPlayWinAccents -= ShouldPlayWinAccents;

        _bigWin.ShouldPlayBigWinSound -= BigWinShouldPlayBigWinSound;
        _bigWin.OnStopScoreAnimation -= BigWinOnStopScoreAnimation;
        _bigWin.OnUserClicked -= BigWinOnUserClicked;
    }

    bool ShouldPlayWinAccents()
    {
        // Never play win accents for this game
        return false;
    }

    // Raises the before disable event.
    void OnBeforeDisable()
    {
        if (_bigWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, 1, 0, 0);
            // Clearing the field after starting the fade keeps a later reset or click from fading
            // the same source again.
            _bigWinMusicSource = null;
        }
        if (_normalWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_normalWinMusicSource, 1, 0, 0);
            _normalWinMusicSource = null;
        }
    }

    // Raises the reset for spin event.
    void OnResetForSpin()
    {
        if (_bigWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_bigWinMusicSource, 0.3f, 0, 0);
            _bigWinMusicSource = null;
        }
        if (_normalWinMusicSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_normalWinMusicSource, 0.3f, 0, 0);
            _normalWinMusicSource = null;
        }
    }

    // Ons the after spin result calculation.
    void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        // Base game win goes through Ranged Sounds
        if (summary._freeSpins == 0 && summary._minigamePlays == 0 && !_playSoundOnFreeSpinsAvailable)
        {
            // Reached only when the spin gave no free spins or minigame plays and the flag is off;
            // a converted amount of zero or less plays nothing.
            double winAmount = TournamentDataManager.instance.CheckPointsToCoinsGuam(summary._totalPayout);
            if (winAmount > 0)
            {
                TryPlayRangedSound(_allWinSounds, winAmount, false);
            }
        }
    }

    // Ons the end free spins.
    void OnEndFreeSpins(double winAmount)
    {
        // Free-spin totals search only the big-win table, skipping the global ranged win sounds.
        if (winAmount > 0)
        {
            // play win sound
            TryPlayRangedSound(_bigWinSounds, winAmount, false);
        }
    }

    // Ons the end minigame
    void OnEndMinigame(MiniGameBase game, TreasurePrize prize)
    {
        // A null prize plays nothing; otherwise the prize quantity is measured against the last
        // bet like any other win.
        if (prize == null)
        {
            return;
        }
        // play win sound
        TryPlayRangedSound(_bigWinSounds, prize._quantity, false);
    }

    bool BigWinShouldPlayBigWinSound()
    {
        return false;
    }

    // Raises the big win on stop score animation event.
    void BigWinOnStopScoreAnimation()
    {

    }

    /// <summary>
    /// A click fades the current win sounds in the same way as a new spin.
    /// </summary>
    void BigWinOnUserClicked()
    {
        // Stop sound when we click
        OnResetForSpin();
    }

    /// <summary>
    /// bigWin chooses which field receives the started source; each call in this class passes
    /// false, so only _normalWinMusicSource is filled. Returns true whenever an entry matched.
    /// </summary>
    bool TryPlayRangedSound(RangedSound[] sounds, double winAmount, bool bigWin)
    {
        RangedSound sound = GetRangedSound(sounds, winAmount);
        if (sound != null)
        {
            // BigWinText is told the clip length only when the persisted sound setting is on.
            if (DataPersister.instance._data.sounds)
            {
                BigWinText.instance.NotifyBigWinSoundStarted(sound._clip._audioClip.length); 
            }

            // The start callback stores the source, lowers the coin hit volume to 0.4 and sets the
            // free-spins banner delay to the clip length; the end callback sets the volume back to
            // 1.0 and clears the stored field.
            AudioPlayer.instance.PlaySoundEffect(sound._clip, 0f, 1.0f, (AudioSource obj) =>
            {
                // Start soundClip callback
                
                if (bigWin)
                {
                    _bigWinMusicSource = obj;
                }
                else
                {
                    _normalWinMusicSource = obj;
                }
                SpewManager.instance._coinHitVolume = 0.4f;

                SlotMachine.instance._freeSpinsBannerShowDelay = obj.clip.length;
            },
            (AudioSource obj1) => {
                // End soundClip callback
                BigWinText.instance.NotifyBigWinSoundFinished();
                SpewManager.instance._coinHitVolume = 1.0f;
                if (bigWin)
                {
                    _bigWinMusicSource = null;
                }
                else
                {
                    _normalWinMusicSource = null;
                }
            });
            return true;
        }
        return false;
    }

    RangedSound GetRangedSound(RangedSound[] sounds, double winAmount)
    {
        // Example: a win of 500 with a last bet of 50 gives a ratio of 10; with entries ending at
        // 5, 20 and -1, the first is skipped because 10 is not below 5, and the second is
        // returned. If the ratio is at or above every end and no entry has -1, null is returned
        // and nothing plays.
        double winWager = winAmount / SlotMachine.instance._model._lastBetAmount;
        foreach (RangedSound sound in sounds)
        {
            if (winWager < sound._end || sound._end == -1)
            {
                return sound;
            }
        }
        return null;
    }
}
