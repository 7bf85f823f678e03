using System;
using System.Collections.Generic;
#if UNITY_EDITOR
using Holoville.HOTween;
#else
using DG.Tweening;
#endif
using UnityEngine.SceneManagement;
using UnityEngine;

[Serializable]
public class SingleReelSequence : MonoBehaviour {

    [Serializable]
    public class TimedReelSpinBlock {
        public float _time;
        public int _reelPos = -1;
        public bool _cut;
        public float _cutTime;
        public ReelSpinBlock _block;
        public ReelSpinConditionBlock[] _conditions;
        public ReelSpinSFX[] _sfx;
        public List<ReelSpinVFXConfiguration> _vfx;
        public SingleReelSequence _nestedSequence;
        public bool _nestedSequenceBool;
        public bool _cancelSpinIfOutcomeHereIsBetter;

        public bool HasCut() {
            return _cut || _cutTime > 0 || (this._block != null && this._block.HasCut());
        }

        public void ClearBlock() {
            this._time = 0;
            this._cut = false;
            this._cutTime = 0;
            this._reelPos = -1;
            this._block = null;
            this._conditions = null;
            this._sfx = null;
            this._nestedSequence = null;
            this._nestedSequenceBool = false;
        }
    }

    public TimedReelSpinBlock[] _spinBlocks;
    public int _forceFinalBoardPosition = -1;

    public bool HasCut() {
        bool result = false;
        for(int i = 0, count = _spinBlocks.Length; i < count; i++) {
            if(_spinBlocks[i].HasCut()) {
                return true;
            }
            if(this._spinBlocks[i]._nestedSequence != null && this._spinBlocks[i]._nestedSequence.HasCut()) {
                return true;
            }
        }
        return result;
    }

    public bool HasMovement() {
        for(int i = 0; i < _spinBlocks.Length; i++) {
            if(_spinBlocks[i]._time > 0 || (_spinBlocks[i]._block != null && _spinBlocks[i]._block._time > 0)) {
                return true;
            }
            if(_spinBlocks[i]._nestedSequence != null && _spinBlocks[i]._nestedSequence.HasMovement()) {
                return true;
            }
        }
        return false;
    }

    public bool EndsWithCascadingSpin() {
        for(int i = _spinBlocks.Length - 1; i >= 0; i --) {
            if(_spinBlocks[i]._nestedSequence != null && _spinBlocks[i]._nestedSequence.HasMovement() && _spinBlocks[i]._nestedSequence.EndsWithCascadingSpin()) {
                return true;
            }
            if(_spinBlocks[i]._block != null) {
                if(_spinBlocks[i]._block._time > 0 || _spinBlocks[i]._time > 0) {
                    return _spinBlocks[i]._block._movement == ReelSpinMovement.Cascading;
                }
            }
        }
        Debug.LogError("NO MOVEMENT DAFUQ: " + gameObject.name);
        return false;
    }

    public string CheckReel() {
        string result = string.Empty;
        if(!HasCut() && !EndsWithCascadingSpin()) {
            result = "This reel sequence has no cut and does not end in cascading spin! Name: " + gameObject.name;
        }
        return result;
    }
}
