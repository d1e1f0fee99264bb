/*
 * Holds one byte for BitCodec and converts it to and from eight booleans, with the most
 * significant bit first. It also maps between byte arrays and ByteBits arrays, and reads one byte
 * from an enumerator.
 */
using System;
using System.Collections.Generic;

public sealed class ByteBits : BitCodec
{
    byte data;
    public ByteBits(byte data)
    {
        SetValue(data);
    }
    public byte GetValue()
    {
        return data;
    }
    public void SetValue(byte value)
    {
        data = value;
    }
    public override List<Boolean> ToBits()
    {
        List<Boolean> result = new List<Boolean>();

        // Bits come out least significant first: subtracting twice the halved value leaves the low
        // bit. The list is then reversed, so 6 yields 00000110.
        uint data = GetValue();
        uint newData = data >> 1;
        result.Add((data - (newData << 1)) != 0);
        for (int i = 1; i < 8; i++)
        {
            data = newData;
            newData = data >> 1;
            result.Add((data - (newData << 1)) != 0);
        }
        result.Reverse();

        return result;
    }
    /// <summary>
    /// Each element shifts the value left, so the first element becomes the highest bit. An empty
    /// list gives 0, and after the byte cast only the last eight elements count.
    /// </summary>
    public override void PackBits(IList<Boolean> value)
    {
        uint data = 0;
        foreach (Boolean value_ in value)
        {
            uint newData = data << 1;
            if (value_)
                data = newData + 1;
            else
                data = newData;
        }
        SetValue((byte) data);
    }
    public static implicit operator byte(ByteBits value)
    {
        return value.GetValue();
    }
    public override byte[] ToBytes()
    {
        byte[] result = new byte[1];

        result[0] = GetValue();

        return result;
    }
    public static byte[] FromBytes(ICollection<ByteBits> FromThese)
    {
        byte[] result = new byte[FromThese.Count];

        int index = 0;
        foreach (ByteBits value in FromThese)
            result[index++] = value;

        return result;
    }
    public static ByteBits[] FromBytes(ICollection<byte> value)
    {
        ByteBits[] result = new ByteBits[value.Count];

        int i = 0;
        foreach (byte value_ in value)
            result[i++] = new ByteBits(value_);

        return result;
    }
    public override void ProcessBytes(IEnumerator<byte> data)
    {
        // Consumes exactly one byte and throws when the enumerator is already at its end.
        if (!data.MoveNext())
            throw new Exception(StringResolver.ResolveString(-852704820));
        SetValue(data.Current);
    }
    public override int GetLength()
    {
        return 1;
    }
}
