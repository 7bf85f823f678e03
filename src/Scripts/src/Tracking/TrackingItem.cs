using System.Collections.Generic;
using System;
using FC;

/// <summary>
/// Walks an ordered queue of objectives, each with a threshold. SetReady pops the first one as the
/// current objective, and each Track(int) call compares the incoming counter with its threshold. On
/// a hit, Track completes the objective, runs its optional callback once and moves to the next.
/// After the last one completes, it runs the untrack action given to SetReady.
/// </summary>
public class TrackingItem {
    TrackingObjective       _currentObjective;

    int                     _intValue;
    /// <summary>
    /// Kept parallel to _objectives, since each AddIntItem enqueues one of each so the two dequeue
    /// in step.
    /// </summary>
    Queue<int>              _intValues;

    float                   _floatValue;
    Queue<float>            _floatValues;

    Queue<TrackingObjective>                _objectives                     = new Queue<TrackingObjective>();
    Dictionary<TrackingObjective, Action>   _extraCompleteObjectiveFunction = new Dictionary<TrackingObjective, Action>();

    Action                  _unTrackFunction;

	public TrackingItem() {}

    public int ObjectivesLeft {
        get { return _objectives.Count; }
    }

    public void Destroy() {
        _unTrackFunction();
        _unTrackFunction = null;
    }

    /// <summary>
    /// Call this after all the Add calls; when nothing was queued, it only stores the untrack
    /// action.
    /// </summary>
    public void SetReady(Action unTrackFunction) {
        if (_objectives.Count > 0) {
            _currentObjective = _objectives.Dequeue();
            FC.Debug.Log("objective ready: " + _currentObjective);
            // When both queues exist, the int queue is used.
            if (_intValues != null)         { _intValue   = _intValues.Dequeue();   }
            else if (_floatValues != null)  { _floatValue = _floatValues.Dequeue(); }
        }
        _unTrackFunction = unTrackFunction;
    }

    public void AddIntItem(TrackingObjective objective, int amt, Action completeObjectiveFunc = null) {
        if (_intValues == null)
            _intValues   = new Queue<int>();

        _objectives.Enqueue(objective);
        _intValues.Enqueue(amt);

        if (completeObjectiveFunc != null)
            _extraCompleteObjectiveFunction.Add(objective, completeObjectiveFunc);
    }

    public void AddFloatItem(TrackingObjective objective, float amt, Action completeObjectiveFunc = null) {
        if (_floatValues == null)
            _floatValues = new Queue<float>();

        _objectives.Enqueue(objective);
        _floatValues.Enqueue(amt);

        if (completeObjectiveFunc != null)
            _extraCompleteObjectiveFunction.Add(objective, completeObjectiveFunc);
    }

    public void Track(int counter) {
        FC.Debug.Log(_currentObjective + ": " + counter + " vs " + _intValue);
        // A single call completes at most one objective: with thresholds 10 and 20, a counter that
        // jumps from 9 to 25 completes 10 now and 20 only on the next call.
        if (counter >= _intValue) {
            Tracking.CompleteObjective(_currentObjective);
            if (_extraCompleteObjectiveFunction.ContainsKey(_currentObjective)) {
                _extraCompleteObjectiveFunction[_currentObjective]();
                // Removing the entry makes the callback fire at most once.
                _extraCompleteObjectiveFunction.Remove(_currentObjective);
            }

            if( _objectives.Count > 0 ) {
                _intValue = _intValues.Dequeue();
                _currentObjective = _objectives.Dequeue();
            }
            else {
                FC.Debug.Log("out of objectives (" + _currentObjective + "). running untrack.");
                _unTrackFunction();
                return;
            }
        }
    }

    public void Track(float counter) {
        if (counter >= _floatValue) {}
    }
}
