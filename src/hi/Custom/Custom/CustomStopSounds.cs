/*
 * Plays symbol-specific stop sounds as reels land, choosing from configured entries filtered by
 * event, symbol, reel, free-spin state and symbol count. On bounce-back, each reel first adds its
 * visible symbols to running counts, which reset at reel 0, and then plays a sound. Reel stop only
 * plays a sound, using the counts gathered so far, and can stop the suspense sound once three
 * scatter, bonus or extra-suspense symbols have been counted. Quick stops skip this per-reel logic
 * and play at most one count-3 scatter or bonus sound. A separate pass plays a win sound for a
 * configured symbol found in the payline results. Symbols named by any entry also silence the
 * machine's default stop sound.
 */
using UnityEngine;
using FC.Architecture;
using System;
using System.Collections.Generic;

public class CustomStopSounds : MonoBehaviour
{
    public enum SoundEvent
    {
        OnReelStop,
        OnBounceBack,
        OnStopAndWin,
    }

    [System.Serializable]
    public class CustomStopSound
    {
        public SymbolValue _symbol;
        public FCSoundClip _sound;
        public SoundEvent _event;
        public bool _wholeReel;
        public bool _freeSpinsOnly;
        public List<int> _reels;
        /// <summary>
        /// -1 matches any running count; any other value must equal this symbol's running count
        /// exactly.
        /// </summary>
        public int _count = -1; // default value is any count
    }

    /// <summary>
    /// Order matters: the whole-reel pass takes the first matching entry, while the win pass keeps
    /// the last matching one.
    /// </summary>
    public CustomStopSound[] _stopSounds;
    private int _scatterSymbolCount;
    private int _bonusSymbolCount;
    private int _extraSymbolCount;
    /// <summary>
    /// Distinct symbols named by any entry, built once in Awake and used to silence default stop
    /// sounds for those symbols.
    /// </summary>
    private List<SymbolValue> _symbolValues;
    private SlotMachine _slotMachine;
    /// <summary>
    /// Per-symbol count of visible cells on the reels that have bounced so far in the current spin.
    /// </summary>
    private Dictionary<SymbolValue, int> _symbolsCount = new Dictionary<SymbolValue, int>();

    /// <summary>
    /// These flags are combined with OR in TryPlaySound, so setting any one of them enables the
    /// check on all three counts.
    /// </summary>
    public bool _stopSuspenseOn3Scatters = true;
    public bool _stopSuspenseOn3Bonus = true;
    public bool _stopSuspenseOn3Extra = true;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;

        _symbolValues = new List<SymbolValue>();
        foreach (CustomStopSound stopSound in _stopSounds)
        {
            if (!_symbolValues.Contains(stopSound._symbol))
            {
                _symbolValues.Add(stopSound._symbol);
            }
        }

