using System;
using System.Diagnostics.Tracing;
using System.Threading;




internal sealed class ArrayPool<T> : ArrayPoolBase<T>
{
    private static T[] emptyArray;
    private readonly ArrayPool<T>.Bucket[] buckets;

    // The shared pool keeps arrays of up to 1024 * 1024 elements, 50 of each length.
    private const int DefaultMaxArrayLength = 1024 * 1024;
    private const int DefaultMaxArraysPerBucket = 50;

    internal ArrayPool() : this(DefaultMaxArrayLength, DefaultMaxArraysPerBucket)
    {
    }

    internal ArrayPool(int maxArrayLength, int arraysPerBucket)
    {
        if (maxArrayLength <= 0) throw new ArgumentOutOfRangeException(StringResolver.ResolveString(-852702901));
        if (arraysPerBucket <= 0) throw new ArgumentOutOfRangeException(StringResolver.ResolveString(-852702882));

        // Lengths above 2^30 are capped there and lengths below 16 are raised to 16, so any
        // positive value is accepted.
        if (maxArrayLength > 1024 * 1024 * 1024) // Don't allow buckets for arrays longer than 2^30 elements.
            maxArrayLength = 1024 * 1024 * 1024;
        else if (maxArrayLength < 16)
            maxArrayLength = 16; // Too small buffers should be allocated as minimum size.
        
        // The hash code only tags this pool in diagnostic events and need not be unique.
        int poolId = this.GetId();
        int maxBucketIndex = BitOps.BucketIndexFor(maxArrayLength);
        ArrayPool<T>.Bucket[] bucketArray = new ArrayPool<T>.Bucket[maxBucketIndex + 1];
        for (int index = 0; index < bucketArray.Length; index++)
            bucketArray[index] = new ArrayPool<T>.Bucket(BitOps.BucketArrayLength(index), arraysPerBucket, poolId);
        
        this.buckets = bucketArray;
    }

    private int GetId()
    {
        return this.GetHashCode();
    }

    public override T[] Rent(int minimumLength)
    {
        if (minimumLength < 0) throw new ArgumentOutOfRangeException(StringResolver.ResolveString(-852702895));
        // All zero-length requests share one lazily created empty array, and Return ignores
        // zero-length arrays.
        if (minimumLength == 0) return ArrayPool<T>.emptyArray ?? (ArrayPool<T>.emptyArray = new T[0]);

        ArrayPoolEventSource events = ArrayPoolEventSource.Instance;
        T[] buffer = null;

        int bucketIndex = BitOps.BucketIndexFor(minimumLength);
        // A request whose bucket index is past the last bucket is never pooled.
        if (bucketIndex < this.buckets.Length) {
            int index = bucketIndex;
            do
            {
                // Look at the current bank and try to claim a page from there.
                buffer = this.buckets[index].Rent();
                if (buffer != null) {
                    if (events.IsEnabled()) events.LogBufferRented(
                        buffer.GetHashCode(),
                        buffer.Length, 
                        this.GetId(),
                        this.buckets[index].BucketId());
                    return buffer;
                }

                // Unable to claim anything. Go further and look at the next bank with larger units.
            }
            while (++index < this.buckets.Length && index != bucketIndex + 2); // Look at no more than two banks.

            // All banks which contain potentially enough buffers are busy.
            // Allocate a new one just and return it.
            // This buffer will be stored on return and shared with other threads to be used later.
            buffer = new T[this.buckets[bucketIndex].arrayLength];
        }
        else
        {
            // Allocate it without pooling for large buffers.
            // On the call to Return() it will be just abandoned because there are not bucket for it.
            buffer = new T[minimumLength];
        }

        if (events.IsEnabled())
        {
            int bufferId = buffer.GetHashCode();
            // A bucket id of -1 marks a buffer in events that was not taken from a bucket.
            int bucketId = -1;
            events.LogBufferRented(bufferId, buffer.Length, this.GetId(), bucketId);
            // OverMaximumSize buffers are never kept. PoolExhausted buffers have their bucket's
            // length, so Return can store them.
            events.LogBufferAllocated(bufferId, buffer.Length, this.GetId(), bucketId, bucketIndex >= this.buckets.Length ? ArrayPoolEventSource.PoolEventPayload.OverMaximumSize : ArrayPoolEventSource.PoolEventPayload.PoolExhausted); // Create new buffer.
        }

        return buffer;
    }

