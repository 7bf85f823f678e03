/*
 * Defines the inspector-editable art for one theme tag (its kind, text, prefab, sprite and
 * background) and the enum of tag kinds a theme can show; it holds data only.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.Analytics;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using I2.Loc;

public class ThemeSelectorTags
{
    [System.Serializable]
    public class ThemeSelectorTagArt
    {
        public TagType _tagType;
        public String _text;
        public Transform _tagPrefab;
        public Sprite _sprite;
        public Sprite _background;
    }

    public enum TagType
    {
        None,
        New,
        BonusXp,
        LimitedTime,
        Paylines1024,
        ProgressiveBonus,
        NeedsMoreKeys,
        ComingSoon,
        UnlockLevel,
        UnlockNow,
        Hot,
    }
}
