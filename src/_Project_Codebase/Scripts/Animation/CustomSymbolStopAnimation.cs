/*
 * Plays the on-screen follow-up to the random-symbol mechanic once the reels stop on a triggered
 * spin. For every Hi_Wild entry that has an animation, it drops that animation onto reel index 2.
 * It then flies a wild object from a side spawn point to each board cell the mechanic changed,
 * starting them half a second apart. Positions come from CustomRandomSymbols._changedSymbols, and
 * SlotMachine._processingDelay is stretched to cover the staggered flights. Spawned wilds and
 * drop-ins are kept in _instances and destroyed when the next spin starts or when this component
 * is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class CustomSymbolStopAnimation : MonoBehaviour
{
    [Serializable]
    public class AnimationEntry
    {
        public SymbolValue _symbolValue;
        public Transform _animation;
    }

    public Transform _wild;
    public FCSoundClip _wildLand;
    public FCSoundClip _whaleAnimSound;
    public Transform _landFx;
    public List<AnimationEntry> _animations = new List<AnimationEntry>();
    public Transform _leftSpawn;
    public Transform _rightSpawn;
    /// <summary>
    /// When set, each wild flight starts 0.5 s later (0.7 s instead of 0.2 s). Its landing sound
    /// then plays on landing rather than 1.6 s after, and the processing delay is 1 s shorter.
    /// </summary>
    public bool _noDelayOnWildLandSound; // JIRA C1780-373
    
    /// <summary>
    /// Null when the model has no CustomRandomSymbols mechanic, in which case OnReelsStopped does
    /// nothing.
    /// </summary>
    private CustomRandomSymbols _mechanics;
    private SlotMachine _slotMachine;
    
    private List<Transform> _instances = new List<Transform>();  // track instances for destroy on new spin start
    
    public bool _hideAnimatedSymbol = true;  // JIRA 800 QQQQQ - since no animations are played for custom symbols, lets hide the static frames, like normal wilds do
    
    void Awake()
    {
        // SlotMachine.instance must already exist when this Awake runs, since its events are
        // subscribed here.
        _slotMachine = SlotMachine.instance;
        _mechanics = _slotMachine._model.GetCustomMechanics<CustomRandomSymbols>();

        _slotMachine.OnSpinStart += OnSpinStart;
        _slotMachine.OnReelsStopped += OnReelsStopped;
    }
    
    void OnDestroy()
    {
        _slotMachine.OnSpinStart -= OnSpinStart;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
        foreach (var instance in _instances)
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
        }
        _instances.Clear();
    }
    
    private void OnReelsStopped()
    {
        // JIRA 800 QQQQQQ
        if (_mechanics != null && _mechanics._triggered)
        {
            // Set only when at least one Hi_Wild entry with an animation was instantiated; it
            // gates hiding reel 2's symbols further down.
            bool droppedWhale = false;
            foreach (var anim in _animations)
            {
                if (anim._symbolValue == SymbolValue.Hi_Wild && anim._animation != null)
                {
                    // The drop-in is parented to reel 2's first visible symbol, with
                    // EXTRA_SYMBOLS_TOP skipping the rows above. It is placed at the reel's own
                    // position with z forced to -100.
                    Transform reel = _slotMachine._reels[2]._symbolsFromTopToBottom[SlotReelModel.EXTRA_SYMBOLS_TOP].transform;
                    var symb = Utils.InstantiateAsChild(anim._animation, reel);
                    Vector3 pos = _slotMachine._reels[2]._t.position;
                    pos.z = -100;
                    symb.position = pos;
                    _instances.Add(symb);
                    droppedWhale = true;
                }
            }
            
            // The whale sound plays on every triggered spin that has a clip set, even when no
            // drop-in was spawned.
            if (_whaleAnimSound != null && _whaleAnimSound._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(_whaleAnimSound, 0);
            }

            // i counts changed cells in reel-then-row order and becomes each wild's stagger slot
            // in Animate.
            int i = 0;
            for (int reelId = 0; reelId < _slotMachine._model._numReels; reelId++)
            {
                SlotReelDistance reel = _slotMachine._reels[reelId];
                for (int index = 0; index < _slotMachine._model._reels[0]._numSymbolsVisible; index++)
                {
                    var changedSymbol = _mechanics._changedSymbols[reelId, index];
                    if (changedSymbol != null)
                    {
                        Animate(reelId, index, i);
                        i++;
                    }
                }
            }

            if (_noDelayOnWildLandSound) // JIRA C1780-373
            {
                // Example: 3 changed cells give 3 × 0.5 + 1.5 = 3.0 s here, or 4.0 s in the else
                // branch. That covers the last wild starting at 0.7 + 2 × 0.5 = 1.7 s plus its 0.3
                // s flight.
                _slotMachine._processingDelay = (i * 0.5f) + 1.5f;
            }
            else
            {
                _slotMachine._processingDelay = (i * 0.5f) + 1.5f + 1f;
            }

            // JIRA 800 QQQQQ
            for (int reelId = 0; reelId < _slotMachine._model._numReels; reelId++)
            {
                SlotReelDistance reel = _slotMachine._reels[reelId];
                for (int index = 0; index < _slotMachine._model._reels[reelId]._numSymbolsVisible; index++)
                {
                    var slotSymbol = reel._symbolsFromTopToBottom[index + SlotReelModel.EXTRA_SYMBOLS_TOP];
                    // Hides every visible symbol on reel 2 and turns off its symbol animations, so
                    // only the dropped-in animation shows on that reel.
                    if (reelId == 2 && _mechanics != null && _mechanics._triggered && droppedWhale && _hideAnimatedSymbol)
                    {
                        slotSymbol._playSymbolAnimations = false;
                        slotSymbol.HideSymbol(0.0f);  // I think this should be fine from here, since Symbol state is already STATIC
                    }
                    
                    var changedSymbol = _mechanics._changedSymbols[reelId, index];  // JIRA 800 QQQQQQ
                    if (changedSymbol != null)
                    {
                        // Marks each changed cell with the same flag ExpandingSymbolsView sets on
                        // expanded reels.
                        slotSymbol._wasModifiedDuringExpanding = true;
                    }
                }
            }
        }
    }
    
    private void OnSpinStart()
    {
        foreach (var instance in _instances)
        {
            if (instance != null)
            {
                // Instances linger 0.5 s into the new spin; the list can be cleared at once
                // because each Destroy is already scheduled.
                Destroy(instance.gameObject, 0.5f);
            }
        }
        _instances.Clear();
    }

    void Animate(int reelId, int index, int wildNumber = 0)
    {
        SlotReelDistance reel = _slotMachine._reels[reelId];

        // The wild is parented to the target cell's symbol transform.
        Transform col = _slotMachine._reels[reelId]._symbolsFromTopToBottom[index + SlotReelModel.EXTRA_SYMBOLS_TOP].transform;

        var wild = Utils.InstantiateAsChild(_wild, col);

        _instances.Add(wild);

        // Previously, the wild GO was set to be visible below (OnStart: ()). Since we no longer need this, the GO should be disabled here (besides path drawing), so the reference doesn't management e.g. at on spin start
        wild.gameObject.SetActive(false);

        // The row is read in reverse from _allSymbolPositions: with _numSymbols of 5, index 0
        // picks entry 3 and index 2 picks entry 1. The chosen offset is added to the reel's world
        // position.
        var end = reel._t.position + _slotMachine._allSymbolPositions[reelId, _slotMachine._model._reels[0]._numSymbols - index - 2]; // JIRA 800 QQQQQQ
        end.z -= 200;

        // Reels 0 and 1 launch from the left spawn and all others from the right; copying end.z
        // keeps the curved path in one z plane.
        var start = reelId < 2 ? _leftSpawn.position : _rightSpawn.position;
        start.z = end.z;

        Vector3[] path = { start, end };

        // A 0.3 s curved two-point path with circular ease-out; OnStart reveals the wild only once
        // its staggered delay has elapsed.
        HOTween.To(wild, 0.3f, new TweenParms().Prop("position", new PlugVector3Path(path, PathType.Curved))
            .Ease(EaseType.EaseOutCirc)
            .OnStart(() =>
                {
                    wild.gameObject.SetActive(true);
                })
            .OnComplete(() =>
                {
                    if (_wildLand != null && _wildLand._audioClip != null)
                    {
                        if (_noDelayOnWildLandSound) // JIRA C1780-373
                        {
                            AudioPlayer.instance.PlaySoundEffect(_wildLand, 0);
                        }
                        else
                        {
                            AudioPlayer.instance.PlaySoundEffect(_wildLand, 1.6f);    
                        }
                    }
                    
                    if (_landFx != null)
                    {
                        // The landing fx is spawned unparented at the wild's final position and is
                        // not added to _instances.
                        Instantiate(_landFx, wild.position, Quaternion.identity);
                    }
                })
            .Delay((_noDelayOnWildLandSound ? 0.7f : 0.2f) + (wildNumber * 0.5f)));
    }    
}
