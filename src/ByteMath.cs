using System;

/// <summary>
/// Decimal digits in UTF-8 bytes.
/// </summary>
internal static class NumberParsing
{
    /// <summary>
    /// Parses the leading decimal digits ('D' format) of text into value; false when there is no
    /// digit or the value passes uint.MaxValue.
    /// </summary>
    public static bool TryParse(SpanView<byte> text, out uint value, out int consumed, char format)
    {
        ulong result = 0;
        int index = 0;
        for (; index < text.GetLength() && text[index] >= '0' && text[index] <= '9'; index++)
        {
            result = result * 10 + (uint)(text[index] - '0');
            if (result > uint.MaxValue)
            {
                value = 0;
                consumed = 0;
                return false;
            }
        }
        value = (uint)result;
        consumed = index;
        return index > 0;
    }
}

/// <summary>
/// Fields of an IEEE double.
/// </summary>
internal static class DoubleFields
{
    /// <summary>
    /// The 11 biased exponent bits.
    /// </summary>
    public static uint GetBiasedExponent(double value)
    {
        return (uint)(BitConverter.DoubleToInt64Bits(value) >> 52) & 0x7FFu;
    }

    /// <summary>
    /// The 52 mantissa bits.
    /// </summary>
    public static ulong GetMantissa(double value)
    {
        return (ulong)BitConverter.DoubleToInt64Bits(value) & 0xFFFFFFFFFFFFFul;
    }
}

public static class ByteMath
{
    /// <summary>
    /// The byte as an int, unchanged, for the byte-order swap that assembles it.
    /// </summary>
    public static int ToInt32(byte value)
    {
        return value;
    }

    /// <summary>
    /// Two upper-case hex digits: 171 gives "AB".
    /// </summary>
    public static string ToHex(byte value)
    {
        return value.ToString("X2", System.Globalization.CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// Decimal digits of a number as ASCII bytes ending in 0, with the count of digits before the
/// decimal point (Count) and the sign (IsNegative).
/// </summary>
internal struct InlineBuffer
{
    private readonly byte[] digits;

    public int Count;

    public bool IsNegative;

    public InlineBuffer(byte[] digits, int count, bool negative)
    {
        this.digits = digits;
        Count = count;
        IsNegative = negative;
    }

    public ArraySpan<byte> AsBuffer()
    {
        return digits;
    }

    /// <summary>
    /// Index of the terminating 0, that is the number of digits.
    /// </summary>
    public int IndexOfZero()
    {
        return Array.IndexOf(digits, (byte)0);
    }
}
