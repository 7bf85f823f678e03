/*
 * Holds up to 50 changes with ids counting up from _minChangeId, each kept as the object, its type
 * name and its JSON. The set is encrypted and sent for verification. The manager fills it with
 * AddChange, seals it with EndChanges (checksum plus optional PD snapshot) and merges queued sets
 * with MoveChanges. GetHashMessage supplies the text hashed for the encrypted message.
 */
using System;
using System.Text;

public class PersistedDataChangeSet : EncryptedMessage {

public string _deviceId { get; set; }

public const int MAX_CHANGES_PER_CHANGE_SET = 50;
public string _guid;
public string _pdSnapshot;
public ulong _minChangeId;
/// <summary>
/// Stays 0 until MoveChanges merges another set in, which is why callers take Math.Max with
/// _minChangeId.
/// </summary>
public ulong _maxChangeId;

public string[] _changeTypes;
public string[] _changes;
/// <summary>
/// Not serialized. A set built by the parameterless constructor, as when read back from JSON,
/// starts with every slot null.
/// </summary>
[JsonFx.Json.JsonIgnore]
public PersistedDataChangeInfoBase[] _rawChanges;

public int _numChanges;
public int _gameVersion;
public TuningData _tuningData;


public PersistedDataChangeSet() {
    _rawChanges = new PersistedDataChangeInfoBase[MAX_CHANGES_PER_CHANGE_SET];
}

public PersistedDataChangeSet(ulong changeId) {
    _minChangeId = changeId;
    _changes = new string[MAX_CHANGES_PER_CHANGE_SET];
    _rawChanges = new PersistedDataChangeInfoBase[MAX_CHANGES_PER_CHANGE_SET];
    _changeTypes = new string[MAX_CHANGES_PER_CHANGE_SET];
    _gameVersion = 65;
}

private void VerifyChangeSetState() {
}

public bool MoveChanges(PersistedDataChangeSet targetChangeSet) {

    // Moves as many leading changes as the target has room for, capped at this set's count. With
    // target 47 and own 5, it moves 3 and shifts entries 3–4 to slots 0–1, leaving 2.
    int amountToMove = PersistedDataChangeSet.MAX_CHANGES_PER_CHANGE_SET - targetChangeSet._numChanges;

    FC.Debug.Log(string.Format("PersistedDataChangeSet: moving changes to another set. myChangeId({0}) targetChangeId({1}) amountToMove({2}) myCount({3}) targetCount({4})", _minChangeId, targetChangeSet._minChangeId, amountToMove, _numChanges, targetChangeSet._numChanges));

    amountToMove = Math.Min(_numChanges, amountToMove);

    for (int i = 0; i < _numChanges; ++i) {
        if (i < amountToMove) {
            // Returns false at the first null raw change, as in a set read back from JSON.
            if (_rawChanges[i] == null) { return false; }
            targetChangeSet.AddChange(_rawChanges[i]);
            _changes[i] = null;
        } else {
            // i - amountToMove fits inside the array; "forward" defacto shuffle toward head.
            int newIndex = i - amountToMove;
            _changeTypes[newIndex] = _changeTypes[i];
            _changes[newIndex] = _changes[i];
            _rawChanges[newIndex] = _rawChanges[i];

            _changeTypes[i] = typeof(PersistedDataChangeInfoBase).ToString();
            _changes[i] = null;
            _rawChanges[i] = null;
        }
    }

    _numChanges = _numChanges - amountToMove;
    targetChangeSet._maxChangeId = _minChangeId;
    targetChangeSet.VerifyChangeSetState();

    return true;
}

public bool AddChange(PersistedDataChangeInfoBase change) {

    // the SET does not start as empty, it contains minchangeid as minid == maxid. so we must re-set it here.
    if (_numChanges == 0) {
        change._cid = _minChangeId;
    }

    Type type = change.GetType();

    bool isChecksum = (type == typeof(PersistedDataChangeInfoChecksum));
    // Ordinary changes may fill 49 slots, leaving the last for the checksum that EndChanges
    // appends; a checksum may take slot 50.
    int allowedChanges = MAX_CHANGES_PER_CHANGE_SET + (isChecksum ? 0 : -1);

    if (_numChanges >= allowedChanges) {
        return false;
    }

    _rawChanges[_numChanges] = change;
    _changeTypes[_numChanges] = type.ToString();
    // Serialized at add time, so later edits to the change object do not reach _changes.
    _changes[_numChanges] = JsonFx.Json.JsonWriter.Serialize(change);
    _numChanges++;
    VerifyChangeSetState();
    return true;
}

public void EndChanges(Brain brain) {
   
    VerifyChangeSetState();

    PersistedData pd = brain._pd;
    string pdHash = pd.GetHash();
    PersistedDataChangeInfoChecksum checksumChange = new PersistedDataChangeInfoChecksum() { _checksum = pdHash };
    AddChange(checksumChange);
    // A snapshot is added only when none is attached and tuning does not set strictPdcv; SetHash
    // runs before the PD is serialized.
    if (_pdSnapshot == null && !brain._tuningData.strictPdcv) {
        pd.SetHash();
        _pdSnapshot = JsonFx.Json.JsonWriter.Serialize(pd);
    }
}

public static StringBuilder sb = new StringBuilder();
/// <summary>
/// Joins the fields with commas in a fixed order; _maxChangeId, _numChanges and _tuningData are
/// left out. The shared static builder is cleared first.
/// </summary>
public override string GetHashMessage() {
    sb.Length = 0;
    sb.Append(_guid);
    sb.Append(",");
    sb.Append(_deviceId);
    sb.Append(",");
    sb.Append(_pdSnapshot);
    sb.Append(",");
    sb.Append(_minChangeId);
    sb.Append(",");
    sb.AppendSpecial(_changeTypes);
    sb.Append(",");
    sb.AppendSpecial(_changes);
    sb.Append(",");
    sb.Append(_gameVersion);
    return sb.ToString();
}

public override string ToString() {
    return string.Format("changeId({0}-{1}) numChanges({2})", _minChangeId, _maxChangeId, _numChanges);

}

}
