using System;

/// <summary>
/// Byte-wise comparison of typed buffers, whatever their element types.
/// </summary>
internal static class BufferComparer
{
    public static unsafe bool BytesEqual<T, V>(TypedBuffer<T> left, TypedBuffer<V> right) where T : unmanaged where V : unmanaged
    {
        fixed (byte* l = left.Data, r = right.Data)
        {
            return Span(left, l).ContentEquals(Span(right, r));
        }
    }

    public static unsafe bool SpanEqual<T>(TypedBuffer<T> left, NativeSpan<T> right) where T : unmanaged
    {
        fixed (byte* l = left.Data)
        {
            return Span(left, l).ContentEquals(right);
        }
    }

    private static unsafe NativeSpan<T> Span<T>(TypedBuffer<T> buffer, byte* data) where T : unmanaged
    {
        return new NativeSpan<T>((T*)data + buffer.Offset, buffer.Length);
    }
}

/// <summary>
/// Takes a holder's data out for the duration of a using block and puts it back on Dispose.
/// </summary>
public struct PinnedHolder<T> : IDisposable
{
    private readonly IDataHolder<T> holder;

    public T Value;

    public PinnedHolder(IDataHolder<T> holder)
    {
        this.holder = holder;
        Value = holder.GetData();
    }

    public void Dispose()
    {
        holder.SetData(Value);
    }
}
