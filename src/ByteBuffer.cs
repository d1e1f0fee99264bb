using System;

/// <summary>
/// Shared byte storage of MemoryBuffer and PooledList. Its array comes from BucketArrayPool&lt;byte&gt;
/// and goes back there on Dispose; every MemoryBuffer copy over it shares it.
/// </summary>
public sealed class ByteBuffer : IDisposable
{
    private byte[] data;

    private ByteBuffer(byte[] data)
    {
        this.data = data;
    }

    /// <summary>
    /// A new buffer of byteCount bytes, meant to hold elements of T.
    /// </summary>
    public static ByteBuffer Allocate<T>(int byteCount)
    {
        return new ByteBuffer(BucketArrayPool<byte>.Rent(byteCount));
    }

    public static ByteBuffer Wrap(byte[] data)
    {
        return new ByteBuffer(data);
    }

    /// <summary>
    /// Size in bytes; 0 after Dispose.
    /// </summary>
    public int Length()
    {
        return data == null ? 0 : data.Length;
    }

    public byte[] GetData()
    {
        return data;
    }

    public void SetData(byte[] data)
    {
        this.data = data;
    }

    public void Dispose()
    {
        byte[] current = data;
        if (current != null)
        {
            data = null;
            BucketArrayPool<byte>.Return(current);
        }
    }
}
