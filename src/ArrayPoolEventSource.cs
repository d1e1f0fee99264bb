using System.Diagnostics.Tracing;

/// <summary>
/// Diagnostic events of ArrayPool: rents, allocations and returns. Silent unless a listener
/// enables it.
/// </summary>
[EventSource(Name = "ArrayPoolEventSource")]
internal sealed class ArrayPoolEventSource : EventSource
{
    internal static readonly ArrayPoolEventSource Instance = new ArrayPoolEventSource();

    /// <summary>
    /// Why a buffer was allocated rather than taken from a bucket.
    /// </summary>
    internal enum PoolEventPayload
    {
        Pooled,
        OverMaximumSize,
        PoolExhausted
    }

    [Event(1, Level = EventLevel.Verbose)]
    internal void LogBufferRented(int bufferId, int bufferSize, int poolId, int bucketId)
    {
        WriteEvent(1, bufferId, bufferSize, poolId, bucketId);
    }

    [Event(2, Level = EventLevel.Informational)]
    internal void LogBufferAllocated(int bufferId, int bufferSize, int poolId, int bucketId, PoolEventPayload reason)
    {
        WriteEvent(2, bufferId, bufferSize, poolId, bucketId, (int)reason);
    }

    [Event(3, Level = EventLevel.Informational)]
    internal void LogBufferReturned(int bufferId, int bufferSize, int poolId)
    {
        WriteEvent(3, bufferId, bufferSize, poolId);
    }
}
