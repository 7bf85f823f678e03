/*
 * Re-skins this symbol's Spine skeletons whenever its SymbolAnimation attaches to a reel symbol or
 * starts playing. The skin name comes from the entry for _symbol in the static
 * SymbolAnimationSkinOverrides instance; when there is no instance or no entry, the skeletons keep
 * their current skin.
 */
using UnityEngine;

public class SymbolAnimationSkin : MonoBehaviour {
  public SymbolValue _symbol;
  public SkeletonAnimation[] _skeletonAnimations;
  private SymbolAnimation _symbolAnimation;

  void Awake() {
    _symbolAnimation = GetComponent<SymbolAnimation>();
    // Without a SymbolAnimation on this object no handlers are hooked, so the skin is never
    // applied.
    if (_symbolAnimation != null) {
      _symbolAnimation.OnAttach += OnAttach;
      _symbolAnimation.OnPlay += OnPlay;
    }
  }

  private void OnAttach(SymbolAnimation anim, SlotReelSymbol symbol) {
    ApplySkin();
  }

  private void OnPlay(SymbolAnimation anim, PaylineController.PaylineAnimationState state) {
    ApplySkin();
  }

  private void ApplySkin() {
    if (SymbolAnimationSkinOverrides.instance == null) {
      return;
    }
    SymbolAnimationSkinOverrides.SkinSettings skin = SymbolAnimationSkinOverrides.instance.GetSkin(_symbol);
    if (skin == null) {
      return;
    }
    for (int i = 0; i < _skeletonAnimations.Length; i++) {
      SkeletonAnimation anim = _skeletonAnimations[i];
      if (anim != null && anim.skeleton != null) {
        anim.skeleton.SetSkin(skin._name);
      }
    }
  }
}
