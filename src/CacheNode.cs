/// <summary>
/// Hold a chainable cached value.
/// </summary>
/// <typeparam name="T">The value</typeparam>
internal abstract class CacheNode<T>
{
    private CacheValue<T> _previousResult;
    private CacheNode<T> _previous;
    private long _generation;

    public CacheValue<T> GetValue()
    {
        return _previousResult;
    }

    protected void SetValue(CacheValue<T> value)
    {
        _previousResult = value;
    }

    public CacheNode<T> GetNext()
    {
        return _previous;
    }

    protected void SetNext(CacheNode<T> value)
    {
        _previous = value;
    }

    public long GetTimestamp()
    {
        return _generation;
    }

    protected void SetTimestamp(long value)
    {
        _generation = value;
    }
}
