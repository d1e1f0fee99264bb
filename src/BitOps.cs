/// <summary>
/// Bucket sizes of ArrayPool: bucket i holds arrays of 16 &lt;&lt; i elements.
/// </summary>
internal static class BitOps
{
    /// <summary>
    /// Index of the smallest bucket whose arrays hold length elements: 1..16 give 0, 17..32 give 1.
    /// </summary>
    internal static int BucketIndexFor(int length)
    {
        uint value = (uint)(length - 1) | 15u;
        int log2 = 0;
        while ((value >>= 1) != 0)
        {
            log2++;
        }
        return log2 - 3;
    }

    /// <summary>
    /// Array length of bucket index, the inverse of BucketIndexFor.
    /// </summary>
    internal static int BucketArrayLength(int index)
    {
        return 16 << index;
    }
}
