/// <summary>
/// A typed view of a byte array: Length elements of T starting at element Offset of Data, each
/// TypeInfo&lt;T&gt;.Size bytes wide. Data is the whole array, not only the viewed part.
/// </summary>
public struct TypedBuffer<T>
{
    public byte[] Data;
    public int Offset;
    public int Length;

    public TypedBuffer(int length)
    {
        Data = new byte[length * TypeInfo<T>.Size];
        Offset = 0;
        Length = length;
    }

    public static TypedBuffer<T> Wrap(byte[] data, int offset, int length)
    {
        return new TypedBuffer<T> { Data = data, Offset = offset, Length = length };
    }
}
