using System;
using System.Collections.Generic;
#if UNITY_EDITOR
using Holoville.HOTween;
#else
using DG.Tweening;
#endif
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif


public class SlotReelEditor : MonoBehaviour {

    public List<SymbolAnimation> _symbols;
    private Vector3 _cycleSymbolPosBottom;
    private Vector3 _cycleSymbolPosTop;
    private float _symbolDistance;

    void Start() {
        this._symbolDistance = this._symbols[0].transform.position.y - this._symbols[1].transform.position.y;

        this._cycleSymbolPosBottom = this._symbols[this._symbols.Count - 1].transform.position;
        this._cycleSymbolPosBottom.y -= this._symbolDistance;

        this._cycleSymbolPosTop = this._symbols[0].transform.position;
        this._cycleSymbolPosTop.y += this._symbolDistance;
    }

    void Update() {
        for(int i = 0; i < this._symbols.Count; i++) {
            var symbol = this._symbols[i];
            var pos = symbol._t.localPosition;
            pos.y += -5.0f;
            symbol._t.localPosition = pos;

            if(symbol.transform.position.y < this._cycleSymbolPosBottom.y)
                symbol.transform.Translate(0, this._symbolDistance * this._symbols.Count , 0);
            if(symbol.transform.position.y > this._cycleSymbolPosTop.y)
                symbol.transform.Translate(0, -1.0f * this._symbolDistance * this._symbols.Count, 0);
        }
    }
}
