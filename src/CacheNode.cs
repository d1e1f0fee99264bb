/// <summary>
/// Hold a chainable cached value.
/// </summary>
/// <typeparam name="T">The value</typeparam>
internal abstract class CacheNode<T>
{
    /// <summary>
    /// Only subclasses can replace the cached value, and anyone holding the node can read it.
    /// </summary>
    private CacheValue<T> _value;
    /// <summary>
    /// This is the following node in the chain. It stays null until a subclass calls SetNext.
    /// </summary>
    private CacheNode<T> _next;
    /// <summary>
    /// Only subclasses set this number, and this class never reads or compares it itself.
    /// </summary>
    private long _runningIndex;

    public CacheValue<T> GetValue()
    {
        return _value;
    }

    protected void SetValue(CacheValue<T> value)
    {
        _value = value;
    }

    public CacheNode<T> GetNext()
    {
        return _next;
    }

    protected void SetNext(CacheNode<T> value)
    {
        _next = value;
    }

    public long GetRunningIndex()
    {
        return _runningIndex;
    }

    protected void SetRunningIndex(long value)
    {
        _runningIndex = value;
    }
}
