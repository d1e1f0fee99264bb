/*
 * Extension helpers that read, write, compare and copy the items an ArraySegment covers, always by
 * indexing its Array with Offset added. CopyAndAdvance and ConcatSegments use the same Array.Copy
 * pattern to move data between segments or to join many segments into one array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public static class ArraySegmentExtensions
{
  public static T[] ToArray<T>(this ArraySegment<T> segment)
  {
    var count = segment.Count;
    var result = new T[count];
    Array.Copy(segment.Array, segment.Offset, result, 0, count);
    return result;
  }
  /// <summary>
  /// The index is not checked against Count. Only the bounds of the underlying array are enforced.
  /// </summary>
  public static T GetAt<T>(this ArraySegment<T> segment, int index)
  {
    return segment.Array[segment.Offset + index];
  }
  public static void SetAt<T>(this ArraySegment<T> segment, int index, T value)
  {
    segment.Array[segment.Offset + index] = value;
  }
  public static bool ContentEquals<T>(this ArraySegment<T> segment, ArraySegment<T> other) where T : IEquatable<T>
  {
    // Segments with different counts are unequal without comparing any items.
    return segment.Count != other.Count ? false : MemoryComparer.ItemsEqual<T>(segment, other);
  }
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void CopyTo<T>(this ArraySegment<T> segment, byte[] target, int offset)
  {
    Array.Copy(segment.Array, segment.Offset, target, offset, segment.Count);
  }
  public static bool IsFull<T>(this ArraySegment<T> segment)
  {
    // True only when the segment covers the whole array, which also means its offset is 0.
    return segment.Count == segment.Array.Length;
  }
  /// <summary>
  /// Enumerates segments twice: the first pass sums Count to size the result exactly, and the
  /// second copies each segment at a running offset, so the sequence must yield the same items both
  /// times. Example: counts 3 and 2 give a 5-byte array, with the second segment starting at index
  /// 3.
  /// </summary>
  public static byte[] ConcatSegments(IEnumerable<ArraySegment<byte>> segments)
  {
    var total = 0;
    foreach (var segment in segments)
      {total += segment.Count;}
    var result = new byte[total];
    var offset = 0;
    foreach (var segment in segments)
      {CopyTo(segment, result, offset);offset += segment.Count;}
    return result;
  }
  /// <summary>
  /// Copies as many items as both segments allow, returns that number, and moves both segments past
  /// the copied part; a segment that is used up becomes an empty segment at offset 0. Example:
  /// source count 5 and target count 3 copy 3 items, leaving target empty and source with 2 items
  /// at Offset + 3.
  /// </summary>
  public static int CopyAndAdvance<T>(ref ArraySegment<T> source, ref ArraySegment<T> target)
  {
    if (source.Count > target.Count)
    {
      var count = target.Count;
      Array.Copy(source.Array, source.Offset, target.Array, target.Offset, count);
      target = new ArraySegment<T>(target.Array, 0, 0);
      source = new ArraySegment<T>(source.Array, source.Offset + count, source.Count - count);
      return count;
    }
    else
    {
      var count = source.Count;
      Array.Copy(source.Array, source.Offset, target.Array, target.Offset, count);
      target = new ArraySegment<T>(target.Array, target.Offset + count, target.Count - count);
      source = new ArraySegment<T>(source.Array, 0, 0);
      return count;
    }
  }
}
