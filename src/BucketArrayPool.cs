/// <summary>Static pool of arrays, bucketed by size</summary>
public static class BucketArrayPool<T>
{
    /// <summary>
    /// poolMax holds the limit that Trim sets for each of the 27 buckets.
    /// </summary>
    private static readonly ResizableList<T[]>[] pools;
    private static readonly int[] poolMax;
    static BucketArrayPool()
    {
        pools = new ResizableList<T[]>[27];
        poolMax = new int[27];
        for (var r = 0; r < pools.Length; r++) pools[r] = new ResizableList<T[]>();
    }

    public static T[] Rent(int capacity)
    {
        return new T[capacity];
    }

    #region Default method. May clear.
    public static void Return(T[] buffer) => Return(buffer, false);

    public static void Return(T[] buffer, bool clearBuffer)
    {
        if (clearBuffer) new ArraySpan<T>(buffer).Clear();
    }
    #endregion

    public static void Trim(ulong totalSize)
    {
        // Finds the first exponent from 4 upward where (exponent - 3) * 2^exponent is not below
        // totalSize; for 100 the products are 16, 64, then 192, so exponent is 6 and low is 1.
        var exponent = 3;
        do
        {
            exponent++;
        } while ((ulong)((exponent - 3) * (1L << exponent)) < totalSize);

        var low = exponent - 5;
        // Reset the pools above the lowest one kept
        var size = 1;
        // Buckets above low are emptied under their own lock and get a limit of zero; a totalSize
        // of 0 gives low -1, which empties every bucket.
        for (var over = low + 1; over < pools.Length; over++)
        {
            lock (pools[over])
            {
                poolMax[over] = 0;
                pools[over].Clear(Buffers.BufferOptions.Release);
            }
        }

        // Give the remaining pools doubling capacities, from the lowest kept one down
        for (var index = low; index >= 0; )
        {
            var pool = pools[index];
            lock (pool)
            {
                poolMax[index--] = size;
                pool.TruncateTo(size);
            }
            size <<= 1;
        }
    }
}
