/*
 * Opens a CacheValue into its backing source (array, string or BufferSourceBase) and reads or
 * writes structs as raw bytes. The index and count from GetSource carry flags in their top bits. A
 * negative index means a BufferSourceBase source, and AsMemory sets the top bit of count. Callers
 * mask both with int.MaxValue before using them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal static class SegmentHelpers
{
    public static bool TryGetSegment<T>(CacheValue<T> @this, out ArraySegment<T> arraySegment)
    {
        var source = @this.GetSource(out var index, out var count);

        if (index < 0)
        {
            if (((BufferSourceBase<T>)source).TryGetSegment(out var segment))
            {
                // The low 31 bits of index are an offset into the manager's segment; e.g. index
                // int.MinValue | 3 with segment offset 10 gives offset 13.
                arraySegment = new ArraySegment<T>(segment.Array, segment.Offset + (index & int.MaxValue), count);

                return true;
            }
        }
        else if (source is T[] array)
        {
            // Masking drops the flag bit; e.g. int.MinValue | 5 becomes 5.
            arraySegment = new ArraySegment<T>(array, index, count & int.MaxValue);

            return true;
        }

        // An empty value from any source still yields a segment over a shared empty array.
        if ((count & int.MaxValue) == 0)
        {
            arraySegment = new ArraySegment<T>(ArrayHelpers.TypeCache<T>.EmptyArray);

            return true;
        }

        arraySegment = default;

        return false;
    }

    public static bool TryGetManager<T, TManager>(CacheValue<T> @this, out TManager manager)
        where TManager : BufferSourceBase<T>
    {
        return (manager = @this.GetSource(out _, out _) as TManager) != null;
    }

    public static bool TryGetManagerSegment<T, TManager>(CacheValue<T> @this, out TManager manager, out int index, out int count)
        where TManager : BufferSourceBase<T>
    {
        manager = @this.GetSource(out index, out count) as TManager;

        // Only index is masked; count comes back as GetSource gave it.
        index &= int.MaxValue;

        if (manager == null)
        {
            index = 0;
            count = 0;

            return false;
        }

        return true;
    }

    public static IEnumerable<T> ToEnumerable<T>(CacheValue<T> @this)
    {
        for (var index = 0; index < @this.Length(); index++)
        {
            yield return @this.AsSpan()[index];
        }
    }

    public static bool TryGetString(CacheValue<char> memory, out string text, out int index, out int count)
    {
        if (memory.GetSource(out index, out count) is string value)
        {
            text = value;

            return true;
        }

        text = null;
        index = 0;
        count = 0;

        return false;
    }

    /// <summary>
    /// Reads a T from the first bytes of source in machine order; false when source is too short.
    /// </summary>
    public static bool TryRead<T>(SpanView<byte> source, out T value) where T : struct
    {
        if (Unsafe.SizeOf<T>() > source.GetLength())
        {
            value = default(T);

            return false;
        }

        // The read is unaligned, so source may start at any byte.
        value = Unsafe.ReadUnaligned<T>(ref source.GetFirstRef());

        return true;
    }

    public static void Write<T>(ArraySpan<byte> destination, ref T value) where T : struct
    {
        if (!TryWrite(destination, ref value))
        {
            ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.length);
        }
    }

    public static bool TryWrite<T>(ArraySpan<byte> destination, ref T value) where T : struct
    {
        // Only the first SizeOf<T> bytes are written; any later bytes in destination are left as
        // they were.
        if (Unsafe.SizeOf<T>() > destination.Length())
        {
            return false;
        }

        Unsafe.WriteUnaligned(ref destination.GetFirstRef(), value);

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static BufferCursor<T> AsMemory<T>(T[] array, int index, int count)
    {
        if (array == null)
        {
            // A null array is accepted only with index 0 and count 0, and gives the default
            // cursor.
            if (index != 0 || count != 0)
            {
                ThrowHelper.ThrowArgumentOutOfRange();
            }

            return default(BufferCursor<T>);
        }

        // For reference element types, rejects an array whose runtime type is a derived array
        // type, e.g. a string[] passed as object[].
        if (default(T) == null && array.GetType() != typeof(T[]))
        {
            ThrowHelper.ThrowArrayTypeMismatch();
        }

        // The uint casts make negative values fail the same compares, and comparing count with
        // Length - index avoids overflow; e.g. Length 10, index 4, count 7 fails because 7 > 6.
        if ((uint)index > (uint)array.Length || (uint)count > (uint)(array.Length - index))
        {
            ThrowHelper.ThrowArgumentOutOfRange();
        }

        // Sets the top bit of count, which TryGetSegment masks off.
        return new BufferCursor<T>(array, index, count | int.MinValue);
    }
}
