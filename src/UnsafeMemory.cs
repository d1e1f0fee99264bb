using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Raw memory helpers; hands on to System.Runtime.CompilerServices.Unsafe.
/// </summary>
internal static class UnsafeMemory
{
    public static int SizeOf<T>()
    {
        return Unsafe.SizeOf<T>();
    }

    public static unsafe void InitBlock(void* destination, byte value, uint byteCount)
    {
        Unsafe.InitBlockUnaligned(destination, value, byteCount);
    }

    /// <summary>
    /// True when both references point at the same place.
    /// </summary>
    public static bool cen<T>(ref T left, ref T right)
    {
        return Unsafe.AreSame(ref left, ref right);
    }
}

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
