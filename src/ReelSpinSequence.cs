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
public class ReelSpinSequence : MonoBehaviour {

    public ReelSpinConditionBlock[] _conditions;
    public List<SingleReelSequence> _reelSequences;

    public string CheckSequence() {
        string result = string.Empty;
        for(int i = 0; i < this._reelSequences.Count; i++) {
            if(this._reelSequences[i] != null) {
                string reelCheck = this._reelSequences[i].CheckReel();
                if(reelCheck.IsNotEmpty()) {
                    result = result + this._reelSequences[i].CheckReel() + "\n";
                }
            }
        }
        return result;
    }
}
