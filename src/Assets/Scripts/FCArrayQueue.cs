using UnityEngine;


/** Generic queue/circular buffer, tied to an array */
public class FCArrayQueue<T> where T : class
{
	/// <summary>
	/// Fixed-capacity ring buffer. It never overwrites, and null marks an empty slot.
	/// </summary>
	private int _maxSize;

	// FIFO with limited memory
	//    current empty if _currentOldestIdx == _currentNewestIdx
	//    next empty if _currentOldestIdx == _currentNewestIdx+1
	int _currentSize; // allows for max size list
	int _currentOldestIdx;  // oldest in each queue, not yet dequeued
	int _currentNewestIdx;  // empty slot for newest in each queue

	private T[] _queue;

	/// <summary>
	/// Leaves _queue null; Reset or Restore must run before any other call.
	/// </summary>
	public FCArrayQueue(){}
	public FCArrayQueue(int maxSize)
	{
		Reset(maxSize);
	}

	public T GetNewest()
	{
		if (_currentSize == 0)
		{
			return null;
		}
		// The newest item sits one slot behind the next free slot, wrapping: capacity 4 with the
		// next slot at 0 gives index 3.
		int idx = _currentNewestIdx - 1;
		if (idx < 0)
		{
			idx = _maxSize - 1;
		}
		return _queue[idx];
	}

	/// <summary>
	/// A full queue rejects the item and returns false. Items should be non-null, since Restore
	/// treats null as empty.
	/// </summary>
	public bool Enqueue(T obj)
	{
		if (_currentSize >= _maxSize)
		{
			return false;
		}
		_currentSize++;
		_queue[_currentNewestIdx] = obj;
		_currentNewestIdx++;
		if (_currentNewestIdx >= _maxSize)
		{
			_currentNewestIdx = 0;
		}

		return true;
	}

	/// <summary>
	/// Callers must check Count &gt; 0 first.
	/// </summary>
	public T Dequeue()
	{
		T ret = _queue[_currentOldestIdx];
		_currentSize--;
		_queue[_currentOldestIdx] = null;
		_currentOldestIdx++;
		if (_currentOldestIdx >= _maxSize)
		{
			_currentOldestIdx = 0;
		}
		return ret;
	}

	public T Peek()
	{
		return _queue[_currentOldestIdx];
	}


	// Removes 2 objects. Returns 2nd, re-adds 1st
	public T Dequeue2()
	{
		// Needs at least two items. For A,B,C it returns B and leaves A,C, with A still oldest.
		T ret1 = Dequeue();
		int idx = _currentOldestIdx;
		T ret2 = Dequeue();
		_queue[idx] = ret1;
		++_currentSize;
		_currentOldestIdx = idx;
		return ret2;
	}

	public T PeekN(int n)
	{
		// n counts from the oldest and wraps once, so n must be below capacity.
		n = _currentOldestIdx+n;
		if (n >= _maxSize)
		{
			n -= _maxSize;
		}

		return _queue[n];
	}

	public int Count
	{
		get
		{
			return _currentSize;
		}
	}

	// returns original array with its full contents
	public T[] GetArray()
	{
		// The internal array in slot order, nulls included; writes to it change the queue.
		return _queue;
	}

	public string Serialize()
	{
		// Serializes raw slots with nulls, which Restore uses to rebuild the indices.
		return JsonFx.Json.JsonWriter.Serialize(_queue);
	}

	public void Reset(int maxSize)
	{
		_maxSize = maxSize;
		_queue = new T[_maxSize];
		_currentSize = 0;
		_currentOldestIdx = 0;
		_currentNewestIdx = 0;
	}

	/// <summary>
	/// Rebuilds indices from null gaps. This assumes items form one contiguous run, possibly
	/// wrapping. Example: [C,null,A,B] gives oldest 2, next free 1, size 3.
	/// </summary>
	public void Restore(T[] newQueue)
	{
		if (newQueue != null)
		{
			_queue = newQueue;
			_maxSize = _queue.Length;

			_currentSize = 0;
			_currentNewestIdx = -1;
			_currentOldestIdx = -1;

			// iterate and pre-calc stats
			for (int i=0; i<_maxSize; ++i)
			{
				T tmp = _queue[i];
				if (tmp != null)
				{
					if (_queue[(i + _maxSize - 1) % _maxSize] == null)
					{
						_currentOldestIdx = i;
					}
					if (_queue[(i + 1) % _maxSize] == null)
					{
						_currentNewestIdx = i+1;
					}
					++_currentSize;
				}
			}
			if (_currentSize == 0 || _currentSize == _maxSize)
			{
				_currentNewestIdx = 0;
				_currentOldestIdx = 0;
			}
			// A run ending at the last slot gives a next-free index equal to capacity, which wraps
			// to 0.
			if (_currentNewestIdx >= _maxSize)
			{
				_currentNewestIdx = 0;
			}
		}
	}

	public override string ToString()
	{
		return string.Format("maxSize({0}) currentSize({1}) oldestIdx({2}) newestIdx({3})", _maxSize, _currentSize, _currentOldestIdx, _currentNewestIdx);
	}
}
