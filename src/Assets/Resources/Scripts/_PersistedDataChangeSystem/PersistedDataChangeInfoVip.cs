/*
 * Synchronous change record for a VIP action (decay, point grant or themes shutdown) and when it
 * happened.
 */
using System;
using UnityEngine;

public class PersistedDataChangeInfoVip : PersistedDataChangeInfoBase {
    public const string VIP_POINT_GRANT_CLAIMED_KEY = "vip_point_grant_claimed";

    public enum Action {
        Decay = 0,
        GrantPoints,
        ShutDownAllThemesUnlocked,
    }

    public Action _action;
    public DateTime _actionTime;

    public PersistedDataChangeInfoVip() {
        _isAsync = false;
    }
}
