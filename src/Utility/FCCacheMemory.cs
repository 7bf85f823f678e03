using System;
using System.Collections.Generic;
using UnityEngine;

// Cleaning happens when max size is reached. Then some minimal amount is freed. Can be used for anything.
// LRU: least recently used gets deleted. They are cleaned in the add, purging a bunch of entries and then inserts *after* that block.
// this way, we save the sort and find if they are next to each other.

/// <summary>
/// To use, insert elements with Add(). Then retrieve them with Get().
/// each time you call Get, the entry for that key/item is put at the "top" of the list of entries.
/// Over time these items bubble up. WHen we need to add new element, we sort the list so order is decreasing _lastAccess date.
/// We then delete a certain amount of the bottom elements and add the new ones.
/// </summary>
/// <typeparam name="T"></typeparam>
public class FCCacheMemory<T> where T : class
{
	/// <summary>
	/// Slots below _cacheIdx hold recently used entries; _cacheIdx is the next slot Add overwrites.
	/// </summary>
	int _maxSize;
	// number of items to purge when the cache gets full. A greater amount is more efficient because array will be Sorted fewer times,
	// but you run the risk of lots of dead entries in the array.
	int _purgeAmount;
	/// <summary>
	/// The dictionary holds live entries only; a slot can still hold an entry whose key was deleted
	/// or added again since.
	/// </summary>
	FCLRUCacheObject<T>[] _cache;
	Dictionary<string, FCLRUCacheObject<T>> _cacheDict;
	int _cacheIdx;
	Action<T> _objectRemovedCallback;

	public event Action<string> _usageStarted;
	public event Action<string> _usageEnded;

	// maxSize is max number of elements in the cache to save.
	// purgeAmount is how many elements to purge when we are full. Amount big enough to save memory, but never so big
	// that you throw away elements that were accessed just a short while ago.
	// objectRemovedCallback is a callback for when an object is removed for any reason.
	public FCCacheMemory(int maxSize, int purgeAmount, Action<T> objectRemovedCallback = null)
	{
		// purgeAmount is expected to be at most maxSize, since the index restarts at maxSize -
		// purgeAmount.
		if (purgeAmount <= 0)
		{
			throw new InvalidOperationException("purgeAmount must be greater than 0");
		}
		if (maxSize <= 0)
		{
			throw new InvalidOperationException("maxSize must be greater than 0");
		}
		_cache = new FCLRUCacheObject<T>[maxSize];
		_cacheDict = new Dictionary<string, FCLRUCacheObject<T>>(maxSize);
		_maxSize = maxSize;
		_purgeAmount = purgeAmount;
		_objectRemovedCallback = objectRemovedCallback;
	}

	// moves cache index for insert.
	private void IncrementCacheIndex()
	{
		_cacheIdx++;
		// At the end of the array, sort newest first and resume at maxSize - purgeAmount, so the
		// oldest purgeAmount slots are overwritten next. E.g. maxSize 100, purgeAmount 10: writes
		// resume at slot 90.
		if (_cacheIdx >= _maxSize)
		{
			Array.Sort(_cache, delegate (FCLRUCacheObject<T> a, FCLRUCacheObject<T> b)
			{
				return FCLRUCacheObject<T>.Sort(a, b);
			});
			_cacheIdx = _maxSize - _purgeAmount;
			// Sorting moved the entries, so every stored index is rewritten.
			for (int i = 0; i < _maxSize; i++)
			{
				_cache[i]._idx = i;
			}
		}
	}

	// adds at the cache index. This may be in the middle of the array somewhere.
	public void Add(string key, T obj, string debug = null)
	{
		// get cache index to insert into. remove old element there if there is one.
		FCLRUCacheObject<T> getObj = _cache[_cacheIdx];
		FCLRUCacheObject<T> currentObj = null;
		// Evicts only if the dictionary still points at this exact object, so a deleted or
		// replaced key is not removed or reported twice.
		if (getObj != null && _cacheDict.TryGetValue(getObj._key, out currentObj) && currentObj == getObj)
		{
			_cacheDict.Remove(getObj._key);
			if (_objectRemovedCallback != null)
			{
				_objectRemovedCallback(getObj._obj);
			}
		}

		// add at insert index
		FCLRUCacheObject<T> newObj = new FCLRUCacheObject<T>(key, obj, _cacheIdx);
		_cache[_cacheIdx] = newObj;
		newObj._idx = _cacheIdx;
		IncrementCacheIndex();
		// Keys must be unique among live entries: Dictionary.Add throws on a duplicate.
		_cacheDict.Add(key, newObj);
	}

	public bool Access(string key)
	{
		return (Get(key) != null);
	}

	// get an element at the specified key.
	public T Get(string key)
	{
		FCLRUCacheObject<T> cacheObj = null;
		if (_cacheDict.TryGetValue(key, out cacheObj))
		{
			cacheObj.Access();
			// An entry past the insert point is swapped into the insert slot, out of reach of the
			// next overwrite; entries below it are already protected and stay put.
			if (cacheObj._idx > _cacheIdx)
			{
				FCLRUCacheObject<T> toOverwrite = _cache[_cacheIdx];
				_cache[cacheObj._idx] = toOverwrite;
				toOverwrite._idx = cacheObj._idx;
				_cache[_cacheIdx] = cacheObj;
				cacheObj._idx = _cacheIdx;
				IncrementCacheIndex();
			}
			else if (cacheObj._idx == _cacheIdx)
			{
				IncrementCacheIndex();
			}
			else
			{
				// no change in cache array should be needed here!
			}
			return cacheObj._obj;
		}
		return null;
	}

	// Delete an element with the specified key.
	public void Delete(string key)
	{
		FCLRUCacheObject<T> value = null;
		if (_cacheDict.TryGetValue(key, out value))
		{
			// The entry stays in its array slot; Add later skips the callback for it because the
			// dictionary no longer matches.
			_cacheDict.Remove(key);
			if (_objectRemovedCallback != null)
			{
				_objectRemovedCallback(value._obj);
			}
		}
	}

	public void UsageStarted(string usingName)
	{
		if (_usageStarted != null)
		{
			_usageStarted(usingName);
		}
	}
	public void UsageEnded(string usingName)
	{
		if (_usageEnded != null)
		{
			_usageEnded(usingName);
		}
	}
}

/// <summary>
/// Each item in the cache. We keep a reference to the index so that we can update our timestamp
/// and bubble it up in the array. Using this index and swapping items around is a cheaper way to keep the lists sorted,
/// instead of calling sort every time we insert a new element.
/// </summary>
/// <typeparam name="T"></typeparam>
public class FCLRUCacheObject<T> where T : class
{
	public string _key;
	public DateTime _lastAccess = DateTime.UtcNow;
	public T _obj;
	public int _idx;

	public FCLRUCacheObject(string key, T obj, int idx)
	{
		_key = key;
		_obj = obj;
		_lastAccess = DateTime.UtcNow;
		_idx = idx;
	}

	public void Access()
	{
		_lastAccess = DateTime.UtcNow;
	}

	/// <summary>
	/// Nulls order first, then the newest access first, since b is compared to a.
	/// </summary>
	public static int Sort(FCLRUCacheObject<T> a, FCLRUCacheObject<T> b)
	{
		if (a == null &&
			b == null)
		{
			return 0;
		}
		else if (a == null &&
			b != null)
		{
			return -1;
		}
		else if (b == null &&
			a != null)
		{
			return 1;
		}

		return b._lastAccess.CompareTo(a._lastAccess);
	}
}
