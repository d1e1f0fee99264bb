/// <summary>
/// A pair of co-ordinates; Vector2 is the double-valued one.
/// </summary>
public class Coordinate<T>
{
    public T X;
    public T Y;
}
