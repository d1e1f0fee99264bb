/*
 * Wraps a MemoryBuffer<T> as a growable list of unmanaged values whose live elements run from
 * Buffer.offset to Buffer.end, with indexes relative to offset. Append, Advance and CopyFrom call
 * EnsureCapacity before moving end. EnsureCapacity compacts the byte storage or rents larger
 * storage from BucketArrayPool, leaving the live elements starting at zero. When disposeOld is
 * true, storage replaced by growth is disposed.
 */
using System;

public sealed partial class PooledList<T> : IIndexedBuffer<T>, IDisposable where T : unmanaged
{
    public MemoryBuffer<T> Buffer;

    public PooledList(MemoryBuffer<T> buffer)
    {
        Buffer = buffer;
    }

    public PooledList(int capacity)
    {
        Buffer = new MemoryBuffer<T>(capacity);
    }

    public static PooledList<T> Create(int capacity)
    {
        return new PooledList<T>(MemoryBuffer<T>.Create(capacity));
    }

    /// <summary>
    /// The slot is written at end minus offset, its list-relative index. For example, with offset 0
    /// and end 5 after EnsureCapacity, the value goes to index 5 and end becomes 6.
    /// </summary>
    public void Append(T value, bool disposeOld)
    {
        EnsureCapacity(Length() + 1, disposeOld);
        var index = Buffer.end;
        Buffer.end = index + 1;
        SetAt(index - Buffer.offset, value);
    }

    /// <summary>
    /// Reserves count more elements by moving end, without writing them.
    /// </summary>
    public void Advance(int count, bool disposeOld)
    {
        EnsureCapacity(Buffer.Length() + count, disposeOld);
        Buffer.end += count;
    }

    public void ResetCursor(int position)
    {
        Buffer.end = Buffer.offset + position;
    }

    public void EnsureCapacity(int capacity, bool disposeOld)
    {
        // With no storage yet, a fresh buffer for capacity elements is created and nothing is
        // copied.
        if (Buffer.buffer == null)
        {
            Buffer = MemoryBuffer<T>.Create(capacity);
            return;
        }

        var count = Buffer.GetCapacity();
        if (capacity > count)
        {
            var length = Length();
            if (capacity <= Buffer.Length())
            {
                using (var pinned = new PinnedHolder<TypedBuffer<T>>(Buffer))
                {
                    var data = pinned.Value.Data;
                    Array.Copy(data, Buffer.offset * TypeInfo<T>.Size, data, 0, length * TypeInfo<T>.Size);
                }
            }
            else
            {
                // Grows to at least double the current count, e.g. count 8 and capacity 9 rent 16
                // elements, each TypeInfo<T>.Size bytes.
                var rented = BucketArrayPool<byte>.Rent(Math.Max(capacity, count << 1) * TypeInfo<T>.Size);
                using (var pinned = new PinnedHolder<TypedBuffer<T>>(Buffer))
                {
                    var data = pinned.Value.Data;
                    Array.Copy(data, Buffer.offset * TypeInfo<T>.Size, rented, 0, length * TypeInfo<T>.Size);
                }
                if (disposeOld)
                {
                    Buffer.buffer.Dispose();
                }
                Buffer.buffer = ByteBuffer.Wrap(rented);
            }
            // Both branches leave the live elements at byte 0, so offset resets to 0 and end to
            // the old length.
            Buffer.offset = 0;
            Buffer.end = length;
        }
    }

    public void Rewind(Buffers.BufferOptions options)
    {
        // Default options drop the whole buffer; any other value keeps the storage and empties the
        // list by moving end back to offset.
        if (options == default(Buffers.BufferOptions))
        {
            Buffer = default;
            return;
        }
        Buffer.end = Buffer.offset;
    }

    public int Length()
    {
        return Buffer.Length();
    }

    public T GetAt(int index)
    {
        return Buffer.GetAt(index);
    }

    public void SetAt(int index, T value)
    {
        Buffer.SetAt(index, value);
    }

    /// <summary>
    /// Replaces the contents by a copy of data's elements.
    /// </summary>
    public void CopyFrom(TypedBuffer<T> data, bool disposeOld)
    {
        // Resetting first makes Length 0, so a regrow inside EnsureCapacity copies no old
        // elements.
        ResetCursor(0);
        EnsureCapacity(data.Length, disposeOld);
        // Offsets and counts are in bytes; for example, with a 4-byte T and data.Offset 3, copying
        // starts at byte 12.
        Array.Copy(data.Data, data.Offset * TypeInfo<T>.Size, Buffer.buffer.GetData(), Buffer.offset * TypeInfo<T>.Size, data.Length * TypeInfo<T>.Size);
        Buffer.end = Buffer.offset + data.Length;
    }

    public void CopyFrom(MemoryBuffer<T> source, bool disposeOld)
    {
        // The source stays pinned only while the copy runs.
        using (var pinned = new PinnedHolder<TypedBuffer<T>>(source))
        {
            CopyFrom(pinned.Value, disposeOld);
        }
    }

    public void Dispose()
    {
        Buffer.buffer.Dispose();
    }
}
