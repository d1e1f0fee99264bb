using System;

/// <summary>
/// Writable memory over an array or a BufferSourceBase. A set high bit of the index marks a
/// manager source; a set high bit of the count is a flag that Length() leaves out.
/// </summary>
public readonly struct BufferCursor<T>
{
    internal readonly object source;

    internal readonly int index;

    internal readonly int count;

    public BufferCursor(T[] array)
    {
        source = array;
        index = 0;
        count = array == null ? 0 : array.Length;
    }

    internal BufferCursor(object source, int index, int count)
    {
        this.source = source;
        this.index = index;
        this.count = count;
    }

    internal BufferCursor(BufferSourceBase<T> manager, int length)
        : this(manager, 0, length)
    {
    }

    internal BufferCursor(BufferSourceBase<T> manager, int start, int length)
    {
        if (start < 0 || length < 0)
        {
            ThrowHelper.ThrowArgumentOutOfRange();
        }
        source = manager;
        index = start | int.MinValue;
        count = length;
    }

    public int Length()
    {
        return count & int.MaxValue;
    }

    public static implicit operator CacheValue<T>(BufferCursor<T> memory)
    {
        return new CacheValue<T>(memory.source, memory.index, memory.count);
    }
}

/// <summary>
/// Read-only memory over an array, a string or a BufferSourceBase, flagged as in BufferCursor.
/// </summary>
public readonly struct CacheValue<T>
{
    private readonly object source;

    private readonly int index;

    private readonly int count;

    internal CacheValue(object source, int index, int count)
    {
        this.source = source;
        this.index = index;
        this.count = count;
    }

    public int Length()
    {
        return count & int.MaxValue;
    }

    /// <summary>
    /// The source object with the raw index and count, flags included.
    /// </summary>
    internal object GetSource(out int index, out int count)
    {
        index = this.index;
        count = this.count;
        return source;
    }

    /// <summary>
    /// The elements as a span; a manager source is asked for its buffer.
    /// </summary>
    public SpanView<T> AsSpan()
    {
        if (source == null)
        {
            return default;
        }
        if (index < 0)
        {
            SpanView<T> buffer = ((BufferSourceBase<T>)source).CreateBuffer();
            return buffer.Slice(index & int.MaxValue, Length());
        }
        return new SpanView<T>((T[])source, index, Length());
    }

    /// <summary>
    /// Same source and flags, narrowed to start..start+length (not checked here).
    /// </summary>
    internal CacheValue<T> Slice(int start, int length)
    {
        return new CacheValue<T>(source, index + start, (count & int.MinValue) | length);
    }
}

/// <summary>
/// A pinned address handed out by BufferSourceBase.Get.
/// </summary>
public unsafe struct PinnedBuffer
{
    public void* Pointer;

    public PinnedBuffer(void* pointer)
    {
        Pointer = pointer;
    }
}
