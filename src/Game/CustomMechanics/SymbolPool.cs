/*
 * Recycles SymbolAnimation instances for each prefab. SymbolPoolManager keeps one SymbolPool per
 * distinct prefab, and each pool's _index equals its position in the manager's list. Every
 * instance is stamped with that index, so ReturnToPool can find the instance's pool without a
 * prefab search. Within a pool, _head and _tail walk a circular buffer over _pool, and _remaining
 * counts the instances waiting in it. An empty pool instantiates a fresh instance rather than
 * failing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SymbolPool {
  public List<SymbolAnimation> _pool;
  public List<SymbolAnimation> _poolAll;
  public SymbolAnimation _prefab;

  /// <summary>
  /// Copied into each instance's _poolIndex; it matches this pool's position in
  /// SymbolPoolManager._pools because it is taken from the list's Count just before the pool is
  /// added.
  /// </summary>
  public int _index;

  private int _head;
  private int _tail;
  private int _capacity;
  private int _remaining;

  public SymbolPool(int index) {
    _index = index;
  }

  public void CreatePool(SymbolAnimation prefab, int initialPoolSize = 0) {
    _prefab = prefab;
    _pool = new List<SymbolAnimation>();
    _poolAll = new List<SymbolAnimation>();
    for (int i = 0; i < initialPoolSize; i++) {
      SymbolAnimation symbolAnimation = MonoBehaviour.Instantiate(_prefab) as SymbolAnimation;
      symbolAnimation._poolIndex = _index;
      symbolAnimation.gameObject.SetActive(false);
      _pool.Add(symbolAnimation);
      _poolAll.Add(symbolAnimation);
      _capacity++;
    }
  }

  public void DestroyPool() {
    if (_poolAll != null) {
      for (int i = 0; i < _poolAll.Count; i++) {
        if (_poolAll[i] != null) {
          MonoBehaviour.Destroy(_poolAll[i].gameObject);
        }
      }
    }
    _poolAll = null;
  }

  /// <summary>
  /// Example: with capacity 3, head 2 and remaining 1, this hands out _pool[2], wraps head to 0 and
  /// leaves remaining at 0. The next call instantiates a new instance, which is returned without
  /// the SetActive(true) call.
  /// </summary>
  public SymbolAnimation GetFromPool() {
    if (_remaining == 0) {
      // creates a new object if the pool is empty
      SymbolAnimation symbolAnimationNew = MonoBehaviour.Instantiate(_prefab) as SymbolAnimation;
      symbolAnimationNew._poolIndex = _index;
      _pool.Add(symbolAnimationNew);
      _poolAll.Add(symbolAnimationNew);
      _capacity++;
      return symbolAnimationNew;
    }

    SymbolAnimation symbolAnimation = _pool[_head];
    _head++;
    if (_head >= _capacity) {
      _head = 0;
    }
    _remaining--;

    symbolAnimation.gameObject.SetActive(true);
    return symbolAnimation;
  }

  public void ReturnToPool(SymbolAnimation symbolAnimation) {
    // Equal head and tail while instances remain means the buffer is full, so the return is
    // refused and logged instead of overwriting a waiting instance.
    if (_tail == _head && _remaining != 0) {
      FC.Debug.LogError(string.Format("SymbolPool.ReturnToPool: invalid operation; head and tail are equal! {0}", ToString()));
      return;
    }
    symbolAnimation.gameObject.SetActive(false);
    _pool[_tail] = symbolAnimation;
    _tail++;
    if (_tail >= _capacity) {
      _tail = 0;
    }
    _remaining++;
  }

  public override string ToString() {
    return string.Format("symbol({0}) size({1} / {2}) head({3}) tail({4})", _prefab.name, _remaining, _capacity, _head, _tail);
  }
}

public static class SymbolPoolManager {
  /// <summary>
  /// Number of instances prewarmed for each prefab that the theme's symbols reference.
  /// </summary>
  private const int _initialPoolSize = 1;

  public static bool _ready = false;
  private static List<SymbolPool> _pools;

  /// <summary>
  /// Destroys any previous pools first. A prefab shared by several symbols or fields gets a single
  /// pool, because GetOrCreatePool matches prefabs by reference.
  /// </summary>
  public static void CreatePools(SlotMachineThemeConfig themeConfig) {
    DestroyPools();
    _pools = new List<SymbolPool>();
    for (int i = 0; i < themeConfig._symbols.Length; i++) {
      Symbol symbol = themeConfig._symbols[i];
      if (symbol._symbolAnimation != null) {
        GetOrCreatePool(symbol._symbolAnimation, _initialPoolSize);
      }
      if (symbol._symbolStatic != null) {
        GetOrCreatePool(symbol._symbolStatic, _initialPoolSize);
      }
      if (symbol._expandingSymbolAnimation != null) {
        GetOrCreatePool(symbol._expandingSymbolAnimation, _initialPoolSize);
      }
    }
    _ready = true;
  }

  public static void DestroyPools() {
    _ready = false;
    if (_pools != null) {
      for (int i = 0, count = _pools.Count; i < count; i++) {
        SymbolPool symbolPool = _pools[i];
        if (symbolPool != null) {
          symbolPool.DestroyPool();
        }
      }
    }
    _pools = null;
    FC.Debug.Log("SymbolPoolManager.DestroyPools: done!" );
  }

  public static SymbolAnimation GetFromPool(SymbolAnimation prefab) {
    return GetOrCreatePool(prefab).GetFromPool();
  }

  /// <summary>
  /// Indexes _pools by the instance's stamped pool index, so the instance must come from the pools
  /// built by the current CreatePools call.
  /// </summary>
  public static void ReturnToPool(SymbolAnimation symbolAnimation) {
    SymbolPool symbolPool = _pools[symbolAnimation._poolIndex];
    symbolPool.ReturnToPool(symbolAnimation);
  }

  private static SymbolPool GetPool(SymbolAnimation prefab) {
    for (int i = 0; i < _pools.Count; i++) {
      SymbolPool symbolPool = _pools[i];
      if (symbolPool != null && symbolPool._prefab == prefab) {
        return symbolPool;
      }
    }
    return null;
  }

  private static SymbolPool GetOrCreatePool(SymbolAnimation prefab, int initialPoolSize = 0) {
    SymbolPool symbolPool = GetPool(prefab);
    if (symbolPool == null) {
      symbolPool = new SymbolPool(_pools.Count);
      symbolPool.CreatePool(prefab, initialPoolSize);
      _pools.Add(symbolPool);
    }
    return symbolPool;
  }
}
