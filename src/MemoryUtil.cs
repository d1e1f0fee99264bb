using System;

internal static class MemoryUtil
{
    /// <summary>
    /// Copies byteCount bytes from source to destination; overlapping blocks are copied safely.
    /// </summary>
    public static unsafe void CopyMemory(void* destination, void* source, long byteCount)
    {
        Buffer.MemoryCopy(source, destination, byteCount, byteCount);
    }
}

internal static class MemoryComparer
{
    /// <summary>
    /// Item-by-item equality of two segments of the same count.
    /// </summary>
    public static bool ItemsEqual<T>(ArraySegment<T> left, ArraySegment<T> right) where T : IEquatable<T>
    {
        for (int i = 0; i < left.Count; i++)
        {
            if (!left.Array[left.Offset + i].Equals(right.Array[right.Offset + i]))
            {
                return false;
            }
        }
        return true;
    }
}
