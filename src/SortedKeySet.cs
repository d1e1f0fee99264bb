/*
 * Keeps a set of T in sorted order, stored as the keys of a SortedDictionary whose bool values are
 * never read. Add goes through the indexer, so adding a duplicate just overwrites its entry
 * instead of throwing, and enumeration yields the keys in order.
 */
using System.Collections.Generic;

public sealed class SortedKeySet<T> : SortedDictionary<T, bool>, ICollection<T>, IConsumer<SortedKeySet<T>>
{
    public void AddRange(IEnumerable<T> collection)
    {
        foreach (var item in collection)
            this.Add(item);
    }

    public void Add(T item)
    {
        this[item] = false;
    }

    public bool Contains(T item)
    {
        return ContainsKey(item);
    }

    /// <summary>
    /// Casts to the base type so foreach yields key-value pairs rather than using the new key
    /// enumerator; the array needs room for every key from arrayIndex on.
    /// </summary>
    public void CopyTo(T[] array, int arrayIndex)
    {
        foreach (var item in (SortedDictionary<T, bool>)this)
            array[arrayIndex++] = item.Key;
    }

    public new System.Collections.Generic.IEnumerator<T> GetEnumerator() => this.Keys.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.Keys.GetEnumerator();

    public bool IsReadOnly => false;

    public void Consume(SortedKeySet<T> other)
    {
        this.Clear();
        foreach (var value in other)
            this.Add(value);
    }
}
