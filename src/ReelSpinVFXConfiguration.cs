using System;
#if UNITY_EDITOR
using Holoville.HOTween;
#else
using DG.Tweening;
#endif
using UnityEngine.SceneManagement;
using UnityEngine;

public class ReelSpinVFXConfiguration : MonoBehaviour {
    public ReelSpinVFXConfiguration.ReelSpinVfxType _type;
    public ReelSpinVFXConfiguration.ColorType _colorType;
    public ReelSpinVFXConfiguration.RainbowType _rainbowType;
    public Color _color = Color.white;
    public float _intensity;
    public float _rainbowStart;
    public float _rainbowSpeed;
    public bool _symbolEffect;
    public bool _reelEffect;
    public bool _machineEffect;
    public bool _specialOn;
    public bool _midsOn;
    public bool _barsOn;
    public bool _turnOnLandedSymbolsOnBlockStart;
    public bool _anticipationOn;
    public ReelSpinVFXConfiguration.SymbolOverrideContainer[] _symbolOverrides;
    public ReelSpinVFXConfiguration[] _reelVfx;
    public AnimationCurve _curve;
    public DG.Tweening.LoopType _loopType;

    public Color GetColor() {
        switch(_colorType) {
            case ColorType.Custom:
                return _color;
            case ColorType.ThemeNormalReels:
                return SlotMachine.instance._themeConfig._vfxColorNormalReels;
            case ColorType.ThemeNormalSymbols:
                return SlotMachine.instance._themeConfig._vfxColorNormalSymbols;
            case ColorType.ThemeSecondaryReels:
                return SlotMachine.instance._themeConfig._vfxColorSecondaryReels;
            case ColorType.ThemeSecondarySymbols:
                return SlotMachine.instance._themeConfig._vfxColorSecondarySymbols;
        }
        return _color;
    }
    public bool HasReelVFX {
        get {
            return _reelVfx != null && _reelVfx.Length > 0;
        }
    }
    public bool UsesColor {
        get {
            return _type == ReelSpinVfxType.SolidColor || _type == ReelSpinVfxType.Blinking;
        }
    }
    public bool UsesOnOff {
        get {
            return _type == ReelSpinVfxType.SolidColor || _type == ReelSpinVfxType.Rainbow;
        }
    }
    public bool UsesTime {
        get {
            return _type == ReelSpinVfxType.Rainbow || _type == ReelSpinVfxType.Blinking;
        }
    }
    public bool UsesIntensity {
        get {
            return _type == ReelSpinVfxType.Rainbow && _machineEffect;
        }
    }
    public bool UsesCurve {
        get {
            return _type == ReelSpinVfxType.Blinking;
        }
    }

    public bool NormalType {
        get {
            return _type == ReelSpinVfxType.SolidColor || _type == ReelSpinVfxType.Rainbow || _type == ReelSpinVfxType.Blinking;
        }
    }

    public bool GetSymbolOn(SymbolValue value) {
        if(Symbol.IsLowSymbol(value)) {
            return _barsOn;
        } else if(Symbol.IsMidSymbol(value)) {
            return _midsOn;
        } else if(Symbol.IsSpecialSymbol(value)) {
            return _specialOn;
        }
        return false;
    }

    public ReelSpinVFXConfiguration TryGetSymbolOverride(SymbolValue symbolValue) {
        if(_symbolOverrides.Length == 0) {
            return null;
        }
        for(int i = 0, count = _symbolOverrides.Length; i < count; i++) {
            if(_symbolOverrides[i]._value == symbolValue) {
                return _symbolOverrides[i]._overrideVfx;
            }
        }
        return null;
    }

    [Serializable]
    public class SymbolOverrideContainer {
        public SymbolValue _value;
        public ReelSpinVFXConfiguration _overrideVfx;
    }

    public enum ReelSpinVfxType {
        None,
        SolidColor,
        Blinking,
        Rainbow,
        LaughingHead
    }

    public enum ColorType {
        Custom,
        ThemeNormalReels,
        ThemeNormalSymbols,
        ThemeSecondaryReels,
        ThemeSecondarySymbols
    }

    public enum RainbowType {
        None,
        Rainbow,
        ThemeSpin,
        ThemeAnticipation,
        RainbowSideOnly
    }
}
