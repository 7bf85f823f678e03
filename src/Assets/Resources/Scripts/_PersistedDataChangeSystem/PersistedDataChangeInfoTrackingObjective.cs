/*
 * Synchronous change record for a tracking objective, given as an integer code.
 */
using UnityEngine;

public class PersistedDataChangeInfoTrackingObjective : PersistedDataChangeInfoBase {
    public const int TRACKING_OBJECTIVE_FACEBOOK_CONNECTED = 700;

    public int objective;

    public PersistedDataChangeInfoTrackingObjective() {
        _isAsync = false;
    }
}
