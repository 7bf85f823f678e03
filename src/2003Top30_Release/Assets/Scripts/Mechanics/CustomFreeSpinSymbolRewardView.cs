/*
 * Drives the bonus-prize display during free spins from the reward model's counts. Awake finds the
 * CustomFreeSpinSymbolReward mechanic. Once _onBonusSpinsDone fires, it shows the bonus area and
 * starts listening to each reel stop and to the blocking reel-stop step. Each stopped reel holding
 * reward symbols pushes its count to the lights UI. After all reels stop, a voice line chosen by
 * the spin's total is played. The free-spins summary hides the area, removes the reel handlers and
 * restores the music.
 */
using System.Collections;
using UnityEngine;

public class CustomFreeSpinSymbolRewardView : CustomMechanics
{
    public Sprite _symbolSprite;
    private UiManagerLights _uiManagerLights;
    private CustomFreeSpinSymbolReward _customRewardModel;
    private SlotMachine _slotMachine;
    private int _totalReels;
    /// <summary>
    /// Set when the last reel held a reward symbol, which adds a half-second wait before the voice
    /// line; it is cleared only at the free-spins summary.
    /// </summary>
    private bool _symbolOnFinalReel;

    void Awake()
    {
        _uiManagerLights = UiManagerLights.instance;
        _slotMachine = SlotMachine.instance;
        _customRewardModel = _slotMachine._model.GetCustomMechanics<CustomFreeSpinSymbolReward>();
        // Without the model nothing is subscribed, so this view never reacts to spins.
        if (_customRewardModel == null)
        {
            Debug.LogError("CustomFreeSpinSymbolRewardView: CustomFreeSpinSymbolReward model not found!");
            return;
        }
        _totalReels = _slotMachine._model._numReels;

        _customRewardModel._onBonusSpinsDone += OnBonusSpinsDone;
        _slotMachine.OnAfterFreeSpinsSummary += OnAfterFreeSpinsSummary;
    }

    void OnBonusSpinsDone()
    {
        // The reward is cast to int for display, so 2.5 coins shows as 2.
        _uiManagerLights.SetBonusDataInitial((int)_customRewardModel._coinRewardForSymbol, _symbolSprite);
        _uiManagerLights.ShowBonusArea();

        // The reel handlers are added only here, after the bonus begins, and are removed in
        // OnAfterFreeSpinsSummary.
        _slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
    }

    void OnReelStop(int reel)
    {
        if (_customRewardModel._rewardsSymbolCountPerReel[reel] > 0)
        {
            _uiManagerLights.UpdateBonusData(_customRewardModel._rewardsSymbolCountPerReel[reel]);
            // Reels are 0-based, so with 5 reels this matches reel 4.
            if (reel + 1 == _totalReels)
                _symbolOnFinalReel = true;
        }
    }

    IEnumerator OnReelsStopBlocking()
    {
        if (_customRewardModel._symbolsThisSpin > 0)
        {
            if (_symbolOnFinalReel)
                yield return new WaitForSeconds(.5f);

            // The voice clip is chosen by the spin's total symbol count: 1 symbol picks index 0, 3
            // symbols pick index 2.
            var voSrc = AudioPlayer.instance._globalAudio._youWonXBonusPrizeVO[_customRewardModel._symbolsThisSpin - 1];
            AudioPlayer.instance.PlaySoundEffect(voSrc, soundGroup: AudioPlayer.SoundGroup.Important);
            // The full clip length is waited out only when no free spins remain or more were just
            // won; otherwise the spin sequence continues while the clip plays.
            if (_slotMachine._model._numFreeSpins == 0 || _slotMachine.WonMoreFreeSpins())
            {
                yield return new WaitForSeconds(voSrc._audioClip.length);
            }
        }
    }

    void OnAfterFreeSpinsSummary(double payout)
    {
        _uiManagerLights.HideBonusArea();
        _slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
        // Cleared so the next bonus round starts without the half-second wait.
        _symbolOnFinalReel = false;

        //resume main music
        if(_slotMachine._music._audioClip == null)
        {
            // With no machine-specific music clip, the global in-game ambience is played instead.
            MusicController.instance.Play(AudioPlayer.instance._globalAudio._inGameAmbience);
        }
        else
        {
            MusicController.instance.PlayMusic();
        }  
        
        //restore music volume
        if(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
            AudioPlayer.instance.SetGroupVolume(AudioPlayer.SoundGroup.Music, AudioPlayer.instance._maxMusicVolume);
    }

    private void OnDestroy()
    {
        _customRewardModel._onBonusSpinsDone -= OnBonusSpinsDone;
        _slotMachine.OnAfterFreeSpinsSummary -= OnAfterFreeSpinsSummary;
    }
}
