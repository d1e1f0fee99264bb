/// <summary>
/// A value that can make a new one from itself and another of its kind.
/// </summary>
public interface IMergeable<T>
{
    T Merge(IMergeable<T> other);
}
