using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Text;



internal static partial class NumberConverter
{
    private static readonly ulong[] power10Mantissas;
    private static readonly sbyte[] power10Exponents;
    private static readonly ulong[] power10By16Mantissas;
    private static readonly short[] power10By16Exponents;

    public static void RoundDigits(ref InlineBuffer number, int position)
    {
        ArraySpan<byte> digits = number.AsBuffer();

        int index;
        for (index = 0; index < position && digits[index] != 0; index++) ;
        if (index == position && digits[index] >= '5') {
            for (; index > 0 && digits[index - 1] == '9'; index--) ;

            if (index > 0) {
                digits[index - 1]++;
            }
            else {
                number.Count++;
                digits[0] = (byte)'1';
                index = 1;
            }
        }
        else {
            while (index > 0 && digits[index - 1] == '0')
            {
                index--;
            }
        }
        if (index == 0) {
            number.Count = 0;
            number.HasValue = false;
        }
        digits[index] = 0;
    }

    internal static bool TryGetDouble(ref InlineBuffer number, out double result)
    {
        double value = NumberToDouble(ref number);
        uint exponent = iy.bke(value);
        ulong mantissa = iy.dcf(value);

        if (exponent == 0x7FFu)
        {
            result = 0;
            return false;
        }
        else if (exponent == 0 &&
                mantissa == 0)
        {
            value = 0;
        }

        result = value;
        return true;
    }

    private static uint ParseDigits(SpanView<byte> digits, int count)
    {
        int start = 0;
        int length = count;

        NumberParsing.ckm(digits.Slice(start, length), out uint value, out int consumed, 'D');

        return value;
    }

    private static ulong Mul32x32(uint left, uint right)
    {
        ulong wideLeft = (ulong)left;
        uint narrowRight = right;
        ulong result = wideLeft * narrowRight;

        return result;
    }
    
    private static ulong Mul64Lossy(ulong left, ulong right, ref int exponent)
    {
        ulong result = Mul32x32((uint)(left >> 32), (uint)(right >> 32)) + (Mul32x32((uint)(left >> 32), (uint)right) >> 32) + (Mul32x32((uint)left, (uint)(right >> 32)) >> 32);

        if ((result & (1UL << 63)) == 0)
        {
            result <<= 1;
            exponent--;
        }
        return result;
    }

    private static int Abs(int value)
    {
        return value >= 0 ? value : -value;
    }

    private static unsafe double NumberToDouble(ref InlineBuffer number)
    {
        SpanView<byte> digits = number.AsBuffer();

        int start = 0;
        int total = number.IndexOfZero();
        int remaining = total;

        for (; digits[start] == '0'; start++)
        {
            remaining--; // Remove leading zeros and compute how much we took off
        }

        if (remaining == 0)
        {
            return 0;
        }

        int count = Math.Min(remaining, 9);

        remaining -= count;

        ulong value = ParseDigits(digits, count);
        
        if (remaining > 0)
        {
            count = Math.Min(remaining, 9);
            remaining -= count;

            uint multiplier = (uint)(power10Mantissas[count - 1] >> (64 - power10Exponents[count - 1]));

            value = Mul32x32((uint)value, multiplier) + ParseDigits(digits.Slice(9), count);
        }
        int scale = number.Count - (total - remaining);

        int absoluteScale = Abs(scale);

        if (absoluteScale >= 352)
        {
            ulong bits = scale > 0 ? 0x7FF0000000000000UL : 0UL;
            if (number.HasValue)
            {
                bits |= 0x8000000000000000UL;
            }
            return *((double*)&bits);
        }

        int exponent = 64;
        if ((value & 0xFFFFFFFF00000000UL) == 0)
        {
            value <<= 0x20;
            exponent -= 0x20;
        }

        if ((value & 0xFFFF000000000000UL) == 0)
        {
            value <<= 0x10;
            exponent -= 0x10;
        }
        if ((value & 0xFF00000000000000UL) == 0)
        {
            value <<= 0x08;
            exponent -= 0x08;
        }

        if ((value & 0xF000000000000000UL) == 0)
        {
            value <<= 0x04;
            exponent -= 0x04;
        }

        if ((value & 0xC000000000000000UL) == 0)
        {
            value <<= 0x02;
            exponent -= 0x02;
        }

        if ((value & 0x8000000000000000UL) == 0)
        {
            value <<= 0x01;
            exponent--;
        }

        int index = absoluteScale & 15;

        if (index != 0)
        {
            int multiplierExponent = power10Exponents[index - 1];

            exponent += (scale < 0) ? (-multiplierExponent + 1) : multiplierExponent;
            ulong multiplierValue = power10Mantissas[index + ((scale < 0) ? 15 : 0) - 1];

            value = Mul64Lossy(value, multiplierValue, ref exponent);
        }

        index = absoluteScale >> 0x4;
        if (index != 0)
        {
            int multiplierExponent = power10By16Exponents[index - 1];

            exponent += (scale < 0) ? -multiplierExponent + 1 : multiplierExponent;
            ulong multiplierValue = power10By16Mantissas[index + ((scale < 0) ? 21 : 0) - 1];

            value = Mul64Lossy(value, multiplierValue, ref exponent);
        }

        if ((value & 0x400) != 0)
        {
            ulong rounded = value + 0x3ff + ((value >> 0xb) & 1);
            if (rounded < value)
            {
                rounded = (rounded >> 1) | (1UL << 0x3f);
                exponent++;
            }
            value = rounded;
        }

        exponent += 1022; /* The mantissa is normalized. The offset of the result is used. */

        if (exponent <= 0)
        {
            if (exponent == -52 && value >= 0x8000000000000058UL)
            {
                value = 1;
            }
            else if (exponent <= -52)
            {
                value = 0;
            }
            else
            {
                value >>= -exponent + 11 + 1;
            }
        }
        else if (exponent >= 2047)
        {
            value = 0x7FF0000000000000UL;
        }
        else
        {
            value = (((ulong)exponent) << 52) + ((value >> 11) & 0x000FFFFFFFFFFFFFUL);
        }

        /*sign*/
        if (number.HasValue)
        {
            value |= 0x8000000000000000UL;
        }

        return *((double*)&value);
    }
}
public static partial class UIntCodec
{
    private static readonly char[] base57Digits;
    public static readonly char[] base62Digits;
    private static readonly char[] base64Digits;
    private static sbyte[] base64Values;
    private static readonly char[] base36Digits;

