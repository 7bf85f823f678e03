/*
 * Batches persisted-data changes into change sets, queues them and verifies them one at a time
 * against a remote endpoint, moving the local change counter forward on each success. OnDataLoaded
 * rebuilds the queue, restoring any sets passed to Restore, picks the next change id and starts a
 * timer coroutine. CommitAndVerifyChanges seals the open set with a checksum and queues it.
 * ProcessQueueCor merges queued sets, posts the head set and reads the reply to retry, skip, stop,
 * or accept. _currentChangeBeingVerified is the lock between the timer loop and the processing
 * coroutine, and the change id also seeds the secure RNG.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class OOSException : Exception {
    public OOSException(string msg) : base(msg) { }
}

public class PersistedDataChangeManager : MonoBehaviour {

const int CHANGE_QUEUE_MAX_SIZE = PersistedDataChangeSet.MAX_CHANGES_PER_CHANGE_SET;
const float QUEUE_TIMER = 5.0f;
/// <summary>
/// Delay in seconds before the next processing attempt after idle, locked or completed passes.
/// </summary>
const float QUEUE_TIMER_LONG = 60.0f;

/// <summary>
/// Static so GenerateRng can read it; OnDataLoaded sets it from the head queued set or from the PD
/// change count.
/// </summary>
static ulong _nextChangeId;

FCArrayQueue<PersistedDataChangeSet> _changeQueue = new FCArrayQueue<PersistedDataChangeSet>(CHANGE_QUEUE_MAX_SIZE);
/// <summary>
/// Open set still collecting changes; when it is null or empty there is nothing to commit.
/// </summary>
PersistedDataChangeSet _currentChange;
/// <summary>
/// Sets handed over by Restore, kept until OnDataLoaded puts them back into the queue.
/// </summary>
PersistedDataChangeSet[] _fromDisk;

/// <summary>
/// Head set currently being verified; while it is non-null the timer loop starts no new pass, and
/// OnDataLoaded clears it.
/// </summary>
PersistedDataChangeSet _currentChangeBeingVerified;
/// <summary>
/// Serialized PD attached to the head set while non-empty; set only when loading starts from change
/// id 0 or 1, and cleared after the first successful verification.
/// </summary>
string _snapshotPd;

List<PersistedDataChangeInfoBase> _preloadedChanges = null; //< changes applied during the loading process.
/// <summary>
/// OnDataLoaded replays these after every load; a committed set clears them.
/// </summary>
List<PersistedDataChangeInfoBase> _specialChanges = null;   //< singleton changes. for when we need to prevent the addition of duplicate changes

/// <summary>
/// Runs on first use of the type and creates the hosting GameObject, whose Awake fills instance.
/// </summary>
static PersistedDataChangeManager() {
    GameObject go = new GameObject("Persisted Data Change Manager");
    go.AddComponent<PersistedDataChangeManager>();
}

/// <summary>
/// Time.time at or after which the timer loop starts ProcessQueueCor; 0 means on its next check.
/// </summary>
float _processQueueTime = 99.0f;
public static PersistedDataChangeManager instance;

void Awake() {
    instance = this;
}

/// <summary>
/// Each time tuning data arrives, AfterLoaded gets a chance to flush loading-time changes and
/// commit.
/// </summary>
void Start() {
    TuningDataManager.instance.AddOnGotTuningDataCallback((TuningData td) => {
        AfterLoaded();
    });
}

event Action<PersistedDataChangeInfoBase, PersistedDataVerifyResponse> _onVerificationSuccess;

#region loaded
public void OnDataLoaded(PersistedData pd) {

    FC.Debug.Log("PersistedDataChangeManager.OnDataLoaded: cleaning queue");
    // Clears every in-memory set and any verification in flight, so only sets restored from disk
    // survive a reload.
    _changeQueue.Reset(CHANGE_QUEUE_MAX_SIZE);
    _currentChange = null;
    _currentChangeBeingVerified = null;

    _preloadedChanges = null;

    // if there's any left over, restore it.
    if (_fromDisk != null) {
        _changeQueue.Restore(_fromDisk);
        _fromDisk = null;
    }

    // The head set's highest id becomes the next id. Math.Max covers sets whose _maxChangeId is
    // still 0 because nothing was merged into them. With an empty queue, the PD's own change count
    // is used.
    PersistedDataChangeSet first = _changeQueue.Peek();
    if (first != null) {
        _nextChangeId = Math.Max(first._maxChangeId, first._minChangeId);
    } else {
        _nextChangeId = pd.numChanges;
    }

    FC.Debug.LogFormat("PersistedDataChangeManager.OnDataLoaded: setting _nextChangeId to {0}, pd.numChanges = {1}", _nextChangeId, pd.numChanges);
    // When loading starts from id 0 or 1 and the PD has a guid, the whole PD (after SetHash) is
    // serialized to go with the first set sent.
    if (_nextChangeId <= 1 && pd.guid.IsNotEmpty()) {
        pd.SetHash();
        FC.Debug.Log("PersistedDataChangeManager.OnDataLoaded: _nextChangeId is <= 1, so serializing our PD to send with 1st change.");
        _snapshotPd = JsonFx.Json.JsonWriter.Serialize(pd);
    } else {
        _snapshotPd = null;
    }

    if (_specialChanges != null) {
        _specialChanges.Map(x => AddChange(x));
    }

    // The first pass runs no sooner than 60 s after loading, unless a commit sets the time to 0.
    _processQueueTime = Time.time + QUEUE_TIMER_LONG;

    StopCoroutine(ProcessQueueCor());
    StopCoroutine(ProcessQueueTimerCor());

    // Restarts the polling loop that triggers queue processing.
    StartCoroutine(ProcessQueueTimerCor());
}

/// <summary>
/// Seeds Brain's secure RNG from the current _nextChangeId and the tuning data's rng value.
/// </summary>
public static void GenerateRng() {
    Brain.instance._secureRnd = GenerateSecureRNG(_nextChangeId, TuningDataManager._data.rng);
}

// tl;dr: never generate our rng without the current changeId.
public static UnityRandom GenerateSecureRNG(ulong nextChangeId, int tuningDataRandom) {
    // The two values are joined as decimal strings: tuningDataRandom 42 and nextChangeId 7 give
    // "427", which is then hashed.
    string value = string.Format("{0}{1}", tuningDataRandom.ToString(), nextChangeId.ToString());
    uint hash = SimpleHash.GetHashCode(HelperMethods.GetBytes(value));

    // Shifts the unsigned hash into the signed range in order under default unchecked arithmetic.
    // Hash 0 gives int.MinValue, 2147483648 gives 0, and 4294967295 gives int.MaxValue.
    int generatedSeed = (int)hash - int.MaxValue - 1;
    FC.Debug.LogFormat("generating new random with seed from value({0}), hash({1}), nextChangeId({2}), tuningDataRandom({3}): {4}", value, hash.ToString(), nextChangeId.ToString(), tuningDataRandom.ToString(), generatedSeed.ToString());
    UnityRandom rng = new UnityRandom(generatedSeed);
    return rng;
}

/// <summary>
/// Does nothing until ReadyForChanges holds. It then passes the changes collected during loading to
/// AddChange in order, drops that list and commits the open set.
/// </summary>
public void AfterLoaded() {
    if (ReadyForChanges) {
        if (_preloadedChanges != null) {
            var cnt = _preloadedChanges.Count;
            FC.Debug.Log("PersistedDataChangeManager.AfterLoaded: found preloaded changes.");
            if (cnt > 0) {
                for (int i = 0; i < cnt; ++i) {
                    AddChange(_preloadedChanges[i]);
                }
            }
            _preloadedChanges = null;
        }
        CommitAndVerifyChanges();
    }
}

/// <summary>
/// True only when Brain is fully loaded, the PD has a guid and tuning data has been downloaded.
/// </summary>
public bool ReadyForChanges { get { return Brain.FullyLoaded && DataPersister.instance._data.guid.IsNotEmpty() && TuningDataManager.instance != null && TuningDataManager.instance._tuningDataDownloaded; } }

/// <summary>
/// The list is created on first use; OnDataLoaded replays its entries through AddChange.
/// </summary>
public void AddSpecialChange(PersistedDataChangeInfoBase change) {
    if (_specialChanges == null) {
        _specialChanges = new List<PersistedDataChangeInfoBase>();
    }
    FC.Debug.Log("PersistedDataChangeManager.AddSpecialChange: adding special change of type " + change.GetType().ToString());
    _specialChanges.Add(change);
}

/// <summary>
/// Only ensures Brain's secure RNG exists, creating it from the current _nextChangeId when it is
/// null.
/// </summary>
public void AddChange(PersistedDataChangeInfoBase change) {
    if (Brain.instance._secureRnd == null) {
        GenerateRng();
    }
}

/// <summary>
/// EndChanges appends the PD checksum, plus a snapshot when allowed, before the set is queued.
/// Setting _processQueueTime to 0 lets the timer start processing on its next check.
/// </summary>
public void CommitAndVerifyChanges() {
    // if currentChange is empty, do not add, do not pass go.
    if ((_currentChange == null) || (_currentChange._numChanges == 0)) {
        return;
    }

    _currentChange.EndChanges(Brain.instance);
    _changeQueue.Enqueue(_currentChange);
    FC.Debug.Log("PersistedDataChangeManager.CommitAndVerifyChanges: added change group to queue for verification: " + _currentChange.ToString());
    _currentChange = null;
    // Clearing here means a later reload no longer replays these special changes.
    _specialChanges = null;
    _processQueueTime = 0.0f;
}

#endregion 

/// <summary>
/// Removing first keeps the same handler from being registered twice.
/// </summary>
public void SubscribeToVerificationSuccess(Action<PersistedDataChangeInfoBase, PersistedDataVerifyResponse> action) {
    _onVerificationSuccess -= action;
    _onVerificationSuccess += action;
}

#region IEnumerators and stuff
void OOS() {
}

void OOS(PersistedDataChangeSet changeSet, PersistedDataVerifyResponse response) {
    
}

void FireOOSLog(PersistedDataChangeSet changeSet, PersistedDataVerifyResponse response) {
    
}

/// <summary>
/// Checks once per frame. While a set is being verified it only waits; otherwise it starts
/// ProcessQueueCor once Time.time reaches _processQueueTime.
/// </summary>
IEnumerator ProcessQueueTimerCor() {
    while (true) {

        if (_currentChangeBeingVerified != null) {
            // wait a frame.
            yield return 1;
            continue;
        }

        yield return 1;

        // only start processing the queue if enough time has passed for any previous changes to be batched.
        if (Time.time >= _processQueueTime) {
            StartCoroutine(ProcessQueueCor());
        }
    }
}

/// <summary>
/// One verification pass. retry clears the in-flight set and waits a random 1–3 s; advance drops
/// the head set first. Every exit either reschedules the timer or starts a new pass.
/// </summary>
IEnumerator ProcessQueueCor(bool retry = false, bool advance = false) {

    // While the remote API is locked, the pass ends and tries again in 60 s.
    if (RemoteSaves.instance._ApiLocked) {
        _processQueueTime = Time.time + PersistedDataChangeManager.QUEUE_TIMER_LONG;
        yield break;
    }
    if (retry == true) {
        _currentChangeBeingVerified = null;
        yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 3.0f));
    }
    else if (advance == true) {
        if (_changeQueue.Count > 0) {
            _changeQueue.Dequeue();
        }

        _currentChangeBeingVerified = null;
    }

    if (_currentChangeBeingVerified != null) {
        _processQueueTime = Time.time + PersistedDataChangeManager.QUEUE_TIMER_LONG;
        yield break;
    }

    // With nothing queued, a non-empty open set is committed into the queue and processed now;
    // otherwise the next pass is in 60 s.
    if (_changeQueue.Count == 0) {

        if (_currentChange != null && _currentChange._numChanges > 0) {
            CommitAndVerifyChanges();
            _processQueueTime = Time.time + PersistedDataChangeManager.QUEUE_TIMER_LONG;
        }
        else {
            _processQueueTime = Time.time + QUEUE_TIMER_LONG;
            yield break;
        }
    }

    // Peeked, not dequeued: the set stays at the head until a success or an advance removes it.
    _currentChangeBeingVerified = _changeQueue.Peek();
    FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueueCor: _currentChangeBeingVerified is set, _minChangeId({0}) _maxChangeId({1})", _currentChangeBeingVerified._minChangeId, _currentChangeBeingVerified._maxChangeId);

    // Whenever we put a new change set on the wire, take this moment to dynamically merge changeSets into a big one as long as possible.
    while ((_currentChangeBeingVerified._numChanges < PersistedDataChangeManager.CHANGE_QUEUE_MAX_SIZE) && (_changeQueue.Count >= 2)) {

        // Only whole sets are merged: the next set is folded in while the combined count stays
        // below 50. For example, 10 + 15 = 25 merges, but 30 + 20 = 50 stops. MoveChanges then
        // sets the head's _maxChangeId to the merged set's _minChangeId.
        PersistedDataChangeSet nextChange = _changeQueue.PeekN(1);
        if (nextChange != null) {
            if (_currentChangeBeingVerified._numChanges + nextChange._numChanges >= PersistedDataChangeManager.CHANGE_QUEUE_MAX_SIZE) {
                break;
            } else {
                // Having some nextChange available, and enough room to merge it, conclude this activity now.
                if (nextChange.MoveChanges(_currentChangeBeingVerified)) {
                    _changeQueue.Dequeue2();
                }
            }
        }
    }

    FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: processing! queueSize({0}) thisChangeCount({1}) thisChangeId({2})", _changeQueue.Count, _currentChangeBeingVerified._numChanges, _currentChangeBeingVerified._minChangeId);
    // The head's first id must equal the PD change count. If it is lower, the PD already includes
    // it and it is skipped; if it is higher, the pass stops with the set still marked in flight.
    if (_currentChangeBeingVerified._minChangeId < DataPersister.instance._data.numChanges) {
        FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: PD already has more changes than this change. moving on. pdNumChanges({0}) thisChange({1})", DataPersister.instance._data.numChanges, _currentChangeBeingVerified._minChangeId);
        StartCoroutine(ProcessQueueCor(advance: true));
        yield break;
    }
    if (_currentChangeBeingVerified._minChangeId > DataPersister.instance._data.numChanges) {
        FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: PD is behind on the changes. OOS!. pdNumChanges({0}) thisChange({1})", DataPersister.instance._data.numChanges, _currentChangeBeingVerified._minChangeId);
        OOS();

        yield break;
    }

    // Present only for the first set after a load from change id 0 or 1.
    if (!string.IsNullOrEmpty(_snapshotPd)) {
        _currentChangeBeingVerified._pdSnapshot = _snapshotPd;
    }

    _currentChangeBeingVerified._guid = DataPersister.instance._data.guid;
    _currentChangeBeingVerified._deviceId = HelperMethods.DeviceId;
    // Random request id that ValidateMessage checks the reply against.
    _currentChangeBeingVerified.rid = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
    byte[] bytes = _currentChangeBeingVerified.GetEncryptedMessageBytes();

    FCWWW www = new FCWWW();
    FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
    yield return StartCoroutine(www.Post(post, RemoteSaves.PD_VERIFY_URL, null, bytes, 10.0f, PersistedDataChangeManager.QUEUE_TIMER_LONG));

    // Transport errors and empty or unparsable bodies start a retry pass with the same head set.
    if (!string.IsNullOrEmpty(post.error)) {
        FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: error in WWW response. retrying. error: " + post.error);
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }
    if (string.IsNullOrEmpty(post.www.text)) {
        FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: response text is null. retrying.");
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }
    
    PersistedDataVerifyResponse response = HelperMethods.ParseJson<PersistedDataVerifyResponse>(post.www.text);
    if (response == null) {
        FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: couldn't parse response. retrying. response: " + post.www.text);
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }

    // OnDataLoaded may clear this while the request is out; a retry pass then starts over.
    if (_currentChangeBeingVerified == null) {
        FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: _currentChangeBeingVerified is null, looks like data was reloaded.");
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }
    if (!response.ValidateMessage(_currentChangeBeingVerified.rid)) {
        FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: failed response validation. retrying. expectedRid(" + _currentChangeBeingVerified.rid + ") response: " + post.www.text);
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }

    // Expected reply id is the set's highest id. A set starting at 12 expects 12 when unmerged, or
    // 15 if a set starting at 15 was merged into it.
    ulong maxChangeId = Math.Max(_currentChangeBeingVerified._minChangeId, _currentChangeBeingVerified._maxChangeId);
    // A reply for a different id drops the head set and moves on.
    if (response._changeId != maxChangeId) {
        FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: response change id is not what we were expecting. moving on. responseChangeId({0}) currentChangeId({1}) pdChangeId({2})", response._changeId, maxChangeId, DataPersister.instance._data.numChanges);
        StartCoroutine(ProcessQueueCor(advance: true));
        yield break;
    }
    if (response._result == PersistedDataChangeInfoBase.RESULT_RETRY) {
        FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got RETRY result. retrying. responseChangeId({0}) error({1})", response._changeId, response._clientError);
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }
    if (response._result == PersistedDataChangeInfoBase.RESULT_UNSET) {
        FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got UNSET result. retrying. responseChangeId({0}) error({1})", response._changeId, response._clientError);
        StartCoroutine(ProcessQueueCor(retry: true));
        yield break;
    }
    // OOS and unknown results hand off to OOS and end the pass with the set still in flight, so
    // the timer loop waits until OnDataLoaded resets state.
    if (response._result == PersistedDataChangeInfoBase.RESULT_OOS) {
        FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got OOS result. OOS. responseChangeId({0}) error({1})", response._changeId, response._clientError);
        OOS(_currentChangeBeingVerified, response);
        yield break;
    }
    // A device/guid conflict shows the conflict screen and ends the pass without clearing the
    // in-flight set.
    if (response._result == RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR_INT) {
        FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: got DEVICEID_GUID_MISMATCH_ERROR_INT result. responseChangeId({0}) error({1})", response._changeId, response._clientError);
        FC.Debug.LogError("todo: DEVICEID_GUID_MISMATCH_ERROR_INT but we dont handle it here! please fix!");
        RemoteSaves.instance.ShowDeviceGuidConflictScreen();
        yield break;
    }
    if (response._result == PersistedDataChangeInfoBase.RESULT_SUCCESS) {
        // ok.
    } else {
        FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got UNKNOWN result. OOS. responseChangeId({0}) error({1}) response({2})", response._changeId, response._clientError, response._result);
        OOS(_currentChangeBeingVerified, response);
        yield break;
    }

    FireOOSLog(_currentChangeBeingVerified, response);

    // All 50 slots of the fixed-size raw array are scanned, and empty slots are skipped.
    if (_onVerificationSuccess != null) {
        for (int i = 0; i < PersistedDataChangeManager.CHANGE_QUEUE_MAX_SIZE; ++i) {
            var change = _currentChangeBeingVerified._rawChanges[i];
            if (change != null) {
                _onVerificationSuccess(change, response);
            }
        }
    }
    
    FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueueCor: numChanges({0}), response._changeId({1}), setting numChanges to {2}", DataPersister.instance._data.numChanges, response._changeId, response._changeId + 1);
    // The PD count becomes one past the verified id: reply 15 gives 16, which the next pass
    // compares with the next head's _minChangeId.
    DataPersister.instance._data.numChanges = response._changeId + 1;
    // The snapshot goes out only until the first success.
    _snapshotPd = null;
    _currentChangeBeingVerified = null;
    _processQueueTime = Time.time + QUEUE_TIMER_LONG;
    // The head is removed only when its highest id matches the reply; the next pass then starts at
    // once.
    PersistedDataChangeSet peekedChange = _changeQueue.Peek();
    ulong peekedChangeMaxId = Math.Max(peekedChange._minChangeId, peekedChange._maxChangeId);
    if (_changeQueue.Count > 0 && peekedChangeMaxId == response._changeId) {
        _changeQueue.Dequeue();
    }
    FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: done! Everything is OK! queue({0})", _changeQueue.ToString());
    StartCoroutine(ProcessQueueCor());
}
#endregion


#region save load
/// <summary>
/// Commits the open set first so it is saved too; returns null when nothing is queued.
/// </summary>
public string Serialize() {

    CommitAndVerifyChanges();

    if (_changeQueue.Count == 0) {
        return null;
    }

    string str = _changeQueue.Serialize();
    return str;
}

/// <summary>
/// Only stores the sets, which OnDataLoaded moves into the queue; sets given after a load wait for
/// the next one.
/// </summary>
public void Restore(PersistedDataChangeSet[] changes) {
    _fromDisk = changes;
}
#endregion

}
