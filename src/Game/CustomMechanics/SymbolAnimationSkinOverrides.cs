/*
 * Holds a table of skin names per symbol that SymbolAnimationSkin reads. The last instance to run
 * Awake becomes the static instance, and the list starts empty and is filled only through SetSkin.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SymbolAnimationSkinOverrides : MonoBehaviour {
  public static SymbolAnimationSkinOverrides instance;

  private List<SkinSettings> _animations = new List<SkinSettings>();

  [Serializable]
  public class SkinSettings {
    public SymbolValue _symbol;
    public string _name;
  }

  void Awake() {
    instance = this;
  }

  public SkinSettings GetSkin(SymbolValue sv) {
    return _animations.Find((a) => a._symbol == sv);
  }

  /// <summary>
  /// Updates an existing entry in place or appends a new one, so this method never creates a second
  /// entry for a symbol.
  /// </summary>
  public SkinSettings SetSkin(SymbolValue sv, string skin) {
    SkinSettings s = _animations.Find((a) => a._symbol == sv);
    if (s == null) {
      s = new SkinSettings() {
        _symbol = sv,
        _name = skin
      };
      _animations.Add(s);
    } else {
      s._name = skin;
    }
    return s;
  }
}
