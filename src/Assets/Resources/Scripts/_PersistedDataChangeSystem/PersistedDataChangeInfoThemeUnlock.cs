/*
 * Change record naming a theme type that was unlocked.
 */
using UnityEngine;

public class PersistedDataChangeInfoThemeUnlock : PersistedDataChangeInfoBase {
    public string _themeType;
}
