/*
 * When the tutorial starts its reveal, flies an instantiated preview object along raised arcs from
 * a fixed start point over each help symbol and finally to the spin button, using one HOTween
 * Sequence. As each arc finishes, its symbol is lifted to the help plane, its description fades in
 * and a pick sound plays. After the last arc the object shrinks while the tutorial raises its
 * buttons; a further second later the buttons revert and the tutorial hides. OnCancel kills the
 * sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class MachineSymbolTutorialAnimator : MonoBehaviour
{
    public Transform _animatingObjectPrefab;
    private MachineSymbolTutorial _tutorial;
    private FCSoundClip[] _touchSounds;

    private Transform _animatingObject;
    /// <summary>
    /// Start point of the path; its z is copied to every waypoint so the object moves in a single
    /// depth plane.
    /// </summary>
    private Vector3 _initialPosition = new Vector3(-100, 768, -2100);

    Sequence _seq;

    void Start()
    {
        // Indexed by arc number as arcs complete, so it needs at least one sound per help symbol.
        _touchSounds = AudioPlayer.instance._globalAudio._goodPickSounds;

        _tutorial = GetComponent<MachineSymbolTutorial>();
        if (_tutorial != null)
        {
            _tutorial.OnStartShow += OnStartShow;
            _tutorial.OnCancel += OnCancel;
        }

        if (_animatingObjectPrefab != null)
        {
            // Created once and parented under this object; Animate enables it and the sequence
            // destroys it 0.1 seconds after completing.
            _animatingObject = Instantiate(_animatingObjectPrefab) as Transform;
            _animatingObject.parent = transform;
            _animatingObject.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (_tutorial != null)
        {
            _tutorial.OnStartShow -= OnStartShow;
            _tutorial.OnCancel -= OnCancel;
        }
    }

    void OnStartShow()
    {
        Animate(_animatingObject);
    }
    
    private void OnCancel()
    {
        if (_seq != null)
        {
            _seq.Kill();
        }
    }
    
    void Animate(Transform o)
    {
        if (_animatingObject == null)
        {
            FC.Debug.LogErrorFormat("MachineSymbolTutorialAnimator: ERROR! _animatingObject is null! {0}", transform.GetFullHierarchyPath());
            return;
        }
        _animatingObject.position = _initialPosition;
        _animatingObject.gameObject.SetActive(true);

        // positions
        List<Vector3> positions = new List<Vector3>();
        positions.Add(_initialPosition);

        foreach (MachineSymbolTutorial.SymbolEntry s in _tutorial._symbols)
        {
            // A missing symbol repeats the previous waypoint so arc indices stay aligned with
            // _symbols.
            if (s._symbol == null)
            {
                positions.Add(positions[positions.Count - 1]);
                continue;
            }
            // Aims at the symbol's vertical middle, half a symbol height above its transform.
            Vector3 pos = s._symbol._t.position + new Vector3(0, SlotMachine.instance._symbolHeight/2, 0);
            pos.z = _initialPosition.z;
            positions.Add(pos);
        }

        Vector3 spinButtonPos = UiManager.instance._slotMachineUi._spinButton.transform.position;
        spinButtonPos.z = _initialPosition.z;
        positions.Add(spinButtonPos);

        // Waypoints are the start, one per symbol and the spin button, so arcCount is 2; with 3
        // symbols there are 5 waypoints and 4 arcs, arcs 0 to 2 landing on symbols and arc 3 on
        // the spin button.
        int arcCount = positions.Count - _tutorial._symbols.Count;
        _seq = new Sequence(new SequenceParms().OnComplete(() => {
            Destroy(o.gameObject, 0.1f);
        }));
        for (int i = 0; i < positions.Count - 1; i++)
        {
            // arc
            Vector3 middle = (positions[i] + positions[i + 1])/2 + new Vector3(0, 180, 0);
            Vector3[] arc =
            {
                positions[i], middle, positions[i+1]
            };

            MachineSymbolTutorial.SymbolEntry sym = null;
            if (i < positions.Count - arcCount)
            {
                sym = _tutorial._symbols[i];

                //display the label next to the symbol
                var td = _tutorial._descriptions[i];
                // The label is placed 100 units below the symbol at the help plane's depth and
                // activated before the object reaches it.
                if (td != null && sym._symbol != null)
                {
                    td.gameObject.SetActive(true);

                    Vector3 surfaceNormal = Vector3.up;
                    Vector3 textOffset = surfaceNormal * -100;

                    Vector3 pos = sym._symbol._t.position + textOffset;
                    pos.z = _tutorial.HelpPositionZ();
                    td.transform.position = pos;
                }
            }

            int index = i; // CAPTURE index value before invoking closure, otherwise index always references the last index!

            // tween, animate the symbol movement
            Tweener moveTween = HOTween.To(o, 0.7f, new TweenParms().Prop("position", new PlugVector3Path(arc, PathType.Linear)).OnComplete(() => {
                // Arcs landing on a found symbol lift it, reveal its description alone and play
                // that arc's sound; the spin button arc and missing symbols play the last sound
                // instead.
                if (sym != null && sym._symbol != null) {
                    _tutorial.MoveToHelpPositionZOnly(sym);
                    _tutorial.ShowDescription(index, false);
                    AudioPlayer.instance.PlaySoundEffect(_touchSounds[index], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                } else {
                    AudioPlayer.instance.PlaySoundEffect(_touchSounds[_touchSounds.Length - 1], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                }
            }));

            _seq.Append((IHOTweenComponent)moveTween);

            // After the final arc, a 0.3 second shrink starts by raising the buttons and hiding
            // the object.
            if (i == positions.Count - 2)
            {
                //last arc turn off the preview
                Tweener scaleTween = HOTween.To(o, 0.3f, new TweenParms().Prop("localScale", Vector3.zero).OnStart(() => {
                    _tutorial.SetupButtons();
                    o.gameObject.SetActive(false);
                }));

                _seq.Append((IHOTweenComponent)scaleTween);

                // Scale is already zero here, so this one-second tween acts as a pause before the
                // buttons are reverted and the tutorial hidden.
                Tweener tweenExtra = HOTween.To(o, 1f, new TweenParms().Prop("localScale", Vector3.zero).OnComplete(() =>
                {
                    _tutorial.RevertButtons();
                    _tutorial.Hide();
                }));

                _seq.Append((IHOTweenComponent)tweenExtra);
            }
        }

        _seq.Play();
    }

}