    public override void Return(T[] array, bool clearArray = false)
    {
        if (array == null) throw new ArgumentNullException(StringResolver.ResolveString(-852702940));
        if (array.Length == 0) return; // If this is a request for the empty array, just return because all requests for the empty arrays are returned with the same pre-allocated object.

        // The bucket is chosen from the length alone. If the length differs from that bucket's
        // arrayLength, Bucket.Return throws.
        int bucketIndex = BitOps.BucketIndexFor(array.Length);
        if (bucketIndex < this.buckets.Length)
        {
            // Clearing only happens for arrays that are about to be pooled.
            if (clearArray) Array.Clear(array, 0, array.Length); // Requested to clear out all items before putting it back to cache.
            this.buckets[bucketIndex].Return(array); // It is enough to look at bucketIndex to decide into which bucket the array have to be put.
        }

        // Otherwise the array was allocated without pooling and it will be just abandoned.

        ArrayPoolEventSource events = ArrayPoolEventSource.Instance;
        // This event is logged for every non-empty return, whether or not the array was kept.
        if (events.IsEnabled()) events.LogBufferReturned(array.GetHashCode(), array.Length, this.GetId());
    }

    /// <summary>
    /// A fixed stack of arrays that all have one length. index counts the slots handed out. For
    /// example, with two slots: Rent, Rent leaves index at 2, so a third Rent gets null; one Return
    /// then fills slot 1 and index drops to 1.
    /// </summary>
    private sealed class Bucket
    {
        internal readonly int arrayLength;
        private readonly T[][] buffers;
        private readonly int poolId;
        private SpinLock spinLock;
        private int index;

        internal Bucket(int elementCount, int bufferCount, int poolId)
        {
            // SpinLock thread-owner tracking is enabled only while a debugger is attached.
            this.spinLock = new SpinLock(System.Diagnostics.Debugger.IsAttached);
            this.buffers = new T[bufferCount][];
            this.arrayLength = elementCount;
            this.poolId = poolId; // Identifies the owning pool in diagnostics.
        }

        internal int BucketId()
        {
            return this.GetHashCode();
        }

        internal T[] Rent()
        {
            T[] buffer;
            T[][] bufferSlots = this.buffers;
            buffer = null;
            
            // A spin-lock is used because the lock period will be short.
            bool allocateBuffer;
            bool lockTaken = false;
            allocateBuffer = false;
            try
            {
                this.spinLock.Enter(ref lockTaken);
                // When every slot is handed out, null tells the pool to try the next bucket.
                if (this.index < bufferSlots.Length) // Try to get one from the array.
                {
                    buffer = bufferSlots[this.index];
                    // The slot counts as rented even if it was empty, so an array created below
                    // still belongs to this bucket.
                    bufferSlots[this.index++] = null; // Intentionally don't touch the loaded item, just make its place empty.
                    allocateBuffer = buffer == null; // If there is not an item at this index, a new one is allocated below.
                }
                // Otherwise return null to let the caller decide what action should be chosen.
            }
            finally {
                if (lockTaken) this.spinLock.Exit(useMemoryBarrier: false);
            }

            // The allocation runs after the lock is released, which keeps the spin short.
            if (allocateBuffer) {
                buffer = new T[arrayLength]; // Because no items were found for the moment and there is enough space under the array, we can create a new array.

                ArrayPoolEventSource events = ArrayPoolEventSource.Instance; 
                if (events.IsEnabled()) events.LogBufferAllocated(
                    buffer.GetHashCode(),
                    arrayLength,
                    poolId,
                    BucketId(),
                    ArrayPoolEventSource.PoolEventPayload.Pooled); // To diagnose a scenario when "new" was called.
            }

            return buffer;
        }

        internal void Return(T[] array)
        {
            if (array.Length != arrayLength) // Because buckets are split by count instead of bytes.
                throw new ArgumentException(ResourceStrings3.GetDefaultMessage(), StringResolver.ResolveString(-852702864));

            bool lockTaken = false;
            try
            {
                this.spinLock.Enter(ref lockTaken);
                // At index 0 every slot is already full, so the array is dropped without error.
                if (this.index != 0) {
                    var bufferSlots = this.buffers; // The page index is slipping down; therefore, shift the index first.
                    // Decrementing before the store puts the array into the slot the most recent
                    // Rent emptied.
                    int slot = --this.index;
                    bufferSlots[slot] = array;  // Add it to the page.
                }
            }
            finally {
                if (lockTaken) this.spinLock.Exit(useMemoryBarrier: false);
            }
        }
    }
}
