/// <summary>
/// Marks a buffer whose elements are reached by index (Segment, NativeSpan, lists, MemoryBuffer).
/// </summary>
public interface IIndexedBuffer<T>
{
}

/// <summary>
/// Marks a struct enumerator read through HasCurrent/Current/MoveNext.
/// </summary>
public interface ICursor
{
}

/// <summary>
/// A source whose memory can be pinned (see BufferSourceBase.Get).
/// </summary>
public interface IItemProvider
{
}

/// <summary>
/// Owns a block of memory handed out by GetResults until it is disposed.
/// </summary>
public interface IResultProvider<T> : System.IDisposable
{
    BufferCursor<T> GetResults();
}
