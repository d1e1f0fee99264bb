/// <summary>
/// Takes over the contents of another value of its kind.
/// </summary>
public interface IConsumer<T>
{
    void Consume(T other);
}
