/*
 * Swaps a symbol's static sprite between a spinning sprite and its default, driven by
 * SymbolAnimation events. Attach applies the spinning sprite unless _activeOnlyDuringPaylines is
 * set. Play restores the default and pause reapplies the spinning sprite, unless
 * _activeOnlyDuringSpin is set. Reel stop restores the default in every case. When a
 * SymbolAnimationFreeSpinsSkin is present, the FS sprite pair is used while that skin is active,
 * and its renderer is the one written; otherwise the SymbolAnimation's static renderer is written.
 */
using UnityEngine;

[RequireComponent(typeof(SymbolAnimation))]
public class SymbolAnimationSpinning : MonoBehaviour {
  public bool _activeOnlyDuringPaylines;
  public bool _activeOnlyDuringSpin;
  public Sprite _sprite;
  public Sprite _spriteFS;
  public Sprite _defaultSpite;
  public Sprite _defaultSpiteFS;

  private SymbolAnimation _symbolAnimation;
  private SymbolAnimationFreeSpinsSkin _fsSkin;

  void Awake() {
    _symbolAnimation = GetComponent<SymbolAnimation>();
    if (_symbolAnimation != null) {
      _symbolAnimation.OnAttach += OnAttach;
      _symbolAnimation.OnPlay += OnPlay;
      _symbolAnimation.OnPause += OnPause;
      _symbolAnimation.OnReelStop += OnReelStop;
    }
  }

  /// <summary>
  /// Runs after Awake, so the default sprite captured here is whatever the renderer shows before
  /// any event has swapped it; _fsSkin is looked up only when an FS sprite is set.
  /// </summary>
  void Start() {
    if (_spriteFS != null) {
      _fsSkin = GetComponent<SymbolAnimationFreeSpinsSkin>();
      if (_fsSkin == null) {
        FC.Debug.LogError("Bad symbol configuration");
      }
    }
    if (_defaultSpite == null) {
      _defaultSpite = GetSprite();
    }
  }

  private void OnAttach(SymbolAnimation anim, SlotReelSymbol symbol) {
    if (_activeOnlyDuringPaylines) {
      Restore();
    } else {
      Apply();
    }
  }

  private void OnPlay(SymbolAnimation anim, PaylineController.PaylineAnimationState state) {
    if (!_activeOnlyDuringSpin) {
      Restore();
    }
  }

  private void OnPause(SymbolAnimation anim) {
    if (!_activeOnlyDuringSpin) {
      Apply();
    }
  }

  private void OnReelStop(SymbolAnimation anim) {
    Restore();
  }

  public void Apply() {
    Sprite sprite = _fsSkin != null && _fsSkin._active ? _spriteFS : _sprite;
    SetSprite(sprite);
  }

  public void Restore() {
    Sprite sprite = _defaultSpite;
    if (_fsSkin != null && _fsSkin._active) {
      sprite = _defaultSpiteFS;
    }
    SetSprite(sprite);
  }

  /// <summary>
  /// Null sprites are ignored, so an unset _spriteFS or _defaultSpiteFS leaves the current sprite
  /// in place.
  /// </summary>
  private void SetSprite(Sprite sprite) {
    if (sprite == null) {
      return;
    }
    if (_fsSkin != null) {
      if (_fsSkin._activeSkinSR != null) {
        _fsSkin._activeSkinSR.sprite = sprite;
      }
    } else {
      if (_symbolAnimation._staticAnimationSR != null) {
        _symbolAnimation._staticAnimationSR.sprite = sprite;
      }
    }
  }

  private Sprite GetSprite() {
    if (_fsSkin != null) {
      if (_fsSkin._activeSkinSR != null) {
        return _fsSkin._activeSkinSR.sprite;
      }
    } else {
      if (_symbolAnimation._staticAnimationSR != null) {
        return _symbolAnimation._staticAnimationSR.sprite;
      }
    }
    return null;
  }
}
