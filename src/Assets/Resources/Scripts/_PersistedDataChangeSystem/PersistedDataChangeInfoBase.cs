/*
 * Common base for recorded data changes: holds the change id and async flag.
 */
using UnityEngine;

public class PersistedDataChangeInfoBase {
    public ulong _cid;

    public PersistedDataChangeInfoBase() {
    }

    public bool _isAsync = false;
}
