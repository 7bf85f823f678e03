/*
 * Extension and static helpers give lists, arrays and dictionaries functional-style operations
 * (map, filter, folds, searches), array edits that copy, string formatting, and JSON
 * round-tripping of dictionaries whose keys are not strings. Each helper walks its input by index
 * from the front, except Foldr, which walks from the back. Most build a new collection and leave
 * the input alone, but the list Add, RemoveAt and TakeLast change the list they are given and
 * return it. Parameters marked Optional become default(T) when omitted, and the search and fold
 * helpers return that value or start from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class CollectionExtensions {
	
	// List map
	public static List<B> Map<A, B>(this List<A> list, Func<A,B> f) {
		List<B> result = new List<B>();
		// The count is cached in c before the loop, a pattern the other walkers repeat, so the
		// list should not grow or shrink while f runs.
		for (int i = 0, c = list.Count; i != c; ++i) {
			result.Add(f(list[i]));
		}
		return result;
	}
	
	// Array map
	public static B[] Map<A, B>(this A[] array, Func<A,B> f) {
		int c = array.Length;
		B[] result = new B[c];
		for (int i = 0; i != c; ++i) {
			result[i] = f(array[i]);
		}
		return result;
	}
	
	// List mapToArray
	public static B[] MapArr<A, B>(this List<A> list, Func<A,B> f) {
		int c = list.Count;
		B[] result = new B[c];
		for (int i = 0; i != c; ++i) {
			result[i] = f(list[i]);
		}
		return result;
	}

	// List for each
	public static void Map<A>(this List<A> list, Action<A> f) {
		for (int i = 0, c = list.Count; i != c; ++i) {
			f(list[i]);
		}
	}
	
	// Array for each
	public static void Map<A>(this A[] list, Action<A> f) {
		for (int i = 0, c = list.Length; i != c; ++i) {
			f(list[i]);
		}
	}
	
	public static List<T> Filter<T>(this List<T> list, Predicate<T> predicate) {
		List<T> filtered = new List<T>();
		for (int i = 0, c = list.Count; i != c; ++i) {
			T item = list[i];
			if (predicate(item)) {
				filtered.Add(item);
			}
		}
		return filtered;
	}
	
	public static bool IsAny<T>(this List<T> list, Predicate<T> predicate) {
		for (int i = 0, c = list.Count; i != c; ++i) {
			if (predicate(list[i])) {
				return true;								
			}
		}
		return false;
	}

	public static bool IsAny<T>(this T[] list, Predicate<T> predicate) {
		for (int i = 0, c = list.Length; i != c; ++i) {
			if (predicate(list[i])) {
				return true;								
			}
		}
		return false;
	}
	
	public static bool All<T>(this List<T> list, Predicate<T> predicate) {
		for (int i = 0, c = list.Count; i != c; ++i) {
			if (!predicate(list[i])) {
				return false;								
			}
		}
		return true;
	}
	
	public static bool All<T>(this T[] list, Predicate<T> predicate) {
		for (int i = 0, c = list.Length; i != c; ++i) {
			if (!predicate(list[i])) {
				return false;								
			}
		}
		return true;
	}
	
	/// <summary>
	/// Returns the first match in index order, or def if nothing matches, so a match equal to def
	/// can't be told apart from no match.
	/// </summary>
	public static T First<T>(this T[] arr, Predicate<T> predicate, [Optional] T def) {
		for (int i=0, c=arr.Length; i!=c; ++i) {
			if (predicate(arr[i])) {
				return arr[i];
			}
		}
		return def;
	}
	
	public static T First<T>(this List<T> list, Predicate<T> predicate, [Optional] T def) {
		for (int i=0, c=list.Count; i!=c; ++i) {
			if (predicate(list[i])) {
				return list[i];
			}
		}
		return def;
	}
	
	public static List<A> Intercalate<A>(this List<A> list, A sep) {
		List<A> res = new List<A>();
		for (int i=0, c=list.Count; i != c; ++i) {
			res.Add(list[i]);
			// The separator is skipped after the last item, so [a, b, c] gives [a, sep, b, sep,
			// c]; an empty list gives an empty list, and a single item comes back alone.
			if (i != c-1) {
				res.Add(sep);
			}
		}
		return res;
	}
	
	/// <summary>
	/// Left fold: result starts at zero and each item is combined on the right, so [1, 2, 3] with +
	/// and zero 0 gives ((0+1)+2)+3 = 6; an empty list returns zero.
	/// </summary>
	public static A Concat<A>(this List<A> list, Func<A, A, A> concat, [Optional] A zero) {
		A result = zero;
		for (int i=0, c=list.Count; i != c; ++i) {
			result = concat(result, list[i]);
		}
		return result;
	}
	
	public static B Foldr<A, B>(this List<A> list, Func<A, B, B> append, [Optional] B zero) {
		B result = zero;
		// Walks backwards so the first item ends up outermost: [1, 2, 3] gives append(1, append(2,
		// append(3, zero))).
		for (int i=list.Count-1; i >= 0; --i) {
			result = append(list[i], result);
		}
		return result;
	}

	/// <summary>
	/// Each item of b is looked up with List.Contains, so an empty b is always contained, and
	/// duplicates in b need only one match in a.
	/// </summary>
	public static bool ContainsAll<A>(this List<A> a, List<A> b) {
		for (int i=0, c=b.Count; i != c; ++i) {
			if (!a.Contains(b[i])) {
				return false;
			}
		}
		return true;
	}
	
	public static bool ContainsAll<A>(this A[] a, A[] b) {
		for (int i=0, c=b.Length; i != c; ++i) {
			// An empty a can't hold any item of a non-empty b; an empty b skips the loop and
			// yields true.
			if (a.Length == 0) {
				return false;
			}
			// Breaks on the first element equal to b[i]; reaching the last index of a without one
			// means b[i] is absent and the whole check fails.
			for (int j=0, d=a.Length; j != d; ++j) {
				if(a[j].Equals(b[i])) {
					break;
				}
				else if(j == d - 1) {
					return false;
				}
			}
		}
		return true;
	}
	
	public static string ToFancyString<T>(this List<T> list, string separator, string br1="[", string br2="]") {
		// Each element's ToString is joined with separator and wrapped in br1 and br2, so [1, 2]
		// with ", " gives "[1, 2]".
		return string.Format("{0}{1}{2}", br1, string.Join(separator, list.MapArr(x => x.ToString())), br2);
	}
	
	public static string ToFancyString<T>(this T[] array, string separator, string br1="[", string br2="]") {
		return string.Format("{0}{1}{2}", br1, string.Join(separator, array.Map(x => x.ToString())), br2);
	}
	
	// List extensions
	
	public static List<T> Add<T>(this List<T> list, T item) {
		list.Add(item);
		return list;
	}
	
	public static T[] Add<T>(this T[] array, T item) {
		// Copies the array into a new list, appends, and converts back, so the result is a new
		// array one longer and the original is untouched.
		return Add(new List<T>(array), item).ToArray();
	}
	
	public static List<T> RemoveAt<T>(List<T> list, int index) {
		list.RemoveAt(index);
		return list;
	}
	
	public static T[] RemoveAt<T>(T[] source, int index) {
		// Builds an array one shorter, copies the part before index, then copies the part after it
		// shifted down by one; for length 5 and index 2, items 0–1 go to 0–1 and items 3–4 go to
		// 2–3.
		T[] dest = new T[source.Length - 1];
		if (index > 0) {
			Array.Copy(source, 0, dest, 0, index);
		}
		if (index < source.Length - 1) {
			Array.Copy(source, index + 1, dest, index, source.Length - index - 1);
		}
		return dest;
	}

	public static int Count<T>(this List<T> list) {
		return list.Count;
	}

	public static int Count<T>(this T[] arr) {
		return arr.Length;
	}

	public static List<T> NullSafe<T>(this List<T> list) {
		return (list == null)? new List<T>() : list;
	}

	public static T[] NullSafe<T>(this T[] array) {
		return (array == null)? new T[0] : array;
	}
	
	public static List<T> TakeLast<T>(this List<T> list, int n) {
		// Removes from the front of the given list itself, keeping only its last n items; n must
		// not exceed Count.
		list.RemoveRange(0, list.Count - n);
		return list;
	}
	
	public static T[] TakeLast<T>(this T[] arr, int n) {
		T[] res = new T[n];
		// Copies the final n items into a new array, so for length 5 and n 2 the copy starts at
		// index 3.
		Array.Copy(arr, arr.Length-n, res, 0, n);
		return res;
	}
	
	public static List<T> ToList<T>(this T[,] arr) {
		List<T> result = new List<T>();
		// foreach over a two-dimensional array visits it row by row with the last index fastest,
		// so [[a, b], [c, d]] becomes [a, b, c, d].
		foreach (T c2 in arr) {
			result.Add(c2);
		}
		return result;
	}
	
	// Dictionary extensions
	
	public static TKey GetAnyKeyOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dic, [Optional] TKey def) {
		var enumerator = dic.Keys.GetEnumerator();
		// Takes whichever key the dictionary enumerates first, or def when it is empty.
		return (enumerator.MoveNext()) ? enumerator.Current : def;
	}
	
	public static TKey GetAnyKey<TKey, TValue>(this Dictionary<TKey, TValue> dic) {
		var enumerator = dic.Keys.GetEnumerator();
		// The result of MoveNext is not checked, so only a non-empty dictionary yields a real key.
		enumerator.MoveNext();
		return enumerator.Current;
	}
	
	// JSON serialization helpers
	
	public static string DictToJSON<A, B>(Dictionary<A, B> dictionary) {
		Dictionary<string, B> nested = new Dictionary<string, B>();
		
		foreach (KeyValuePair<A, B> kvp in dictionary) {
			// Keys become their ToString text so the JSON object has string property names; keys
			// with equal text collapse into one entry, and the last one enumerated wins.
			nested[kvp.Key.ToString()] = kvp.Value;
		}
		
		return JsonFx.Json.JsonWriter.Serialize(nested);
	}
	
	public static Dictionary<A, B> JSONToDict<A, B>(string json, Func<string, A> read) {
		Dictionary<string, B> obj = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, B>>(json);
		Dictionary<A, B> dictionary = new Dictionary<A, B>();
		
		foreach (KeyValuePair<string, B> e in obj) {
			// read turns each property name back into a key, reversing the ToString used by
			// DictToJSON; if two names map to the same key, the later one overwrites.
			A k = read(e.Key);
			dictionary[k] = e.Value;
		}
		
		return dictionary;
	}
	
	public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, [Optional] TValue def) {
		TValue val;
		return (dict.TryGetValue(key, out val)) ? val : def;
	}
	
	public static T SafeGet<T>(this Dictionary<string, object> dict, string key) where T : class {
		object val;
		// Returns null both when the key is missing and when its value is not a T.
		return (dict.TryGetValue(key, out val)) ? val as T : null;
	}
	
	public static void SafeSet<T>(this Dictionary<string, T> dict, string key, T val) {
		// Adds the key if it is new, otherwise replaces its value.
		if (dict.ContainsKey(key)) {
			dict[key] = val;
		} else {
			dict.Add(key, val);
		}
	}
}
