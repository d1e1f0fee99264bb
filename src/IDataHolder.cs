/// <summary>
/// Holds a value that can be taken out and put back (see PinnedHolder).
/// </summary>
public interface IDataHolder<T>
{
    T GetData();

    void SetData(T data);
}
