/*
 * Drives the reel animation of a slot spin from configured spin sequences. SetupSpin picks a
 * sequence by mode and conditions. CreateReelSpinInfo then turns each reel's blocks into a queue
 * of ReelSpinInfo, computing cut positions and merging looping sounds on the way. Spin sets
 * _spinning, and each Update advances the front block of every reel queue until all queues are
 * empty. Start must have built _movementConfigDict before any sequence is parsed. SetupSpin must
 * run before Spin, because Update reads _reels and _reelSpinInfos, which SetupSpin fills.
 */
using FC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Random = UnityEngine.Random;

public class ReelSpinManager : MonoBehaviour {
    
    private const float MIN_REASONABLE_FRAME_RATE = 20f;
    private const float MIN_SPEED_TO_CUT = 20f;
    /// <summary>
    /// Update caps each frame's step to this many seconds. A 0.2 s hitch therefore moves the reels
    /// only 0.05 s, and the spin runs longer in real time instead of skipping.
    /// </summary>
    private const float MAX_UPDATE_TIME = .05f;
    
    /// <summary>
    /// A block's _reelPos with this value is replaced in ParseSpinBlocks by the reel's final stop
    /// index; the default -1 means no fixed position.
    /// </summary>
    public static readonly int SET_AS_FINAL_REEL_INDEX = -2;
    
    /// <summary>
    /// Start turns this list into _movementConfigDict keyed by movement; when two entries share a
    /// movement, the first is kept and later ones are only logged.
    /// </summary>
    public List<ReelSpinMovementConfiguration> _movementConfigs;

    /// <summary>
    /// QuickStop appends this sequence's per-reel blocks after each reel's current block.
    /// </summary>
    public ReelSpinSequence _defaultQuickStopReelSequence;
    public ReelSpinSequence _defaultSpin;
    public List<ReelSpinSequence> _globalSequences;
    public List<ReelSpinSequence> _globalTestSequences;
    public ReelSpinSequence _defaultTestSequence;
    public bool _autoSpin = false;

    /// <summary>
    /// Start resolves UseModeFromGameSettings once, and GetReelSpinSequence switches on the result;
    /// Disabled makes Start return before building any dictionary.
    /// </summary>
    public ReelSpinManagerMode _reelSpinManagerMode;
    public enum ReelSpinManagerMode
    {
        Normal,
        Disabled,
        CycleGlobalSequences,
        UseGlobalTestSequences,
        UseDefaultTestSequence, 
        UseThemeSpecificSequences, 
        UseModeFromGameSettings
    }
    
    /// <summary>
    /// Set by SetupSpin; index i here matches index i of _reelSpinInfos and of the chosen
    /// sequence's _reelSequences.
    /// </summary>
    [HideInInspector]
    public List<iReel> _reels;
    /// <summary>
    /// One queue per reel. Element 0 is the block now playing, and UpdateReel removes blocks from
    /// the front as they finish; an empty queue means that reel has stopped.
    /// </summary>
    [HideInInspector]
    public List<List<ReelSpinInfo>> _reelSpinInfos;
    [HideInInspector]
    public Dictionary<ReelSpinMovement, ReelSpinMovementConfiguration> _movementConfigDict;
    /// <summary>
    /// Empty until CreateAudioDictCor finds the audio player, so sounds requested before then are
    /// skipped by the ContainsKey checks.
    /// </summary>
    [HideInInspector]
    public Dictionary<ReelSpinSFX, FCSoundClip> _sfxDict;
    [HideInInspector]
    public string _currentReelSpinSequenceName = string.Empty;
    /// <summary>
    /// GetReelSpinSequence increments this before use, so starting from 0 with three sequences the
    /// picks are 1, 2, 0, 1 and so on.
    /// </summary>
    [HideInInspector]
    public int _cycleGlobalSequenceIndex = 0;
    private StringBuilder _sb = new StringBuilder();
    
    private Dictionary<ReelSpinMovement, ReelSpinMovementConfiguration> _movementConfigDictCopy;
    /// <summary>
    /// Set by Spin and cleared by CheckEndOfSpin once every reel queue is empty; Update does
    /// nothing while it is false.
    /// </summary>
    private bool _spinning;
    /// <summary>
    /// The first instance to run Start keeps the slot; later ones leave it unchanged.
    /// </summary>
    public static ReelSpinManager instance;
    private float _numFrames;
    private float _currentFrameRate;
    private float _frameTime;
    private bool _slow;
    
    /// <summary>
    /// Runtime state for one block on one reel. Its values are mutable, and DealWithCutting,
    /// PotentiallyExtendSounds and UpdateReel all rewrite them after construction.
    /// </summary>
    public class ReelSpinInfo
    {
        public float _elapsedTime;
        public float _totalTime;
        public float _sfxTime;
        public float _elapsedDistance;
        /// <summary>
        /// Reel index to jump to when the cut fires, computed by DealWithCutting only for blocks
        /// with _cut or _cutTime; -1 means not computed.
        /// </summary>
        public int _setPos = -1;
        /// <summary>
        /// Reel index the reel is known to be at when this block begins, used by DealWithCutting as
        /// an anchor; negative values mean unknown.
        /// </summary>
        public int _reelPos = -1;
        public ReelSpinMovement _movement;
        public List<ReelSpinVFXConfiguration> _vfx;
        public List<ReelSpinSFX> _sfx;
        public ReelSpinMovementConfiguration _config;
        public float _cutTime;
        public bool _cut;
        public bool _started;
        public float _speed;
        public float _checkOutcomeTime;
        /// <summary>
        /// Merges a timed block with its underlying block: timed values win when positive, cut
        /// flags are ORed, timed VFX replace vfxList only when non-empty, and sounds from both are
        /// concatenated.
        /// </summary>
        public ReelSpinInfo(SingleReelSequence.TimedReelSpinBlock timedBlock, List<ReelSpinVFXConfiguration> vfxList, ReelSpinMovementConfiguration config)
        {
            ReelSpinBlock block = timedBlock._block;
            
            _movement = block._movement;
            // For example, a timed time of 0 with a block time of 1.5 gives 1.5 s, while a timed
            // time of 0.8 gives 0.8 s.
            _totalTime = timedBlock._time > 0f ? timedBlock._time : block._time;
            _cut = timedBlock._cut || block._cut;
            _cutTime = timedBlock._cutTime > 0f ? timedBlock._cutTime : block._cutTime;
            if (timedBlock._vfx != null && timedBlock._vfx.Count > 0)
            {
                _vfx = timedBlock._vfx;
            }
            else
            {
                _vfx = vfxList;
            }
            // ToList makes a new list, so later additions never touch the block's own sound array.
            _sfx = block._sfx.ToList();
            _sfx.AddRange(timedBlock._sfx.ToList());

            // A per-block config override wins over the movement-wide config passed in.
            _config = timedBlock._block._configOverride ?? config;
            _speed = _config.GetSpeed();
            _reelPos = timedBlock._reelPos;
            
            _sfxTime = _totalTime;
            // _sfxTime starts equal to the block duration; PotentiallyExtendSounds may lengthen it
            // or set it to zero.
            if (_movement == ReelSpinMovement.Rumble)
            {
                // For Rumble, _speed holds a phase offset rather than a speed: GetDistanceToMove
                // adds it to elapsed time. For example, 40 from the generator with a 0.5 s cycle
                // gives 0.4 / 0.5 = 0.8. GetSymbolsToPass returns 0 for Rumble, so this value
                // never counts as travel.
                _speed = Brain.instance._rnd._rand.Next(0, 100) / 100f / _config._timePerCycle;
            } 
        }
        