    public static uint SwapBytes(this uint value)
    {
        uint bits = value;

        return (uint)((ByteMath.cne(
                                   (byte)(bits >> 24)
                                  ) & 0xff) +
                                  ((ByteMath.cne(
                                             (byte)(bits << 8 >> 24)
                                            ) & 0xff) << 8) +
                                  ((ByteMath.cne(
                                             (byte)(bits << 16 >> 24)
                                            ) & 0xff) << 16) +
                                  ((ByteMath.cne(
                                             (byte)(bits << 24 >> 24)
                                            ) & 0xff) << 24));
    }

    public static uint DivideRemainder(uint dividend, uint divisor, out uint remainder)
    {
        uint quotient = dividend / divisor;
        remainder = dividend - quotient * divisor;
        return quotient;
    }

    public static uint ReadUIntWithError<E>(BufferWriter<byte> buffer) where E : Exception, new()
    {
        Segment<byte> segment = buffer.PeekUpTo<IOException>(5);
        var cursor = segment;
        var result = UIntCodec.bkk<E>(ref cursor);
        buffer.WrittenCount += cursor.Offset - segment.Offset;
        return result;
    }

    public static unsafe void WriteUIntTo(this uint value, byte* destination)
    {
        Buffer.MemoryCopy(&value,
                          destination,
                          long.MaxValue,
                          4);
    }
    public static unsafe uint ReadUIntFromStream<Ex>(BufferWriter<byte> buffer) where Ex : Exception, new()
    {
        Segment<byte> segment = buffer.Take<Ex>(4);
        fixed (byte* pointer = &segment.GetRef())
        {
            return UIntCodec.ReadUIntAt(pointer);
        }
    }
    public static unsafe uint ReadUIntAt(byte* source)
    {
        uint value;
        Buffer.MemoryCopy(source,
                          &value,
                          long.MaxValue,
                          4);
        return value;
    }
    public static unsafe uint ReadUIntFromBuffer(in Segment<byte> segment)
    {
        fixed (byte* pointer = &segment.GetRef())
        {
            return UIntCodec.ReadUIntAt(pointer);
        }
    }
    public static string ToBase57String(this uint value)
    {
        var builder = new StringBuilder();
        value.AppendBase57(builder);
        return builder.ToString();
    }
    public static void AppendBase57(this uint value, StringBuilder builder)
    {
        uint quotient = value / 57;
        if (quotient > 0)
        {
            UIntCodec.AppendBase57(quotient, builder);
            builder.Append(UIntCodec.base57Digits[value - quotient * 57]);
        }
        else
        {
            builder.Append(UIntCodec.base57Digits[value]);
        }
    }
    public static string ToBase62String(this uint value)
    {
        var builder = new StringBuilder();
        value.AppendBase62(builder);
        return builder.ToString();
    }
    public static void AppendBase62(this uint value, StringBuilder builder)
    {
        uint quotient = value / 62;
        if (quotient > 0)
        {
            UIntCodec.AppendBase62(quotient, builder);
            builder.Append(UIntCodec.base62Digits[value - quotient * 62]);
        }
        else
        {
            builder.Append(UIntCodec.base62Digits[value]);
        }
    }
    public static string ToBase64String(this uint value)
    {
        var builder = new StringBuilder();
        value.AppendBase64(builder);
        return builder.ToString();
    }
    public static void AppendBase64(this uint value, StringBuilder builder)
    {
        uint quotient = value / 64;
        if (quotient > 0)
        {
            UIntCodec.AppendBase64(quotient, builder);
            builder.Append(UIntCodec.base64Digits[value - quotient * 64]);
        }
        else
        {
            builder.Append(UIntCodec.base64Digits[value]);
        }
    }

    /// <summary>
    /// Parses a base-64 encoded value.
    /// </summary>
    public static uint ParseBase64(string text)
    {
        uint result = 0;
        foreach (var item in text)
        {
            if (item >= 'z')
            {
                throw new FormatException();
            }

            if ((result & 0b1111_1100_0000_0000__0000_0000_0000_0000) > 0) // result > UInt32.MaxValue >> 6
            {
                throw new FormatException();
            }

            var digit = UIntCodec.base64Values[item];
            if (digit < 0)
            {
                throw new FormatException();
            }

            result = (result << 6) + (uint)digit;
        }

        return result;
    }
    public static string ToBase36String(this uint value)
    {
        var builder = new StringBuilder();
        value.AppendBase36(builder);
        return builder.ToString();
    }
    public static void AppendBase36(this uint value, StringBuilder builder)
    {
        var quotient = value / 36;
        if (quotient > 0)
        {
            quotient.AppendBase36(builder);
            builder.Append(UIntCodec.base36Digits[value - quotient * 36]);
        }
        else
        {
            builder.Append(UIntCodec.base36Digits[value]);
        }
    }
}
