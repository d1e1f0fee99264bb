/*
 * Generic dictionary helpers: get-or-add, pairwise equality by enumeration order, and a bracket
 * lookup over ordered keys.
 */
using System;
using System.Collections.Generic;

public static class DictionaryExtensions
{
	/// <summary>
	/// Does two lookups on a hit; on a miss it stores a fresh V and returns it.
	/// </summary>
	public static V GetOrCreate<K, V>(this IDictionary<K, V> dict, K key)
		where V : new()
	{
		if (dict.ContainsKey(key))
		{
			return dict[key];
		}

		V result = new V();
		dict[key] = result;
		return result;
	}

	/// <summary>
	/// Entries are compared pair by pair in enumeration order, so equal contents listed in a
	/// different order compare unequal.
	/// </summary>
	public static bool DictionaryEquals<K, V>(this IDictionary<K, V> left, IDictionary<K, V> right)
		where K : IComparable<K>
		where V : IEquatable<V>
	{
		IEnumerator<KeyValuePair<K, V>> li = left.GetEnumerator();
		IEnumerator<KeyValuePair<K, V>> ri = right.GetEnumerator();
		while (li.MoveNext())
		{
			if (!ri.MoveNext())
			{
				return false;
			}

			KeyValuePair<K, V> lc = li.Current,
				rc = ri.Current;
			if (lc.Key.CompareTo(rc.Key) != 0)
			{
				return false;
			}
			if (!lc.Value.Equals(rc.Value))
			{
				return false;
			}
			continue;
		}
		// Equal only if right also has no entries left.
		return !ri.MoveNext();
	}

	/// <summary>
	/// Meant for ascending-ordered enumeration. With keys 10, 20, 30: a key of 5 gives [10], 20
	/// gives [20], 25 gives [20, 30] and 35 gives [30]. An empty source gives null.
	/// </summary>
	public static KeyValuePair<K, V>[] NearestEntries<K, V>(this IDictionary<K, V> src, K key)
		where K : IComparable<K>
	{
		IEnumerator<KeyValuePair<K, V>> e = src.GetEnumerator();
		if (!e.MoveNext())
		{
			return null;
		}

		KeyValuePair<K, V> p = e.Current;
		if (key.CompareTo(p.Key) <= 0)
		{
			return new KeyValuePair<K, V>[1] { p };
		}

		while (e.MoveNext())
		{
			KeyValuePair<K, V> x = e.Current;
			int r = key.CompareTo(x.Key);
			if (r == 0)
			{
				return new KeyValuePair<K, V>[1] { x };
			}
			if (r < 0)
			{
				return new KeyValuePair<K, V>[2] { p, x };
			}

			p = x;
		}
		return new KeyValuePair<K, V>[1] { p };
	}
}