        public bool ContainsSFX(ReelSpinSFX sfxToCheck)
        {
            if (_sfx != null && _sfx.Count > 0)
            {
                for (int sfxId = 0; sfxId < _sfx.Count; sfxId++)
                {
                    if (_sfx[sfxId] == sfxToCheck)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
    
    /// <summary>
    /// Result of CreateReelSpinInfo: one block queue per reel, plus the start times of blocks
    /// flagged for mid-spin outcome checks.
    /// </summary>
    public class ReelSpinInfoContainer
    {
        /// <summary>
        /// Lists are added in reel order as each reel is parsed, so while reel n is being parsed
        /// only reels 0 to n-1 are present.
        /// </summary>
        public List<List<ReelSpinInfo>> _fullInfoLists = new List<List<ReelSpinInfo>>();
        /// <summary>
        /// Times are measured from the start of the spin and gathered from all reels into one list;
        /// the list stays null until the first time is added.
        /// </summary>
        public List<float> _timesToCheck;
        
        public void AddTimeToCheck(float timeToCheck)
        {
            if (_timesToCheck == null)
            {
                _timesToCheck = new List<float>();
            }
            _timesToCheck.Add(timeToCheck);
        }
    }

    /// <summary>
    /// Resolves the singleton and the mode, then builds the movement config lookup; the sound
    /// lookup is built later, by the coroutine.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }

        // This is resolved once, here; changing the game setting later has no effect on this
        // instance.
        if (_reelSpinManagerMode == ReelSpinManagerMode.UseModeFromGameSettings)
        {
            _reelSpinManagerMode = GameSettings.instance._reelSpinManagerMode;
        }
    
        // Returning here leaves _movementConfigDict and _sfxDict null, so the parsing and playback
        // methods must not be used while disabled.
        if (_reelSpinManagerMode == ReelSpinManagerMode.Disabled)
        {
            return;
        }
        
        _autoSpin = false;
        _movementConfigDict = new Dictionary<ReelSpinMovement, ReelSpinMovementConfiguration>();
        // Each config's speed is reset before it goes into the dictionary, which undoes any
        // earlier ModifySpeed scaling on the shared asset.
        for (int configIndex = 0; configIndex < _movementConfigs.Count; configIndex++)
        {
            if (!_movementConfigDict.ContainsKey(_movementConfigs[configIndex]._movement))
            {
                _movementConfigs[configIndex].ResetSpeed();
                _movementConfigDict.Add(_movementConfigs[configIndex]._movement, _movementConfigs[configIndex]); 
            }
            else
            {
                FC.Debug.LogError("Extra movement configuration found for movement type: " + _movementConfigs[configIndex]._movement);
            }
           
        }
        // Audio may not exist yet when Start runs, so the sound map is filled by a coroutine that
        // waits for it.
        StartCoroutine(CreateAudioDictCor());
    }

    /// <summary>
    /// Polls for the global audio set and then maps each reel sound ID to its clip.
    /// </summary>
    private IEnumerator CreateAudioDictCor()
    {
        // An empty map is in place before the wait, so lookups during the wait see a missing key
        // instead of a null dictionary.
        _sfxDict = new Dictionary<ReelSpinSFX, FCSoundClip>();
        // Checks every 0.2 s until both the player and its global audio exist.
        while (AudioPlayer.instance == null || AudioPlayer.instance._globalAudio == null)
        {
            yield return new WaitForSeconds(.2f);
        }

        _sfxDict = new Dictionary<ReelSpinSFX, FCSoundClip>()
        {
            {ReelSpinSFX.Build1, AudioPlayer.instance._globalAudio._lights_SFX_Riser_1},
            {ReelSpinSFX.BonusLand, AudioPlayer.instance._globalAudio._lights_bonus_land},
            {ReelSpinSFX.BonusTrigger, AudioPlayer.instance._globalAudio._lights_bonus_trigger},
            {ReelSpinSFX.NormalReelStop, AudioPlayer.instance._globalAudio._lights_normal_stop},
            {ReelSpinSFX.ScatterLand, AudioPlayer.instance._globalAudio._lights_scatter_land},
            {ReelSpinSFX.ScatterTrigger, AudioPlayer.instance._globalAudio._lights_VO_bonus},
            {ReelSpinSFX.Shing, AudioPlayer.instance._globalAudio._lights_shing},
            {ReelSpinSFX.WildLand, AudioPlayer.instance._globalAudio._lights_wild_land},
            {ReelSpinSFX.VOBonus, AudioPlayer.instance._globalAudio._lights_VO_bonus},
            {ReelSpinSFX.VOOneMore, AudioPlayer.instance._globalAudio._lights_VO_onemore},
            {ReelSpinSFX.VOChance, AudioPlayer.instance._globalAudio._lights_VO_chance},
            {ReelSpinSFX.VODoubleWildChance, AudioPlayer.instance._globalAudio._lights_VO_doublewildchance},
            {ReelSpinSFX.Nudge1, AudioPlayer.instance._globalAudio._lights_nudge_1},
            {ReelSpinSFX.Nudge2, AudioPlayer.instance._globalAudio._lights_nudge_2},
            {ReelSpinSFX.Nudge3, AudioPlayer.instance._globalAudio._lights_nudge_3},
            {ReelSpinSFX.Nudge4, AudioPlayer.instance._globalAudio._lights_nudge_4},
            {ReelSpinSFX.Nudge5, AudioPlayer.instance._globalAudio._lights_nudge_5},
            {ReelSpinSFX.Rumble, AudioPlayer.instance._globalAudio._lights_rumble},
            {ReelSpinSFX.VO1Bonus, AudioPlayer.instance._globalAudio._lights_VO_1_Bonus},
            {ReelSpinSFX.VO2Bonus, AudioPlayer.instance._globalAudio._lights_VO_2_Bonus},
            {ReelSpinSFX.VO3Bonus, AudioPlayer.instance._globalAudio._lights_VO_3_Bonus},
            {ReelSpinSFX.VO4Bonus, AudioPlayer.instance._globalAudio._lights_VO_4_Bonus},
            {ReelSpinSFX.VO5Bonus, AudioPlayer.instance._globalAudio._lights_VO_5_Bonus},
            {ReelSpinSFX.VO6Bonus, AudioPlayer.instance._globalAudio._lights_VO_6_Bonus},
            {ReelSpinSFX.VO7Bonus, AudioPlayer.instance._globalAudio._lights_VO_7_Bonus},
            {ReelSpinSFX.VO8Bonus, AudioPlayer.instance._globalAudio._lights_VO_8_Bonus},
            {ReelSpinSFX.VO9Bonus, AudioPlayer.instance._globalAudio._lights_VO_9_Bonus},
            {ReelSpinSFX.VO10Bonus, AudioPlayer.instance._globalAudio._lights_VO_10_Bonus},
            {ReelSpinSFX.VORetrigger, AudioPlayer.instance._globalAudio._lights_VO_Retrigger},
            {ReelSpinSFX.VOTwoMore, AudioPlayer.instance._globalAudio._lights_VO_twomore},
            {ReelSpinSFX.VOBonusToWild, AudioPlayer.instance._globalAudio._lights_VO_bonus_to_wild},
            {ReelSpinSFX.Cascade, AudioPlayer.instance._globalAudio._lights_cascade},
            {ReelSpinSFX.RiserEnd, AudioPlayer.instance._globalAudio._lights_riser_end},
            {ReelSpinSFX.RumbleV2, AudioPlayer.instance._globalAudio._lights_rumble_v2},
            {ReelSpinSFX.RumbleV3, AudioPlayer.instance._globalAudio._lights_rumble_v3}
        };
    }
    
    private int GetSymbolsToCut(List<ReelSpinInfo> infoList, int startIndex = 0)
    {
        int numSymbols = 0;
        int lastUncutIndex = infoList.Count - 1;

        for (int infoIndex = startIndex; infoIndex < infoList.Count; infoIndex++)
        {
            if (infoList[infoIndex]._reelPos >= 0)
            {
                lastUncutIndex = infoIndex;
            }
        }
        
        for (int infoIndex = lastUncutIndex; infoIndex >= 0; infoIndex--)
        {
            ReelSpinInfo info = infoList[infoIndex];
            numSymbols += GetSymbolsToPass(info, info._totalTime - info._cutTime);
            if (info._cut || info._cutTime > 0f)
            {
                return numSymbols;
            }
        }

        return numSymbols;
    }
    
    /// <summary>
    /// Number of whole symbols a block moves past in the given time, rounded to the nearest
    /// integer; negative speeds give negative counts.
    /// </summary>
    private int GetSymbolsToPass(ReelSpinInfo info, float time)
    {
        ReelSpinMovement movement = info._movement;
        // These movements play a curve in place or stand still, so they pass no symbols no matter
        // how long they run.
        if (movement == ReelSpinMovement.BounceStop || 
            movement == ReelSpinMovement.BreatheUp ||
            movement == ReelSpinMovement.None ||
            movement == ReelSpinMovement.Rumble)
        {
            return 0;
        }
        
        float speed = info._speed;
        // For example, a speed of 12 symbols per second over 0.25 s gives 3, and over 0.3 s gives
        // 3.6, which rounds to 4.
        int numSymbols = Mathf.RoundToInt(speed * time);
        return numSymbols;
    }

    private float TimeRemainingInReelSpin(List<ReelSpinInfo> infoList)
    {
        float timeRemaining = 0f;
        for (int infoIndex = 0; infoIndex < infoList.Count; infoIndex++)
        {
            timeRemaining += infoList[infoIndex]._totalTime - infoList[infoIndex]._elapsedTime;
        }
        return timeRemaining;
    }
    
    /// <summary>
    /// Keeps each reel's current block and replaces everything queued after it with the quick-stop
    /// sequence; the current block still plays to its full time.
    /// </summary>
    public void QuickStop()
    {
        // This is built before _reelSpinInfos is changed, so DealWithCutting inside it still reads
        // each reel's current block to find where that reel will be.
        ReelSpinInfoContainer quickStopEnd = CreateReelSpinInfo(_defaultQuickStopReelSequence, _reels);
        FC.Debug.Log("Quick stopping!");
        for (int index = 0; index < _reelSpinInfos.Count; index++)
        {
            // Reels that have already stopped keep their empty queue.
            if (_reelSpinInfos[index] == null || _reelSpinInfos[index].Count <= 0) { continue; }

            ReelSpinInfo info = _reelSpinInfos[index][0];
            // A current block that will pass no more symbols, such as a stationary movement or one
            // already at its end, leaves the reel's queue unchanged.
            int symbolsToPass = GetSymbolsToPass(info, info._totalTime - info._elapsedTime);
            if (symbolsToPass <= 0) { continue; }

            List<ReelSpinInfo> newSinglReelInfos = new List<ReelSpinInfo>();
            newSinglReelInfos.Add(info);
            // Assumes the quick-stop sequence has a list for every reel index in _reelSpinInfos.
            newSinglReelInfos.AddRange(quickStopEnd._fullInfoLists[index]);
            _reelSpinInfos[index] = newSinglReelInfos;
        }
    }
    
    public bool HasSpin()
    {
        return _defaultTestSequence != null;
    }
    
    public bool Enabled()
    {
        return _reelSpinManagerMode != ReelSpinManagerMode.Disabled;
    }

    /// <summary>
    /// Runs once when a block starts: plays its sounds and applies its VFX to this reel and,
    /// through per-reel VFX arrays, to the other reels.
    /// </summary>
    private void ActivateReelSpinBlock(ReelSpinInfo info, iReel reel)
    {
        #region Sound FX
        if (info._sfx.Count > 0)
        {
            for (int sfxId = 0; sfxId < info._sfx.Count; sfxId++)
            {
                if (_sfxDict.ContainsKey(info._sfx[sfxId])) 
                {
                    FCSoundClip clip = _sfxDict[info._sfx[sfxId]];
                    if (clip != null)
                    {
                        // Non-looping clips always play. A looping clip plays only while _sfxTime
                        // is positive, because PotentiallyExtendSounds sets later blocks to zero
                        // after folding their time into the first block of the run.
                        if (!clip._looping || info._sfxTime > 0f)
                        {
                            AudioPlayer.instance.PlaySoundEffectForTime(clip, info._sfxTime);
                        }
                    } 
                    else
                    {
                        FC.Debug.LogError("NULL SFX found for ID: " + info._sfx[sfxId]);
                    }
                } else if (info._sfx[sfxId] == ReelSpinSFX.ThemeLaughingHead && CustomLightsUiSetup.useLaughingHead)
                {
                    FC.Debug.LogError("NO SFX found for ID: " + info._sfx[sfxId]);
                }
            }
        }
        

        // Works on a copy, so the entries added for this reel below do not grow the info's own
        // list, which may be shared with the block asset.
        List<ReelSpinVFXConfiguration> reelVfxConfigCopy = new List<ReelSpinVFXConfiguration>();
        for (int vfxIndex = 0, configLength = info._vfx.Count; vfxIndex < configLength; vfxIndex++)
        {
            reelVfxConfigCopy.Add(info._vfx[vfxIndex]);
        }
        
        List<ReelSpinVFXConfiguration> reelVfxConfig = reelVfxConfigCopy;
        if (reelVfxConfig != null && reelVfxConfig.Count > 0)
        {
            for (int configIndex = 0, configLength = reelVfxConfig.Count; configIndex < configLength; configIndex++)
            {
                // Configs with per-reel VFX carry an array indexed by reel. This reel's entry
                // joins its own list, and every other reel gets its entry at once.
                if (reelVfxConfig[configIndex] != null && reelVfxConfig[configIndex].HasReelVFX)
                {
                    ReelSpinVFXConfiguration[] reelConfigs = reelVfxConfig[configIndex]._reelVfx;
                    // The per-reel array may be shorter than the reel count but never longer; a
                    // longer array is logged and that config's per-reel part is skipped.
                    if (_reels.Count < reelConfigs.Length)
                    {
                        FC.Debug.LogError("HUGE ERROR! NOT ENOUGH REELS FOR THIS REEL VFX BLOCK! " + reelVfxConfig[configIndex].name);
                    }
                    else
                    {
                        for (int reelIndex = 0, reelLength = reelConfigs.Length; reelIndex < reelLength; reelIndex++)
                        {
                            if (reelConfigs[reelIndex] != null)
                            {
                                // The length captured in the loop header means entries appended
                                // here are not visited again in this pass.
                                if (_reels[reelIndex] == reel)
                                {
                                    reelVfxConfig.Add(reelConfigs[reelIndex]);

                                } 
                                else
                                {
                                    _reels[reelIndex].SetReelVFX(
                                        new List<ReelSpinVFXConfiguration>() {reelConfigs[reelIndex]});
                                }
                                
                            }
                        }
                    }
                }
            }
        }
        #endregion
        // This reel gets the combined list: the block's own configs plus the per-reel entries that
        // matched it.
        reel.SetReelVFX(reelVfxConfig);
    }

    /// <summary>
    /// Advances only the front block of one reel by elapsedTime. When that block finishes, the
    /// leftover time is passed on by recursion to the next block. Movement is computed from each
    /// block's absolute elapsed time, so the reel receives only the difference from what it has
    /// already moved.
    /// </summary>
    private void UpdateReel(List<ReelSpinInfo> infoList, float elapsedTime, iReel reel, int index, bool checkForEndOfSpin = true)
    {
        if (infoList.Count > 0 && elapsedTime > 0)
        {
            ReelSpinInfo info = infoList[0];
            // _started makes sounds and VFX fire once per block, even though a block spans many
            // frames.
            if (!info._started)
            {
                ActivateReelSpinBlock(info, reel);
                info._started = true;
            }
            
            // Time is cut into slices of a third of one symbol's duration. For example, at 15
            // symbols/s a slice is 1/45 ≈ 0.022 s, so a 0.05 s frame takes three steps: 0.022,
            // 0.022 and 0.006. A speed of 0 uses a 1/3 s slice and stops after one step.
            float originalSpeed = info._speed == 0 ? 1f : 1f / Math.Abs(info._speed);
            float tinySlice = originalSpeed / 3f;
            float updatedTime = 0;
            float distanceMoved = 0;
            // Small steps let cut times and block ends be detected near the moment they occur
            // rather than only at frame boundaries.
            while (updatedTime < elapsedTime)
            {
                float dt = Mathf.Min(tinySlice, elapsedTime - updatedTime);
                
                updatedTime += dt;
                info._elapsedTime += dt;

                // At the block's end, the overshoot within this slice plus the unused rest of the
                // frame is carried into the next block.
                if (info._elapsedTime >= info._totalTime)
                {
                    // For example, a block ending 0.01 s into a 0.02 s slice, with 0.01 s of the
                    // frame left after it, carries 0.02 s forward.
                    float extraElapsedTime = info._elapsedTime - info._totalTime;
                    extraElapsedTime += elapsedTime - updatedTime;

                    info._elapsedTime = info._totalTime;

                    // Setting updatedTime to the full frame ends this loop after the current pass;
                    // the carried time is consumed by the recursive call instead.
                    updatedTime = elapsedTime;
                    infoList.Remove(info);

                    // When the next block is a hard cut, the reel jumps to that block's
                    // precomputed _setPos before it starts moving.
                    if (infoList.Count > 0)
                    {
                        ReelSpinInfo nextInfo = infoList[0];
                        if (nextInfo._cut)
                        {
                            if (nextInfo._setPos < 0)
                            {
                                FC.Debug.LogError(
                                    "INFO'S SET POSITION IS NOT SET RIGHT! THIS IS A BIG PROBLEM!");
                            }

                            reel.SetPosition(nextInfo._setPos);
                        }

                        // checkForEndOfSpin is false here, so only the outermost call reports the
                        // stop. After this returns, the rest of the pass still runs for the
                        // finished block, which sets its movement to its exact end value.
                        UpdateReel(infoList, extraElapsedTime, reel, index, false);
                    }
                }

                // A mid-block cut jumps the reel once its elapsed time reaches _cutTime; _cutTime
                // is then zeroed so the jump does not repeat.
                if (info._cutTime > 0 && info._elapsedTime >= info._cutTime)
                {
                    if (info._setPos < 0)
                    {
                        FC.Debug.LogError("INFO'S SET POSITION IS NOT SET RIGHT! THIS IS A BIG PROBLEM!");
                    }

                    reel.SetPosition(info._setPos);
                    info._cutTime = 0f;
                }
                
                // This is the change in position since the last step, not an absolute position;
                // see GetDistanceToMove.
                float distanceToMove = GetDistanceToMove(info);
                distanceMoved += distanceToMove;
                info._elapsedDistance += distanceToMove;
                
                if (distanceToMove != 0)
                {
                    reel.Spin(distanceToMove);
                }
                
                // Zero-speed blocks, such as None, stop stepping after one pass. This also keeps
                // the 1/3 s slice from needing many loops.
                if (info._speed == 0f)
                {
                    break;
                }
            }
            
            // The reel is reported as stopped in the frame its queue empties. Later frames skip it
            // because an empty queue fails the first check.
            if (checkForEndOfSpin && infoList.Count == 0)
            {
                reel.ReelHasStopped();
                CheckEndOfSpin();
            }
        }
    }
    
    /// <summary>
    /// The spin stays active while any reel still has a block queued.
    /// </summary>
    private void CheckEndOfSpin()
    {
        _spinning = false;
        for (int infoIndex = 0; infoIndex < _reelSpinInfos.Count; infoIndex++)
        {
            if (_reelSpinInfos[infoIndex].Count > 0)
            {
                _spinning = true;
                return;
            }   
        }
    }

    private void UpdateMovementConfigDict(float multiplier)
    {
        _movementConfigDict[ReelSpinMovement.Normal].ModifySpeed(multiplier);
        _movementConfigDict[ReelSpinMovement.Cascading].ModifySpeed(multiplier);
        _movementConfigDict[ReelSpinMovement.Reverse].ModifySpeed(multiplier);
        _movementConfigDict[ReelSpinMovement.Sync].ModifySpeed(multiplier);
        _movementConfigDict[ReelSpinMovement.ReverseSync].ModifySpeed(multiplier);
    }

    private void SlowDownSpins()
    {
        _slow = true;
        UpdateMovementConfigDict(.5f);
        
    }

    private void SpeedUpSpins()
    {
        _slow = false;
        UpdateMovementConfigDict(2f);
    }
    
    private void CalculateFrameRate()
    {
        _numFrames++;
        _frameTime += Time.deltaTime;
        if (_frameTime > 1f)
        {
            _currentFrameRate = _numFrames / _frameTime;
            if (_currentFrameRate < MIN_REASONABLE_FRAME_RATE && !_slow)
            {
                FC.Debug.LogError("Slowing spin!");
                SlowDownSpins();
            }
        }

        if (_frameTime > 10f)
        {
            if (_currentFrameRate > MIN_REASONABLE_FRAME_RATE && _slow)
            {
                FC.Debug.LogError("Speeding up spin!");
                SpeedUpSpins();
            }
            _frameTime = 0f;
            _numFrames = 0f;
        }
    }
    
    /// <summary>
    /// Each reel gets the same capped frame time, so a hitch delays all reels equally.
    /// </summary>
    void Update()
    {
        

        if (_spinning)
        {
            for (int infoIndex = 0; infoIndex < _reelSpinInfos.Count; infoIndex++)
            {
                // Assumes _reels and _reelSpinInfos have the same length; SetupSpin fills both
                // from the same reel list.
                UpdateReel(_reelSpinInfos[infoIndex], Mathf.Min(Time.deltaTime, MAX_UPDATE_TIME), _reels[infoIndex], infoIndex);
            }
        }
    }

    private float GetTimeForOneSymbol(ReelSpinInfo info)
    {
        ReelSpinMovementConfiguration config = info._config ?? this._movementConfigDict[info._movement];

        switch (info._movement)
        {
            case ReelSpinMovement.Normal: 
            case ReelSpinMovement.Reverse:
                return 1f / config.GetSpeed();
        }

        FC.Debug.LogError("Get time for one symbol function not set for movement: " + info._movement);
        return 0f;
    }
    /// <summary>
    /// Returns the movement for the next step: the target displacement at the block's current
    /// elapsed time minus the displacement already applied (_elapsedDistance). Summed over a block,
    /// the steps therefore reach the target exactly, whatever the slicing.
    /// </summary>
    private float GetDistanceToMove(ReelSpinInfo info)
    {
        
        

        // A movement with no config on the info and no dictionary entry makes the indexer throw.
        ReelSpinMovementConfiguration config = info._config ?? this._movementConfigDict[info._movement];
        
        float currentElapsedDistance = info._elapsedDistance;
        float newNormalizedElpasedTime = info._elapsedTime / info._totalTime;
        switch (info._movement)
        {
            // Rumble oscillates along its curve, scaled by _additionalParameter. The phase offset
            // stored in _speed shifts the start, and the subtraction loop wraps the time into one
            // cycle. For example, elapsed 0.1 plus offset 0.8 with a 0.5 s cycle gives 0.4, which
            // is 0.8 of the cycle.
            case ReelSpinMovement.Rumble:
                if (newNormalizedElpasedTime < 1f)
                {
                    float elapsedTimeInThisCycle = info._elapsedTime + info._speed;
                    while (elapsedTimeInThisCycle > config._timePerCycle)
                    {
                        elapsedTimeInThisCycle -= config._timePerCycle;
                    }
                    float normalizedEvaluationTime = elapsedTimeInThisCycle / config._timePerCycle;
                    return (config._movementCurve.Evaluate(normalizedEvaluationTime) * config._additionalParameter) - info._elapsedDistance;
                }
                // Once the block reaches its full time, everything it moved is undone, so the reel
                // ends where it began.
                return -currentElapsedDistance;                
            case ReelSpinMovement.Normal:
            case ReelSpinMovement.Reverse:
            case ReelSpinMovement.Sync:
            case ReelSpinMovement.ReverseSync:
                // Linear travel. For example, speed 10 at elapsed 0.35 s with 3 already moved
                // gives 0.5 for this step.
                float newDistanceToMove = info._speed * info._elapsedTime - info._elapsedDistance;
                return newDistanceToMove;
            case ReelSpinMovement.BreatheUp:
            case ReelSpinMovement.BounceStop:
                var curve = config._movementCurve;
                // The curve is negated and scaled by _speed, so _speed acts as an amplitude here,
                // not a rate.
                float distanceToMove = -curve.Evaluate(newNormalizedElpasedTime) * info._speed - info._elapsedDistance;
                return distanceToMove;
            case ReelSpinMovement.Nudge:
            case ReelSpinMovement.ReverseNudge:
                var nudgeCurve = config._movementCurve;
                // Same as above without the negation, so nudges follow the curve's own sign.
                float nudgeDistanceToMove = nudgeCurve.Evaluate(newNormalizedElpasedTime) * info._speed - info._elapsedDistance;
                return nudgeDistanceToMove;
            case ReelSpinMovement.None:
                return 0f;
            
        }

        FC.Debug.LogError("No reel spin movement found for: " + info._movement);
        return 0;
    }
    
    /// <summary>
    /// Counts symbols passed from the start of the queue up to a given time, counting a block that
    /// is only partly done in proportion. For example, blocks of (1 s, 10/s) and (2 s, 20/s) at
    /// time 1.5 give 10 + round(20 × 0.5) = 20. A time past the end gives the total for all blocks.
    /// </summary>
    public int GetSymbolsFromStartAtTime(List<ReelSpinInfo> infoList, float time)
    {
        float elapsedTime = 0f;
        int numSymbolsPassed = 0;
        for (int infoIndex = 0; infoIndex < infoList.Count; infoIndex++)
        {
            ReelSpinInfo info = infoList[infoIndex];
            if (elapsedTime + info._totalTime > time)
            {
                numSymbolsPassed += GetSymbolsToPass(info, time - elapsedTime);
                return numSymbolsPassed;
            }
            numSymbolsPassed += GetSymbolsToPass(info, info._totalTime);
            elapsedTime += info._totalTime;
        }

        return numSymbolsPassed;
    }

    /// <summary>
    /// Counts symbols still to pass from a time, measured from the queue's start, to the end. A
    /// whole block counts only its travel after its cut time, because the cut jumps the reel. For
    /// example, blocks of (1 s, 10/s) and (2 s, 20/s) at time 0.5 give 20 × 2 + round(10 × 0.5) =
    /// 45.
    /// </summary>
    public int GetSymbolsFromEndAtTime(List<ReelSpinInfo> infoList, float time)
    {
        float totalElapsedTime = 0f;
        for (int infoIndex = 0; infoIndex < infoList.Count; infoIndex++)
        {
            totalElapsedTime += infoList[infoIndex]._totalTime;
        }
        
        int numSymbolsPassed = 0;
        for (int infoIndex = infoList.Count - 1; infoIndex >= 0; infoIndex--)
        {
            ReelSpinInfo info = infoList[infoIndex];
            if (totalElapsedTime - info._totalTime < time)
            {
                numSymbolsPassed += GetSymbolsToPass(info, totalElapsedTime - time);
                return numSymbolsPassed;
            }

            // The partly covered block counted above does not subtract its cut time; only whole
            // blocks do.
            numSymbolsPassed += GetSymbolsToPass(info, info._totalTime - info._cutTime);
            totalElapsedTime -= info._totalTime;
        }

        return numSymbolsPassed;
    }

    /// <summary>
    /// Works backward from the final stop: reel indices fall as symbols pass, so the index at an
    /// earlier time is the final index plus the symbols still to pass. For example, final 5 with 10
    /// symbols to go on a 20-symbol reel gives 15.
    /// </summary>
    public int GetReelPositionAtTimeFromEnd(iReel reel, List<ReelSpinInfo> infoList, float time)
    {
        int symbolsPassedAtTimeToEnd = GetSymbolsFromEndAtTime(infoList, time);
        int finalReelIndex = reel.GetFinalReelIndex();
        int reelLength = reel.GetLengthOfReel();
        int reelPosAtTime = finalReelIndex + symbolsPassedAtTimeToEnd;
        return HelperMethods.Mod(reelPosAtTime, reelLength);
    }

    /// <summary>
    /// Works forward from where the reel is now: current index minus symbols passed. For example,
    /// current 15 with 10 passed gives 5, wrapped by HelperMethods.Mod.
    /// </summary>
    public int GetReelPositionAtTimeFromStart(iReel reel, List<ReelSpinInfo> infoList, float time)
    {
        int symbolsPassedUpToTime = GetSymbolsFromStartAtTime(infoList, time);
        int currentReelIndex = reel.GetCurrentReelIndex();
        int reelLength = reel.GetLengthOfReel();
        int reelPosAtTime = currentReelIndex - symbolsPassedUpToTime;
        return HelperMethods.Mod(reelPosAtTime, reelLength);
    }

    /// <summary>
    /// Finds the time of the first cut: the start of a hard-cut block, or the start of a block plus
    /// its _cutTime. It then projects the current position forward to that time.
    /// </summary>
    public int GetReelPositionAtTimeOfCut(iReel reel, List<ReelSpinInfo> infoList)
    {
        float timeUntilCut = 0f;
        for (int infoIndex = 0; infoIndex < infoList.Count; infoIndex++)
        {
            if (infoList[infoIndex]._cut)
            {
                break;
            }

            if (infoList[infoIndex]._cutTime > 0f)
            {
                timeUntilCut += infoList[infoIndex]._cutTime;
                break;
            }
            timeUntilCut += infoList[infoIndex]._totalTime;
        }

        return GetReelPositionAtTimeFromStart(reel, infoList, timeUntilCut);
    }



    /// <summary>
    /// For each block with a cut, computes _setPos by counting travel back from the next block with
    /// a known _reelPos, or from the final index. This makes the reel reach that anchor exactly. It
    /// then compares parities and may turn the cut into one extra symbol of travel.
    /// </summary>
    public void DealWithCutting(iReel reel, List<ReelSpinInfo> singleReelInfo, int index)
    {
        for (int infoIndex = 0; infoIndex < singleReelInfo.Count; infoIndex++)
        {
            if (singleReelInfo[infoIndex]._cut || singleReelInfo[infoIndex]._cutTime > 0f)
            {
                // With no later anchor, the count runs to the end of the queue and the anchor is
                // the reel's final stop.
                int nextSpecifiedPosIndex = singleReelInfo.Count;
                int nextSpecifiedPosValue = reel.GetFinalReelIndex();
                for (int moreInfoIndex = infoIndex + 1; moreInfoIndex < singleReelInfo.Count; moreInfoIndex++)
                {
                    if (singleReelInfo[moreInfoIndex]._reelPos >= 0)
                    {
                        nextSpecifiedPosIndex = moreInfoIndex;
                        nextSpecifiedPosValue = singleReelInfo[moreInfoIndex]._reelPos;
                        break;
                    }
                }

                // Each block counts only the travel after its cut point. For example, 8 symbols
                // from the cut, an anchor of 3 and a 20-symbol reel give _setPos 11.
                int totalSymbolsFromCut = 0;
                for (int midInfoIndex = infoIndex; midInfoIndex < nextSpecifiedPosIndex; midInfoIndex++)
                {
                    totalSymbolsFromCut += GetSymbolsToPass(singleReelInfo[midInfoIndex],
                        singleReelInfo[midInfoIndex]._totalTime - singleReelInfo[midInfoIndex]._cutTime);
                }

                int reelLength = reel.GetLengthOfReel();
                int cutIndex = HelperMethods.Mod(nextSpecifiedPosValue + totalSymbolsFromCut, reelLength);

                singleReelInfo[infoIndex]._setPos = cutIndex;

                // Estimates where the reel will be at the cut. It starts from the current index,
                // moved past the remainder of any block this reel is still playing, as in
                // QuickStop.
                int currentIndex = reel.GetCurrentReelIndex();
                // At SetupSpin time this reads the previous spin's queues, which are skipped when
                // empty.
                if (_reelSpinInfos != null && 
                    _reelSpinInfos.Count > index &&
                    _reelSpinInfos[index] != null && 
                    _reelSpinInfos[index].Count > 0)
                {
                    ReelSpinInfo info = _reelSpinInfos[index][0];
                    int symbolsPassed = GetSymbolsToPass(info, info._totalTime - info._elapsedTime);
                    currentIndex = HelperMethods.Mod(currentIndex + symbolsPassed, reelLength);
                }

                int previousSpecifiedPosIndex = 0;
                // Without a break, this ends on the lowest index at or before the cut block that
                // has a _reelPos, and counting then runs from there.
                for (int moreInfoIndex = infoIndex; moreInfoIndex >= 0; moreInfoIndex--)
                {
                    if (singleReelInfo[moreInfoIndex]._reelPos >= 0)
                    {
                        previousSpecifiedPosIndex = moreInfoIndex;
                        currentIndex = singleReelInfo[moreInfoIndex]._reelPos;
                    }
                }
                
                // Full travel of earlier blocks, plus the cut block's travel up to its cut time.
                int symbolsPassedFromStart = 0;
                for (int midInfoIndex = previousSpecifiedPosIndex; midInfoIndex <= infoIndex; midInfoIndex++)
                {
                    if (midInfoIndex == infoIndex)
                    {
                        // A hard cut has _cutTime 0, so it adds no travel for the cut block
                        // itself.
                        symbolsPassedFromStart += GetSymbolsToPass(singleReelInfo[midInfoIndex],
                            singleReelInfo[midInfoIndex]._cutTime);
                    } 
                    else
                    {
                        symbolsPassedFromStart += GetSymbolsToPass(singleReelInfo[midInfoIndex],
                            singleReelInfo[midInfoIndex]._totalTime);
                    }
                }

                currentIndex = HelperMethods.Mod(currentIndex + symbolsPassedFromStart, reelLength);

                // A tweak is chosen when the count and the two indices disagree in parity. For
                // example, a count of 4 (even) with current 7 and anchor 2 (different parity)
                // tweaks, and so does a count of 3 with current 6 and anchor 2. A negative count
                // gives -1 from %, so neither branch runs.
                bool tweakCut = false;
                if (totalSymbolsFromCut % 2 == 0)
                {
                    if (currentIndex % 2 != nextSpecifiedPosValue % 2)
                    {
                        tweakCut = true;
                    }
                } 
                else if (totalSymbolsFromCut % 2 == 1)
                {
                    if (currentIndex % 2 == nextSpecifiedPosValue % 2)
                    {
                        tweakCut = true;
                    }
                }

                // The tweak adds one symbol to the block's travel and moves the cut to just after
                // one more symbol. It also clears _cut, so the jump happens mid-block at the new
                // _cutTime instead of at the block's start.
                if (tweakCut)
                {
                    ReelSpinInfo cutInfo = singleReelInfo[infoIndex];
                    int normalizedSpeed = GetSymbolsToPass(cutInfo, cutInfo._totalTime);
                    // Symbols the block passes before its old cut time.
                    int numExtraSymbols = Mathf.Abs(Mathf.RoundToInt(cutInfo._speed * cutInfo._cutTime));
                    // For example, a 2 s block at 10/s has 20 symbols, so the new speed is 21 / 2
                    // = 10.5. With an old cut time of 0.5 s (5 symbols), the new cut time is 6 /
                    // 10.5 ≈ 0.571 s.
                    cutInfo._speed = (normalizedSpeed > 0 ? normalizedSpeed + 1 : normalizedSpeed - 1) / cutInfo._totalTime;
                    cutInfo._cutTime = Mathf.Abs((numExtraSymbols + 1) / cutInfo._speed);
                    cutInfo._cut = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Folds a looping sound's later blocks into the first block of a run. For example, three
    /// consecutive 1 s blocks each carrying the same looping sound become one 3 s play on the first
    /// block, and the other two get a sound time of 0.
    /// </summary>
    public void PotentiallyExtendSounds(List<ReelSpinInfo> singleReelInfo)
    {
        for (int infoIndex = 0; infoIndex < singleReelInfo.Count; infoIndex++)
        {
            ReelSpinInfo info = singleReelInfo[infoIndex];
            if (info._sfx != null && info._sfx.Count > 0 && info._sfxTime > 0) 
            {
                for (int sfxIndex = 0; sfxIndex < info._sfx.Count; sfxIndex++)
                {
                    if (_sfxDict.ContainsKey(info._sfx[sfxIndex]) && _sfxDict[info._sfx[sfxIndex]] != null && _sfxDict[info._sfx[sfxIndex]]._looping)
                    {
                        // The run ends at the first block without the sound, or whose time is
                        // already zero, so separate runs keep separate plays.
                        for (int consequtiveInfo = infoIndex + 1; consequtiveInfo < singleReelInfo.Count; consequtiveInfo++)
                        {
                            if (singleReelInfo[consequtiveInfo]._sfxTime > 0f &&
                                singleReelInfo[consequtiveInfo].ContainsSFX(info._sfx[sfxIndex]))
                            {
                                // Later blocks set to zero are skipped by ActivateReelSpinBlock
                                // and by the outer loop here.
                                info._sfxTime += singleReelInfo[consequtiveInfo]._sfxTime;
                                singleReelInfo[consequtiveInfo]._sfxTime = 0f;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends one reel's blocks to singleReelInfo in order, recursing into nested sequences, and
    /// returns the running time. Each block's start time is what enters the check list and feeds
    /// the Sync and Cascading position calculations.
    /// </summary>
    private float ParseSpinBlocks(ReelSpinInfoContainer reelSpinInfos, List<ReelSpinInfo> singleReelInfo, SingleReelSequence reelSequence, List<iReel> reels, int reelId, float time)
    {
        if (reelSequence != null && reelSequence._spinBlocks != null)
        {
            var timedBlocks = reelSequence._spinBlocks;
            for (int timedBlockIndex = 0; timedBlockIndex < timedBlocks.Length; timedBlockIndex++)
            {
                var timedBlock = timedBlocks[timedBlockIndex];
                // Block conditions are checked with this reel's ID but no sequence, so a mid-spin
                // outcome condition at this level gets a null sequence.
                if (!AreConditionsMet(timedBlock._conditions, null, reelId))
                {
                    continue;
                }

                // The forced board position is applied again for every block that passes its
                // conditions, not once per sequence.
                if (reelSequence._forceFinalBoardPosition >= 0)
                {
                    SlotMachine.instance._model._symbolCollectionManagerModel.SetReelPositionAndGenerateFinalBoardSymbols(reelId, reelSequence._forceFinalBoardPosition);
                }
                
                // A nested sequence is expanded before the block on the same entry, and the time
                // is carried through both.
                if (timedBlock._nestedSequence != null)
                {
                    time = ParseSpinBlocks(reelSpinInfos, singleReelInfo, timedBlock._nestedSequence, reels, reelId, time);
                }
                
                if (timedBlock._block == null)
                {
                    continue;
                }
                
                // BreatheUp blocks are dropped here, so they never reach the queue.
                if (timedBlock._block._movement == ReelSpinMovement.BreatheUp)
                {
                    continue;
                }

                ReelSpinBlock block = timedBlocks[timedBlockIndex]._block;
                    
                List<ReelSpinVFXConfiguration> vfxList = new List<ReelSpinVFXConfiguration>();
                if (block._vfxConfigs != null && block._vfxConfigs.Length > 0)
                {
                    vfxList.AddRange(block._vfxConfigs);
                }
                
                ReelSpinInfo info = new ReelSpinInfo(timedBlock, vfxList, this._movementConfigDict[block._movement]);
                
                // The recorded time is the block's start, because time is only advanced below.
                if (timedBlock._cancelSpinIfOutcomeHereIsBetter)
                {
                    reelSpinInfos.AddTimeToCheck(time);
                }
                
                // time now marks the end of this block; the Sync and Cascading code below
                // subtracts the duration again to get the start.
                time += info._totalTime;
                if (info._movement == ReelSpinMovement.Sync || info._movement == ReelSpinMovement.ReverseSync)
                {
                    // _additionalParameter is a 1-based reel number. That reel must come before
                    // this one in the sequence, because only lists for earlier reels are in the
                    // container yet.
                    int syncReelIndex = (int) info._config._additionalParameter - 1;
                    // The target is where the other reel will be when this block ends; reelPos is
                    // where this reel is when the block begins.
                    int syncReelPos = GetReelPositionAtTimeFromEnd(reels[syncReelIndex], reelSpinInfos._fullInfoLists[syncReelIndex], time);
                    int reelPos = GetReelPositionAtTimeFromStart(reels[reelId], singleReelInfo, time - info._totalTime);
                    int reelLength = reels[reelId].GetLengthOfReel();
                    int distanceToGoal = 0;
                    if (info._movement == ReelSpinMovement.Sync)
                    {
                        distanceToGoal = reelPos - syncReelPos;
                    }
                    else if (info._movement == ReelSpinMovement.ReverseSync)
                    {
                        distanceToGoal = syncReelPos - reelPos;
                    }

                    while (distanceToGoal < 0)
                    {
                        distanceToGoal += reelLength;
                    }
                    // Adds whole reel lengths until the speed is above the movement's base speed,
                    // so the reel laps instead of crawling. For example, a distance of 7 on a
                    // 20-symbol reel over 1 s with base speed 15 tries 7, then settles on 27.
                    do
                    {
                        info._speed = distanceToGoal / info._totalTime;
                        distanceToGoal += reelLength;
                    } while (info._speed <= (_movementConfigDict[info._movement].GetSpeed()));

                    // Reverse sync runs the same distance in the opposite direction.
                    if (info._movement == ReelSpinMovement.ReverseSync)
                    {
                        info._speed = -info._speed;
                    }

                    
                    
                }

                // Cascading becomes a Normal block whose duration brings the reel to its final
                // index at normal speed. For example, a start at 12, final 4 and speed 16 give 8 /
                // 16 = 0.5 s. The running time was already advanced by the block's configured
                // time, before this duration changed.
                if (info._movement == ReelSpinMovement.Cascading)
                {
                    int reelPos = GetReelPositionAtTimeFromStart(reels[reelId], singleReelInfo, time - info._totalTime);
                    int finalIndex = reels[reelId].GetFinalReelIndex();
                    int reelLength = reels[reelId].GetLengthOfReel();
                    int distanceToGoal = reelPos - finalIndex;
                    while (distanceToGoal < 0)
                    {
                        distanceToGoal += reelLength;
                    }

                    info._movement = ReelSpinMovement.Normal;
                    ReelSpinMovementConfiguration config = info._config ??
                                                           this._movementConfigDict[ReelSpinMovement.Normal];
                    info._totalTime = distanceToGoal / config.GetSpeed();
                    info._speed = config.GetSpeed();
                }
                
                // The placeholder is resolved here, so later code only sees real indices or -1.
                if (info._reelPos == SET_AS_FINAL_REEL_INDEX)
                {
                    info._reelPos = reels[reelId].GetFinalReelIndex();
                }
                
                singleReelInfo.Add(info);
            }
        }
        else
        {
            FC.Debug.LogError("Warning! Null sequence!");
        }

        return time;
    }




    /// <summary>
    /// Builds each reel's queue in sequence order. Parsing must finish for a reel before cutting,
    /// because cutting looks ahead for anchors. Sync blocks depend on earlier reels having been
    /// added to the container.
    /// </summary>
    private ReelSpinInfoContainer CreateReelSpinInfo(ReelSpinSequence sequence, List<iReel> reels)
    {
        ReelSpinInfoContainer infoList = new ReelSpinInfoContainer();
        for (int sequenceIndex = 0; sequenceIndex < sequence._reelSequences.Count; sequenceIndex++)
        {
            List<ReelSpinInfo> singleReelInfo = new List<ReelSpinInfo>();
            float time = 0;
            // Every reel's timeline starts at 0, and the returned end time is not needed here.
            ParseSpinBlocks(infoList, singleReelInfo, sequence._reelSequences[sequenceIndex], reels, sequenceIndex, time);
            // Cutting runs before sound merging and sees the whole parsed queue; it also reads
            // _reelSpinInfos for a reel still playing.
            DealWithCutting(reels[sequenceIndex], singleReelInfo, sequenceIndex);
            
            // Merging runs last, so it sees the final block list for this reel.
            PotentiallyExtendSounds(singleReelInfo);
            
            infoList._fullInfoLists.Add(singleReelInfo);
        }

        return infoList;
    }

    /// <summary>
    /// Values not listed here pass.
    /// </summary>
    private bool CheckFreeSpinCondition(ReelSpinFreeSpinEnum freeSpinType)
    {
        switch (freeSpinType)
        {
            case ReelSpinFreeSpinEnum.FreeSpinning:
                return SlotMachine.instance.IsFreeSpinning();
            case ReelSpinFreeSpinEnum.NotFreeSpinning:
                return !SlotMachine.instance.IsFreeSpinning();
            case ReelSpinFreeSpinEnum.WonFreeSpins:
                return SlotMachine.instance.WonFreeSpins();
            case ReelSpinFreeSpinEnum.WonMoreFreeSpins:
                return SlotMachine.instance.WonMoreFreeSpins();            
        }

        return true;
    }
    
    /// <summary>
    /// Values not listed here pass. Four and five of a kind are asked with the same second
    /// argument.
    /// </summary>
    private bool CheckWinCondition(ReelSpinWinTypeEnum winType)
    {
        switch (winType)
        {
            case ReelSpinWinTypeEnum.Win:
                return SlotMachine.instance.WonAnything();
            case ReelSpinWinTypeEnum.FourOfAKind:
                return SlotMachine.instance.WonXInARow(4, false);
            case ReelSpinWinTypeEnum.FiveOfAKind:
                return SlotMachine.instance.WonXInARow(5, false);            
            case ReelSpinWinTypeEnum.DontWin:
                return !SlotMachine.instance.WonAnything();
        }

        return true;
    }
    
    /// <summary>
    /// Builds the sequence's timelines and, at each flagged time, gets every reel's position and
    /// the summary that board would give. The check fails if any of those intermediate boards would
    /// match or beat the real final result.
    /// </summary>
    private bool CheckSpinForMidSpinOutcomes(ReelSpinSequence sequence)
    {
        // Building the timelines here also applies any forced final board position in the
        // sequence, as a side effect of the check.
        ReelSpinInfoContainer reelSequence = CreateReelSpinInfo(sequence, _reels);
        // A sequence with no flagged blocks passes after logging.
        if (reelSequence._timesToCheck == null || reelSequence._timesToCheck.Count == 0)
        {
            FC.Debug.LogError("Warning! No times to check even though we are supposed to check the entire sequence! " + sequence.name);
            return true;
        }

        List<float> timesToCheck = reelSequence._timesToCheck;
        List<List<ReelSpinInfo>> singleInfoForEachReel = reelSequence._fullInfoLists;
        List<List<int>> reelIndexesAtEachTimeToCheck = new List<List<int>>();
        List<SpinResultSummary> spinOutcomesAtEachTimeToCheck = new List<SpinResultSummary>();
        for (int checkTimeIndex = 0, timeListLength = timesToCheck.Count; checkTimeIndex < timeListLength; checkTimeIndex++)
        {
            reelIndexesAtEachTimeToCheck.Add(new List<int>());
            for (int reelIndex = 0, reelLength = singleInfoForEachReel.Count; reelIndex < reelLength; reelIndex++)
            {
                List<ReelSpinInfo> singleInfos = singleInfoForEachReel[reelIndex];
                // Every reel is projected to the same flagged time, even when that time came from
                // another reel's block.
                reelIndexesAtEachTimeToCheck[checkTimeIndex].Add(GetReelPositionAtTimeFromEnd(_reels[reelIndex], singleInfos, timesToCheck[checkTimeIndex]));
            }
            spinOutcomesAtEachTimeToCheck.Add(SlotMachine.instance._symbolCollectionManager._model.GetSpinResultSummaryForIndexes(reelIndexesAtEachTimeToCheck[checkTimeIndex]));
        }

        List<int> finalStopIndices = new List<int>();
        for (int reelIndex = 0, reelLength = _reels.Count; reelIndex < reelLength; reelIndex++)
        {
            finalStopIndices.Add(_reels[reelIndex].GetFinalReelIndex());
        }
        // The real result comes from the final stop index of each reel.
        SpinResultSummary actualWin = SlotMachine.instance._symbolCollectionManager._model.GetSpinResultSummaryForIndexes(finalStopIndices);
        
        for (int checkTimeIndex = 0, checkTimeCount = spinOutcomesAtEachTimeToCheck.Count; checkTimeIndex < checkTimeCount; checkTimeIndex++)
        {
            SpinResultSummary outcome = spinOutcomesAtEachTimeToCheck[checkTimeIndex];
            // Equal payout already fails, so an intermediate board paying 0 against a final result
            // paying 0 rejects the sequence. Minigame plays and free spins fail only when strictly
            // greater.
            if (outcome._totalPayout >= actualWin._totalPayout ||
                outcome._minigamePlays > actualWin._minigamePlays ||
                outcome._freeSpins > actualWin._freeSpins)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Checks the parts of one condition in turn and ANDs them: symbol counts, matching stops,
    /// free-spin state, win type, scatter counts, random chance and mid-spin outcomes. The combined
    /// result is then flipped if _negate is set.
    /// </summary>
    public bool CheckSingleCondition(ReelSpinConditionBlock.ReelSpinCondition condition, ReelSpinSequence sequence = null, int reelId = -1)
    {
        bool result = true;
        if (condition._values != null && condition._values.Length > 0)
        {
            int numSymbolsOnReel = 0;
            SymbolCollectionManagerModel model = SlotMachine.instance._model._symbolCollectionManagerModel;
            for (int symbolIndex = 0; symbolIndex < condition._values.Length; symbolIndex++)
            {
                SymbolValue value = condition._values[symbolIndex];
                // The reel scope is chosen in order: any reel, then this reel, then the listed
                // 1-based reel IDs. Counts for every listed symbol are added together.
                if (condition._anyReel)
                {
                    numSymbolsOnReel += model.NumFinalBoardSymbols(value);
                } else if (condition._thisReel)
                {
                    if (reelId >= 0)
                    {
                        numSymbolsOnReel += model.NumSymbolOnFinalReel(reelId, value);
                    }
                    else
                    {
                        FC.Debug.LogError("THIS REEL SPECIFIED AS CONDITION BUT THERE'S NO REEL ID TO CHECK!");
                    }
                } else if (condition._reelIds != null && condition._reelIds.Length > 0)
                {
                    for (int reelIndex = 0; reelIndex < condition._reelIds.Length; reelIndex++)
                    {
                        numSymbolsOnReel += model.NumSymbolOnFinalReel(condition._reelIds[reelIndex] - 1, value);
                    }
                }
                else
                {
                    FC.Debug.LogError("THIS CONDITION DOESN'T HAVE ANY REEL INFORMATION SPECIFIED YO!");
                }
            }

            // A min or max of 0 means no bound on that side. For example, min 2 and max 0 are met
            // by a count of 3, while min 2 and max 2 are not.
            bool conditionMet = (numSymbolsOnReel >= condition._min || condition._min == 0) &&
                                (numSymbolsOnReel <= condition._max || condition._max == 0);
            result = result && conditionMet;
        }

        // Passes only when every listed reel has the same final index as the first listed reel.
        if (condition._reelsStopAtSamePlace)
        {
            if (condition._reelIds == null || condition._reelIds.Length == 0)
            {
                FC.Debug.LogError("No reel ids specified but reels stop at same place IS specified!");
            }
            else
            {
                int reelIndex = condition._reelIds[0] - 1;
                int finalIndex = _reels[reelIndex].GetFinalReelIndex();
                for (int reelIdIndex = 1; reelIdIndex < condition._reelIds.Length; reelIdIndex++)
                {
                    reelIndex = condition._reelIds[reelIdIndex] - 1;
                    result = result && _reels[reelIndex].GetFinalReelIndex() == finalIndex;
                }
            }
        }

        result = result && CheckFreeSpinCondition(condition._freeSpinLogic);
        result = result && CheckWinCondition(condition._winType);
        
        // Both scatter checks compare against the same theme counter.
        if (condition._numSpinsTriggerScatter > 0)
        {
            result = result && SlotMachine.instance._themeConfig._scatterWinCount == condition._numSpinsTriggerScatter;
        }

        if (condition._numSpinsTriggerScatterDuringFreeSpins > 0)
        {
            result = result && SlotMachine.instance._themeConfig._scatterWinCount ==
                     condition._numSpinsTriggerScatterDuringFreeSpins;
        }

        // The draw runs from 0 to 99.99 in 0.01 steps, so a chance of 25 passes about a quarter of
        // the time. A number is drawn even when the result is already false.
        if (condition._percentChance > 0f)
        {
            float rand1 = Brain.instance._secureRnd._rand.Next(0, 10000) ;
            float random = rand1 / 100f;

            result = result && random < condition._percentChance;
        }

        // The && short-circuits, so the costly mid-spin check runs only if everything above
        // passed.
        if (condition._cancelSpinBasedOnMidSpinOutcomes)
        {
            result = result && CheckSpinForMidSpinOutcomes(sequence);
        }
        
        // Negation applies to the whole combined result, after the mid-spin check.
        if (condition._negate)
        {
            result = !result;
        }
        
        
        return result;
    }
    
    /// <summary>
    /// Every non-null block must pass. A block ANDs its conditions, or ORs them when _or is set,
    /// and is then compared with its own _negate. Null or empty input passes.
    /// </summary>
    public bool AreConditionsMet(ReelSpinConditionBlock[] conditions, ReelSpinSequence sequence = null, int reelId = -1)
    {
        if (conditions == null || conditions.Length == 0)
        {
            return true;
        }
        
        for (int i = 0; i < conditions.Length; i++)
        {
            if (conditions[i] == null)
            {
                continue;
            }

            ReelSpinConditionBlock conditionSet = conditions[i];
            
            // For AND, the block starts true and the first failing condition makes it false; for
            // OR, it starts false and the first passing condition makes it true. An empty list
            // thus passes AND and fails OR.
            bool success = !conditionSet._or;
            for (int j = 0; j < conditionSet._conditions.Length; j++)
            {
                bool result = CheckSingleCondition(conditionSet._conditions[j], sequence, reelId);
                if (conditionSet._or)
                {
                    if (result)
                    {
                        success = true;
                        break;
                    }
                }
                else if (!result)
                {
                    success = false;
                    break;
                }
            }

            // The block fails when its result equals _negate. For example, a negated block whose
            // conditions all pass fails, and so does a plain block with one failing condition.
            if (success == conditionSet._negate)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Each mode picks its own source. The list-based modes take the first entry whose conditions
    /// pass; every other case falls through to _defaultSpin.
    /// </summary>
    private ReelSpinSequence GetReelSpinSequence()
    {
        switch (_reelSpinManagerMode)
        {
            case ReelSpinManagerMode.CycleGlobalSequences:
                // Skips null slots. Increments before reading, so the index moves on even on the
                // first call.
                do
                {
                    _cycleGlobalSequenceIndex = (_cycleGlobalSequenceIndex + 1) % _globalSequences.Count;
                } while (_globalSequences[_cycleGlobalSequenceIndex] == null);

                return _globalSequences[_cycleGlobalSequenceIndex];
            case ReelSpinManagerMode.UseDefaultTestSequence:
                return _defaultTestSequence;
            // Theme entries must be non-null, enabled and pass their conditions. A missing list
            // reference falls back to the default without logging.
            case ReelSpinManagerMode.UseThemeSpecificSequences:

                if (SlotMachine.instance._themeConfig._reelSpinList != null)
                {
                    if (SlotMachine.instance._themeConfig._reelSpinList._actualList != null)
                    {
                        List<ReelSpinList.ReelSpinListEntry> list =
                            SlotMachine.instance._themeConfig._reelSpinList._actualList;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i] != null && 
                                list[i]._sequence != null && 
                                list[i].IsEnabled() && 
                                AreConditionsMet(list[i]._sequence._conditions, list[i]._sequence))
                            {
                                return list[i]._sequence;
                            }
                        }
                    }
                    else
                    {
                        FC.Debug.LogError("Slot machine specific actual list is null! ");
                    }
                }

                break;
            // Conditions are checked with the sequence itself, so mid-spin outcome checks can
            // build its timelines.
            case ReelSpinManagerMode.Normal:
                for (int i = 0; i < _globalSequences.Count; i++)
                {
                    if (_globalSequences[i] != null && AreConditionsMet(_globalSequences[i]._conditions, _globalSequences[i]))
                    {
                        return _globalSequences[i];
                    }
                }
                break;
            case ReelSpinManagerMode.UseGlobalTestSequences:
                for (int i = 0; i < _globalTestSequences.Count; i++)
                {
                    if (_globalTestSequences[i] != null && AreConditionsMet(_globalTestSequences[i]._conditions, _globalTestSequences[i]))
                    {
                        return _globalTestSequences[i];
                    }
                }
                break;
        }

        // Also reached for Disabled and for an unresolved UseModeFromGameSettings.
        return _defaultSpin;
    }

    /// <summary>
    /// Prepares a spin. The final stop index of each reel must already be set, because sequence
    /// choice and all position math work back from it.
    /// </summary>
    public void SetupSpin(List<iReel> reels)
    {
        // _reels is stored before the sequence is chosen, because conditions that check mid-spin
        // outcomes or matching stops read _reels.
        _reels = reels;
        ReelSpinSequence sequence = GetReelSpinSequence();
        _currentReelSpinSequenceName = sequence.gameObject.name;
        _sb.Length = 0;
        for (int i = 0; i < reels.Count; i++)
        {
            _sb.Append(reels[i].GetFinalReelIndex());
            _sb.Append(" ");
        }

        // The final stop indexes are logged only outside the simulator.
        if (!Brain.instance._slotMachineModel.SimulatorRunning())
        {
            FC.Debug.Log(string.Format("RSM: Loading reel spin sequence: {0} End indexes: {1}", sequence.gameObject.name, _sb));
        }
        
        // Replaces the queues outright; the container's check times are only needed during
        // sequence choice and are dropped here.
        _reelSpinInfos = CreateReelSpinInfo(sequence, reels)._fullInfoLists;
    }

    /// <summary>
    /// Starts playback of the queues built by SetupSpin and tells each reel it has started; Update
    /// takes over from the next frame.
    /// </summary>
    public void Spin()
    {
        _spinning = true;

        for (int i = 0; i < _reels.Count; i++)
        {
            _reels[i].ReelHasStarted();
        }
    }
}