        _slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelBounceBack += OnBounceBack;
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.ShouldPlayDefaultSymbolStopSounds += ShouldPlayDefaultSymbolStopSounds;
    }

    private void OnDestroy()
    {   
        _slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelBounceBack -= OnBounceBack;
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.ShouldPlayDefaultSymbolStopSounds -= ShouldPlayDefaultSymbolStopSounds;
    }

    private bool ShouldPlayDefaultSymbolStopSounds(SymbolValue symbol)
    {
        return !_symbolValues.Contains(symbol);
    }

    /// <summary>
    /// Counts are updated before the sound is chosen, so count-based entries include this reel's
    /// symbols.
    /// </summary>
    private void OnBounceBack(int reelId)
    {
        if (!_slotMachine._didQuickStop)
        {
            AccumulateSymbols(reelId, SoundEvent.OnBounceBack);
            TryPlaySound(reelId, SoundEvent.OnBounceBack);
        }
    }

    /// <summary>
    /// A normal stop adds no counts here; it relies on the counts already gathered by bounce-backs.
    /// </summary>
    private void OnReelStop(int reelId)
    {
        if (!_slotMachine._didQuickStop)
        {
            TryPlaySound(reelId, SoundEvent.OnReelStop);
        }
        else
        {
            // check if we are inside freespins or minigame to fix a bug where
            // both minigame and freespin scatter stop sounds are being played
            // as the same time
            FCSoundClip sound = null;
            if (_slotMachine._model._currentSpinResultSummary._freeSpins > 0)
            {
                for (int i = 0; i < _stopSounds.Length; i++)
                {
                    if (_stopSounds[i]._symbol == SymbolValue.Hi_Scatter && _stopSounds[i]._count == 3)
                    {
                        sound = _stopSounds[i]._sound;
                        break;
                    }
                }
            }
            // This is checked after the scatter search, so when a spin has both free spins and
            // minigame plays, a matching bonus entry replaces the scatter sound.
            if (_slotMachine._model._currentSpinResultSummary._minigamePlays > 0)
            {
                for (int i = 0; i < _stopSounds.Length; i++)
                {
                    if (_stopSounds[i]._symbol == SymbolValue.Hi_Bonus && _stopSounds[i]._count == 3)
                    {
                        sound = _stopSounds[i]._sound;
                        break;
                    }
                }
            }
            if (sound != null)
            {
                AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
            }
        }
    }

    /// <summary>
    /// A spin with no payline results plays nothing here.
    /// </summary>
    private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        if (results.Count == 0)
        {
            return;
        }

        FCSoundClip sound = null;
        // The outer loop does not stop on a match, so when several OnStopAndWin entries match,
        // only the last one in _stopSounds is played, and only once.
        for (int i = 0, len = _stopSounds.Length; i < len; i++)
        {
            CustomStopSound stopSound = _stopSounds[i];
            if (stopSound._event != SoundEvent.OnStopAndWin)
            {
                continue;
            }

            for (int j = 0; j < results.Count; j++)
            {
                PaylineResult result = results[j];
                if (stopSound._symbol == result._symbol)
                {
                    sound = stopSound._sound;
                    break;
                }
            }
        }

        if (sound != null)
        {
            AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }
    }

    private void AccumulateSymbols(int reelId, SoundEvent ev)
    {
        if (ev != SoundEvent.OnBounceBack)
        {
            return;
        }

        // The first reel's bounce-back starts the tally for a new spin.
        if (reelId == 0)
        {
            _scatterSymbolCount = 0;
            _bonusSymbolCount = 0;
            _extraSymbolCount = 0;
            _symbolsCount.Clear();
        }

        // Reel 0's visible row count is used for every reel.
        for (int j = 0; j < _slotMachine._model._reels[0]._numSymbolsVisible; j++)
        {
            SymbolValue symbol = _slotMachine.GetFinalBoardSymbolData(reelId, j)._symbolValue;
            if (!_symbolsCount.ContainsKey(symbol))
            {
                _symbolsCount.Add(symbol, 0);
            }
            _symbolsCount[symbol]++;

            if (symbol == SymbolValue.Hi_Scatter)
            {
                _scatterSymbolCount++;
            }

            if (symbol == SymbolValue.Hi_Bonus)
            {
                _bonusSymbolCount++;
            }

            // Extra symbols are counted only when the theme sets an extra-suspense symbol other
            // than None.
            if (_slotMachine._themeConfig._extraSuspenseSymbol != SymbolValue.None && symbol == _slotMachine._themeConfig._extraSuspenseSymbol)
            {
                _extraSymbolCount++;
            }
        }
    }

    private void TryPlaySound(int reelId, SoundEvent ev)
    {
        FCSoundClip sound = null;
        int vis = _slotMachine._model._reels[0]._numSymbolsVisible;
        // First pass: a whole-reel entry matches only if every visible cell of this reel holds its
        // symbol. The first such entry wins and the second pass is skipped.
        foreach (CustomStopSound stopSound in _stopSounds)
        {
            if (stopSound._event != ev)
            {
                continue;
            }

            // check attributes
            if (!stopSound._wholeReel)
            {
                continue;
            }

            if (stopSound._freeSpinsOnly && !_slotMachine._model._isFreeSpinning)
            {
                continue;
            }

            if (stopSound._reels != null && stopSound._reels.Count > 0 && 
                !stopSound._reels.Contains(reelId))
            {
                continue;
            }

            bool foundInReel = true;
            for (int i = 0; i < vis; i++)
            {
                SymbolSpriteData data = _slotMachine.GetFinalBoardSymbolData(reelId, i);
                if (stopSound._symbol != data._symbolValue)
                {
                    foundInReel = false;
                    break;
                }
            }

            if (foundInReel)
            {
                sound = stopSound._sound;
                break;
            }
        }

        // Second pass: each visible row's symbol is checked against the single-symbol entries. The
        // row loop continues after a match, so a match on a later row overrides an earlier one.
        if (sound == null)
        {
            for (int i = 0; i < vis; i++)
            {
                SymbolValue symbol = _slotMachine.GetFinalBoardSymbolData(reelId, i)._symbolValue;
                foreach (CustomStopSound stopSound in _stopSounds)
                {
                    if (stopSound._event != ev)
                    {
                        continue;
                    }

                    if (stopSound._symbol != symbol)
                    {
                        continue;
                    }

                    // check attributes
                    if (stopSound._wholeReel)
                    {
                        continue;
                    }

                    if (stopSound._freeSpinsOnly && !_slotMachine._model._isFreeSpinning)
                    {
                        continue;
                    }

                    if (stopSound._reels != null && stopSound._reels.Count > 0 && 
                        !stopSound._reels.Contains(reelId))
                    {
                        continue;
                    }

                    if (_symbolsCount.ContainsKey(symbol))
                    {
                        // Example: an entry with _count 3 plays on the reel that brings its
                        // symbol's running total from 2 to 3, but not on a reel that brings the
                        // total to 4.
                        if (stopSound._count == -1 || stopSound._count == _symbolsCount[symbol])
                        {                            
                            sound = stopSound._sound;

                            if (stopSound._symbol == SymbolValue.Hi_Bonus || 
                                stopSound._symbol == SymbolValue.Hi_Scatter)
                            {
                                // A scatter or bonus total of 2 on the last reel gives no sound
                                // from this row, though a later row may still set one.
                                if (_symbolsCount[symbol] == 2 && 
                                    reelId == _slotMachine._model._numReels - 1)
                                {
                                    sound = null;
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        if (sound != null)
        {
            AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }
        
        // Only reel stop events can stop the suspense sound here; bounce-backs never do.
        if (_stopSuspenseOn3Scatters || _stopSuspenseOn3Bonus || _stopSuspenseOn3Extra)
        {
            if (ev == SoundEvent.OnReelStop)
            {
                if (_scatterSymbolCount >= 3 || _bonusSymbolCount >= 3 || _extraSymbolCount >= 3)
                {
                    _slotMachine.StopSuspenseSound(0.05f);
                }
            }
        }
    }
}
