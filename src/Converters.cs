using System.Collections.Generic;

/// <summary>
/// Maps one value to another; InterpolationTable converts through its samples.
/// </summary>
public interface IConverter<TIn, TOut>
{
    TOut Convert(TIn value);
}

/// <summary>
/// Draws a T between two bounds; XorShiftRandom's Combine overloads are the draws.
/// </summary>
public interface IBinaryCombiner<T>
{
}

/// <summary>
/// A value that can be read as bits (most significant first) and bytes, and packed from them.
/// </summary>
public abstract class BitCodec
{
    public abstract List<bool> ToBits();

    public abstract void PackBits(IList<bool> value);

    public abstract byte[] ToBytes();

    public abstract void ProcessBytes(IEnumerator<byte> data);

    public abstract int GetLength();
}
