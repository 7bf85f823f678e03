/*
 * Spawns short landing animations on visible symbols as each reel stops, and can hold up the
 * machine's flow once all reels have stopped. Entries come from a container's NewDataLoaded call,
 * or from _defaultAnimations if the list is still empty at load time; OnDisable clears them. On
 * each reel stop, every entry is matched against that reel's final board, and each matching symbol
 * gets an animator instance parented to it and tracked in _instances. The stop of reel 0 clears
 * the previous spin's instances and the blocking flag, and OnReelsStopBlocking then waits if a
 * blocking entry played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SymbolLandAnimation : MonoBehaviour
{
    [System.Serializable]
    public class AnimationEntry
    {
        public SymbolValue _symbolValue;
        public SymbolLandAnimator _animation;
        public bool _blocking;
        public float _blockingDelay;
    }

    public List<AnimationEntry> _defaultAnimations;

    private List<AnimationEntry> _animations = new List<AnimationEntry>();
    private List<SymbolLandAnimator> _instances = new List<SymbolLandAnimator>();

    /// <summary>
    /// If set, a confition can be applied to whether or not play the animation for a specific symbol.
    /// </summary>
    public Func<int, int, bool> ShouldPlayAnimationForSymbol;

    /// <summary>
    /// If set, will be called when an animation instace is created but before it is added to the symbol object. This can be
    /// used to alter it's pre-defined behaviour withing the prefab.
    /// </summary>
    public Action<SymbolLandAnimator, SlotReelSymbol> OnAnimationCreated;
    private bool _blockFlowThisSpin;

    private SlotMachine _slotMachine;

    /// <summary>
    /// Set in Awake, so the most recently awoken component is the one containers push their entries
    /// to.
    /// </summary>
    public static SymbolLandAnimation instance;

    void Awake()
    {
        instance = this;
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnLoad += OnLoad;
        _slotMachine.OnResetForSpin += OnResetForSpin;
        _slotMachine.OnReelStopLate += OnReelStopLate;
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
        _slotMachine.OnBeforeDisable += OnDisable;
        foreach(var reel in _slotMachine._reels)
            reel.OnCycleSymbol += OnCycleSymbol;
    }

    private void OnDisable()
    {
        _animations.Clear();
    }

    private void RemoveAnimations()
    {
        foreach(var anim in _instances)
        {
            if(anim != null)
            {
                Destroy(anim.gameObject);
            }
        }
        _instances.Clear();
    }

    /// <summary>
    /// Copies the entry references and replaces any earlier set. Because OnLoad only adds defaults
    /// to an empty list, entries supplied here before load take precedence over the defaults.
    /// </summary>
    public void NewDataLoaded(List<AnimationEntry> animations)
    {
        _animations.Clear();
        foreach(var anim in animations)
            _animations.Add(anim);
    }

    private void OnLoad()
    {
        if(_animations.Count == 0)
        {
            foreach(var anim in _defaultAnimations)
                _animations.Add(anim);
        }
    }

    /// <summary>
    /// When a symbol object is cycled to a new sprite, any landing animation parented to it is
    /// destroyed, so the effect does not ride along on the reused symbol.
    /// </summary>
    private void OnCycleSymbol(int reelId, SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        foreach(var anim in _instances)
        {
            if(anim != null && anim._t.parent == symbol._t)
            {
                Destroy(anim.gameObject);
            }
        }
    }

    /// <summary>
    /// The stop of reel 0 resets the per-spin state before that reel's own animations are added.
    /// </summary>
    private void OnReelStopLate(int reelId)
    {
        if(reelId == 0)
        {
            RemoveAnimations();
            _blockFlowThisSpin = false;
        }
        if(_slotMachine._reels == null)
            return;
        var reel = _slotMachine._reels[reelId];
        foreach(var entry in _animations)
        {
            // Board rows run from 0 to the visible count minus one. Adding EXTRA_SYMBOLS_TOP maps
            // a row to the reel's symbol list, so if that constant is 1, row 0 is the symbol at
            // index 1.
            for(int p = 0; p < _slotMachine._model._reels[reelId]._numSymbolsVisible; p++)
            {
                if(_slotMachine._symbolCollectionManager._model._finalBoard[reelId, p]._symbolValue == entry._symbolValue)
                {
                    var s = reel._symbolsFromTopToBottom[p + SlotReelModel.EXTRA_SYMBOLS_TOP];
                    // Symbols flagged as changed during expanding get no landing animation.
                    if(s._wasModifiedDuringExpanding)
                        continue;
                    bool doAnim = true;
                    if(ShouldPlayAnimationForSymbol != null)
                        doAnim = ShouldPlayAnimationForSymbol(reelId, p);
                    if(doAnim)
                    {
                        // One blocking entry that actually plays is enough to block the flow for
                        // this spin.
                        if(entry._blocking)
                            _blockFlowThisSpin = true;

                        var an = (SymbolLandAnimator)Instantiate(entry._animation);
                        an._t.parent = s._t;
                        an._t.localPosition = Vector3.zero;
                        an._t.localScale = Vector3.one;
                        _instances.Add(an);
                        if(OnAnimationCreated != null)
                            OnAnimationCreated(an, s);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops and destroys the live instances; the list itself is emptied on the next stop of reel
    /// 0.
    /// </summary>
    private void OnResetForSpin()
    {
        foreach(var an in _instances)
        {
            if(an != null)
            {
                an.Stop();
                Destroy(an.gameObject);
            }
        }
    }

    /// <summary>
    /// Waits for the largest _blockingDelay among all blocking entries, including ones that did not
    /// play this spin; delays of 0.5 and 1.2 give a 1.2 s wait. Because time starts at -1, there is
    /// no wait when no entry is blocking, while a delay of 0 still yields once.
    /// </summary>
    private IEnumerator OnReelsStopBlocking()
    {
        if(_blockFlowThisSpin)
        {
            float time = -1.0f;
            foreach(var anim in _animations)
            {
                if(!anim._blocking)
                    continue;
                if(anim._blockingDelay > time)
                    time = anim._blockingDelay;
            }

            if(time >= 0.0f)
                yield return new WaitForSeconds(time);
        }
    }
}
