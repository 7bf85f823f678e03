/*
 * Shows a selection screen at the start of free spins, blocks the machine until the player closes
 * it, then applies the outcome. _type picks one of three paths. The pick screen's chosen option
 * sets the free-spins multiplier and the wild's skin. The lights wheel's result becomes the coin
 * value per reward symbol. The third path shows a static screen. Awake resolves the needed
 * mechanic and adds end-of-free-spins handlers by type, and OnDestroy removes the same set. The
 * coroutine creates the screen from a prefab, waits while its iWindow is shown, reports each stage
 * to FullScreenWindow and destroys the screen.
 */
using JsonFx.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomFreeSpinsStartScreen : MonoBehaviour
{
    public FreeSpinSelectionType _type;

    public OptionPickScreen _pickScreenPrefab;
    public LightsWheelSelection _lightsWheelPrefab;
    public StaticFreeSpinStartScreen _staticScreenPrefab;
    
    /// <summary>
    /// Skin restored on the Hi_Wild symbol when multiplier free spins end.
    /// </summary>
    public string _defaultSkinName;

    /// <summary>
    /// Filled by OptionOnSelect from the chosen pick button and applied only after the pick screen
    /// closes.
    /// </summary>
    private string _selectedOption;
    private FreeSpinsWithMultipliers.Multipliers _selectedMultiplier; //used in case of free spin with multiplier
    private SlotMachine _slotMachine;
    private FreeSpinsWithMultipliers _freeSpinsWithMultipliers;
    private CustomFreeSpinSymbolReward _freeSpinSymbolReward;

    void Awake()
    {
        // Without a type, the component destroys itself before subscribing to anything.
        if (_type == FreeSpinSelectionType.None)
        {
            FC.Debug.LogError("CustomFreeSpinsStartScreen: NO FreeSpinSelectionType SET! ABORT!");
            Destroy(gameObject);
            return;
        }

        _slotMachine = SlotMachine.instance;
        if(_type == FreeSpinSelectionType.Multiplier)
        {
            _freeSpinsWithMultipliers = _slotMachine._model.GetCustomMechanics<FreeSpinsWithMultipliers>();
            if (_freeSpinsWithMultipliers == null)
            {
                FC.Debug.LogError("CustomFreeSpinsStartScreen: FreeSpinsWithMultipliers not set.");
            }
            _slotMachine.OnEndFreeSpins += OnEndFreeSpinsMultiplier;
        }
        else if(_type == FreeSpinSelectionType.BonusPrize)
        {
            _freeSpinSymbolReward = _slotMachine._model.GetCustomMechanics<CustomFreeSpinSymbolReward>();
            if (_freeSpinSymbolReward == null)
            {
                FC.Debug.LogError("CustomFreeSpinsStartScreen: CustomFreeSpinSymbolReward not set.");
            }
        }
        else if(_type == FreeSpinSelectionType.StaticScreen)
        {
            _slotMachine.OnEndFreeSpins += OnEndFreeSpinsStatic;
        }
        // Every type uses the blocking start hook; the type-specific end handlers are added above.
        _slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
    }

    void OnDestroy()
    {
        _slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;
        if(_type == FreeSpinSelectionType.Multiplier)
        {
            _slotMachine.OnEndFreeSpins -= OnEndFreeSpinsMultiplier;
        }
        else if(_type == FreeSpinSelectionType.StaticScreen)
        {
            _slotMachine.OnEndFreeSpins -= OnEndFreeSpinsStatic;
        }
    }

    IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins) 
    {
        GameObject selectionScreen = null;
        if (_type == FreeSpinSelectionType.Multiplier)
        {
            if (_pickScreenPrefab == null)
            {
                FC.Debug.LogError("Pick screen not set.");
                yield break;
            }

            var fsPaylines = _slotMachine._model._currentSpinResultSummary._freeSpinsPaylines;
            // Displays the paylines that triggered free spins before the pick screen opens.
            PaylineController.instance.ShowPaylineResults(fsPaylines, false, false, false, true);

            var ps = (OptionPickScreen)Instantiate(_pickScreenPrefab);
            ps.OnOptionSelect += OptionOnSelect;
            selectionScreen = ps.gameObject;
            ps.Show();
        }
        else if (_type == FreeSpinSelectionType.BonusPrize)
        {
            if (_lightsWheelPrefab == null)
            {
                FC.Debug.LogError("LightsWheelSelection not set.");
                yield break;
            }

            //play sound, no music switch
            if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
            {
                // The entrance music plays only when the music group is on; its AudioSource is
                // handed to LightsWheelSelection through a static field.
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bonusEntranceBgm, soundGroup: AudioPlayer.SoundGroup.Important, 
                    sourceCb: delegate(AudioSource aSrc)
                    {
                        LightsWheelSelection._entranceBgmSource = aSrc;
                    });
            }

            // A one-second pause before the wheel appears.
            yield return new WaitForSeconds(1f);
            var lightsWheel = (LightsWheelSelection)Instantiate(_lightsWheelPrefab);
            selectionScreen = lightsWheel.gameObject;
            // The wheel's calculated total is written into the reward model as the per-symbol coin
            // value.
            lightsWheel.OnSpinResultsCalculated += OnSpinResultsCalculated;
            lightsWheel.Show();
        }
        else if (_type == FreeSpinSelectionType.StaticScreen)
        {
            if (_staticScreenPrefab == null)
            {
                FC.Debug.LogError("StaticFreeSpinStartScreen not set.");
                yield break;
            }

            //play sound, no music switch, ui will persist
            if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bonusEntranceBgm, soundGroup: AudioPlayer.SoundGroup.Important);
            }

            //wait a bit to let the player overview how he just did
            yield return new WaitForSeconds(1.0f);

            var staticScreen = (StaticFreeSpinStartScreen)Instantiate(_staticScreenPrefab);
            selectionScreen = staticScreen.gameObject;
            staticScreen.Show();
        }
    
        // Each screen prefab must carry an iWindow component. The loop yields one frame at a time
        // until Shown() turns false.
        iWindow selectionWindow = selectionScreen.GetComponent<iWindow>();
        FullScreenWindow.WindowIsShowing(selectionWindow);
        while (selectionWindow.Shown())
        {
            yield return false;
        }

        // Subscribers such as the reward view are notified only after the wheel closes, so
        // _coinRewardForSymbol already holds the wheel's result when they read it.
        if (_type == FreeSpinSelectionType.BonusPrize && _freeSpinSymbolReward._onBonusSpinsDone != null)
        {
            _freeSpinSymbolReward._onBonusSpinsDone();
        }

        selectionWindow.Hide();
        FullScreenWindow.WindowIsHiding(selectionWindow);

        // The picked multiplier is persisted and passed to the multiplier mechanic, and the picked
        // option id becomes the wild's skin name.
        if (_type == FreeSpinSelectionType.Multiplier)
        {
            PersistedDataChangeInfoCustomFreeSpinsMultiplier.SetMultipliers(Brain.instance, _selectedMultiplier);
            _freeSpinsWithMultipliers.SetStartingOption(_selectedMultiplier);
            SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _selectedOption);
        }

        // Static screens are destroyed at once; the other types wait two seconds after hiding.
        if(_type != FreeSpinSelectionType.StaticScreen)
        {
            yield return new WaitForSeconds(2f);
        }

        FullScreenWindow.WindowIsHidden(selectionWindow);
        Destroy(selectionScreen);
    }

    void OnEndFreeSpinsMultiplier(double freeSpinPayout)
    {
        SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _defaultSkinName);
    }

    void OnEndFreeSpinsStatic(double freeSpinPayout)
    {
        if (GameSettings.instance._isLights)
        {
            // In the lights setting the global ambience is played instead of the machine's music.
            MusicController.instance.Play(AudioPlayer.instance._globalAudio._inGameAmbience);
        }
        else
        {
            MusicController.instance.PlayMusic();
        }
    }
    
    void OptionOnSelect(OptionPickScreenButton option)
    {
        _selectedOption = option._pickOptionId;
        _selectedMultiplier = option._multiplier;
    }

    private void OnSpinResultsCalculated(float totalWinnings)
    {
        // Overwrites the configured coin amount; the new value stays in effect for later spins
        // until the next wheel.
        _freeSpinSymbolReward._coinRewardForSymbol = totalWinnings;
    }

    /// <summary>
    /// Maps a pick option id to a multiplier set; unknown ids fall back to x2x3x5.
    /// </summary>
    private FreeSpinsWithMultipliers.Multipliers OptionToModel(string id)
    {
        switch (id)
        {
            case "white":
                return FreeSpinsWithMultipliers.Multipliers.x10x15x30;
            case "blue":
                return FreeSpinsWithMultipliers.Multipliers.x8x10x15;
            case "black":
                return FreeSpinsWithMultipliers.Multipliers.x5x8x10;
            case "red":
                return FreeSpinsWithMultipliers.Multipliers.x3x5x8;
            case "yellow":
                return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
        }
        return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
    }
}
