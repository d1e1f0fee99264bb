/*
 * Converts between numbers and their encoded forms. NumberConverter rounds a zero-terminated
 * buffer of ASCII decimal digits and turns it, together with its decimal exponent, into a double.
 * It parses up to 18 leading digits into an integer, normalizes it so bit 63 is set, and
 * multiplies by table powers of ten in two steps: the scale's low four bits, then its multiple of
 * sixteen. It then rounds and packs the IEEE 754 fields. UIntCodec reads uint values in varint or
 * fixed four-byte form, swaps byte order, and writes uint values as text in bases 36, 57, 62 and
 * 64, which ParseBase64 reads back for base 64.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Text;



internal static partial class NumberConverter
{
    // Normalized 64-bit mantissas m and binary exponents e of the powers of ten: 10^k = m * 2^(e - 64).
    // 10^1..10^15 then 10^-1..10^-15; the exponent of 10^-k is 1 - e(10^k).
    private static readonly ulong[] power10Mantissas = {
        0xA000000000000000, 0xC800000000000000, 0xFA00000000000000, 0x9C40000000000000,
        0xC350000000000000, 0xF424000000000000, 0x9896800000000000, 0xBEBC200000000000,
        0xEE6B280000000000, 0x9502F90000000000, 0xBA43B74000000000, 0xE8D4A51000000000,
        0x9184E72A00000000, 0xB5E620F480000000, 0xE35FA931A0000000, 0xCCCCCCCCCCCCCCCD,
        0xA3D70A3D70A3D70A, 0x83126E978D4FDF3B, 0xD1B71758E219652C, 0xA7C5AC471B478423,
        0x8637BD05AF6C69B6, 0xD6BF94D5E57A42BC, 0xABCC77118461CEFD, 0x89705F4136B4A597,
        0xDBE6FECEBDEDD5BF, 0xAFEBFF0BCB24AAFF, 0x8CBCCC096F5088CC, 0xE12E13424BB40E13,
        0xB424DC35095CD80F, 0x901D7CF73AB0ACD9
    };
    /// <summary>
    /// Only the 15 exponents for positive powers are stored; for 10^-k the code derives 1 - e at
    /// the point of use.
    /// </summary>
    private static readonly sbyte[] power10Exponents = { 4, 7, 10, 14, 17, 20, 24, 27, 30, 34, 37, 40, 44, 47, 50 };
    // 10^16, 10^32 .. 10^336, then 10^-16 .. 10^-336.
    private static readonly ulong[] power10By16Mantissas = {
        0x8E1BC9BF04000000, 0x9DC5ADA82B70B59E, 0xAF298D050E4395D7, 0xC2781F49FFCFA6D5,
        0xD7E77A8F87DAF7FC, 0xEFB3AB16C59B14A3, 0x850FADC09923329E, 0x93BA47C980E98CE0,
        0xA402B9C5A8D3A6E7, 0xB616A12B7FE617AA, 0xCA28A291859BBF93, 0xE070F78D3927556B,
        0xF92E0C3537826146, 0x8A5296FFE33CC930, 0x9991A6F3D6BF1766, 0xAA7EEBFB9DF9DE8E,
        0xBD49D14AA79DBC82, 0xD226FC195C6A2F8C, 0xE950DF20247C83FD, 0x81842F29F2CCE376,
        0x8FCAC257558EE4E6, 0xE69594BEC44DE15B, 0xCFB11EAD453994BA, 0xBB127C53B17EC159,
        0xA87FEA27A539E9A5, 0x97C560BA6B0919A6, 0x88B402F7FD75539B, 0xF64335BCF065D37D,
        0xDDD0467C64BCE4A1, 0xC7CABA6E7C5382C9, 0xB3F4E093DB73A093, 0xA21727DB38CB0030,
        0x91FF83775423CC06, 0x8380DEA93DA4BC60, 0xECE53CEC4A314EBE, 0xD5605FCDCF32E1D7,
        0xC0314325637A193A, 0xAD1C8EAB5EE43B67, 0x9BECCE62836AC577, 0x8C71DCD9BA0B4926,
        0xFD00B897478238D1, 0xE3E27A444D8D98B8
    };
    /// <summary>
    /// Holds 21 exponents for 10^16 up to 10^336; the mantissa table has 42 entries, so a negative
    /// scale adds 21 to its index.
    /// </summary>
    private static readonly short[] power10By16Exponents = { 54, 107, 160, 213, 266, 319, 373, 426, 479, 532, 585, 638, 691, 745, 798, 851, 904, 957, 1010, 1064, 1117 };

    /// <summary>
    /// Cuts the digits at position and, when the first dropped digit is '5' or more, rounds up by
    /// carrying back through trailing nines; otherwise it strips trailing zeros. Example: "1996" at
    /// position 3 sees '6', steps back over both nines and raises '1' to '2', leaving "2" with
    /// Count unchanged. "999" at position 2 becomes "1" with Count raised by one. When no digit
    /// remains, the number becomes a positive zero with Count 0.
    /// </summary>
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
            number.IsNegative = false;
        }
        digits[index] = 0;
    }

    /// <summary>
    /// Fails with result 0 when the exponent is 0x7FF, which IEEE 754 uses for infinity and NaN. A
    /// value with both fields zero is replaced by a literal 0, which drops a negative sign.
    /// </summary>
    internal static bool TryGetDouble(ref InlineBuffer number, out double result)
    {
        double value = NumberToDouble(ref number);
        uint exponent = DoubleFields.GetBiasedExponent(value);
        ulong mantissa = DoubleFields.GetMantissa(value);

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
        NumberParsing.TryParse(digits.Slice(0, count), out uint value, out int consumed, 'D');

        return value;
    }

    private static ulong Mul32x32(uint left, uint right)
    {
        return (ulong)left * right;
    }
    
    /// <summary>
    /// Approximates the top 64 bits of the 128-bit product from the high-by-high part plus the high
    /// halves of both cross products, dropping the low-by-low part and carries from below. Both
    /// inputs have bit 63 set, so the product's top bit is bit 127 or 126; in the second case the
    /// result is shifted left once and exponent is lowered.
    /// </summary>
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

        ulong value = ParseDigits(digits.Slice(start), count);
        
        if (remaining > 0)
        {
            count = Math.Min(remaining, 9);
            remaining -= count;

            // Following the table's form 10^k = m × 2^(e - 64), shifting the mantissa right by 64
            // - e gives 10^count as an exact integer, for example 100 when count is 2. The second
            // chunk is then appended below the first.
            uint multiplier = (uint)(power10Mantissas[count - 1] >> (64 - power10Exponents[count - 1]));

            value = Mul32x32((uint)value, multiplier) + ParseDigits(digits.Slice(start + 9), count);
        }
        // scale is the power of ten the parsed integer must be multiplied by. Digits past the
        // first 18 are dropped and not subtracted, which truncates. Example: "12345" with Count 3
        // parses fully, so scale is 3 - 5 = -2.
        int scale = number.Count - (total - remaining);

        int absoluteScale = Abs(scale);

        // At 352, absoluteScale >> 4 would pass the 21 entries per sign in the sixteen-step
        // tables, so such scales return infinity bits when positive and zero bits when negative,
        // with the sign applied.
        if (absoluteScale >= 352)
        {
            ulong bits = scale > 0 ? 0x7FF0000000000000UL : 0UL;
            if (number.IsNegative)
            {
                bits |= 0x8000000000000000UL;
            }
            return *((double*)&bits);
        }

        // The shifts below set bit 63 while keeping value × 2^(exponent - 64) equal to the parsed
        // integer. Example: value 1 is shifted 63 places in total and ends with exponent 1.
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

        // The low four bits of the scale select 10^1..10^15; a negative scale uses the second half
        // of the table and the 1 - e exponent form.
        int index = absoluteScale & 15;

        if (index != 0)
        {
            int multiplierExponent = power10Exponents[index - 1];

            exponent += (scale < 0) ? (-multiplierExponent + 1) : multiplierExponent;
            ulong multiplierValue = power10Mantissas[index + ((scale < 0) ? 15 : 0) - 1];

            value = Mul64Lossy(value, multiplierValue, ref exponent);
        }

        // The remaining bits select a multiple of sixteen. Example: scale -40 uses 10^-8 in the
        // step above and 10^-32 here.
        index = absoluteScale >> 0x4;
        if (index != 0)
        {
            int multiplierExponent = power10By16Exponents[index - 1];

            exponent += (scale < 0) ? -multiplierExponent + 1 : multiplierExponent;
            ulong multiplierValue = power10By16Mantissas[index + ((scale < 0) ? 21 : 0) - 1];

            value = Mul64Lossy(value, multiplierValue, ref exponent);
        }

        // Bit 10 is the highest of the 11 bits that packing drops. Adding 0x3ff plus bit 11 rounds
        // half to even: low bits of exactly 0x400 round down when bit 11 is clear and carry upward
        // when it is set. A carry out of bit 63 is caught by the wrap check and folded back.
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

        // With bit 63 set, the value lies in [2^(exponent-1), 2^exponent), so the IEEE 754 biased
        // exponent is exponent - 1 + 1023.
        exponent += 1022; /* The mantissa is normalized. The offset of the result is used. */

        // Non-positive biased exponents give subnormals: shifting by 12 - exponent places the
        // leading bit as the subnormal encoding needs it, for example a shift of 12 at exponent 0.
        // At -52 and below the result is zero, except the -52 case checked first.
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
            // Puts the exponent in bits 52-62 and takes the 52 bits after the leading one as the
            // fraction; the leading one itself is implied.
            value = (((ulong)exponent) << 52) + ((value >> 11) & 0x000FFFFFFFFFFFFFUL);
        }

        /*sign*/
        if (number.IsNegative)
        {
            value |= 0x8000000000000000UL;
        }

        return *((double*)&value);
    }
}
public static partial class UIntCodec
{
    // 0-9, A-Z and a-z without the look-alikes 0, 1, I, O and l.
    private static readonly char[] base57Digits = "23456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz".ToCharArray();
    public static readonly char[] base62Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
    // In ASCII order and all below 'z', which ParseBase64 rejects.
    private static readonly char[] base64Digits = "-.0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxy".ToCharArray();
    // Digit value by character code below 'z'; -1 for a character that is not a digit.
    private static sbyte[] base64Values = DigitValues(base64Digits, 'z');
    private static readonly char[] base36Digits = "0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();

    /// <summary>
    /// Builds a lookup from character code to digit index, with -1 for every code in range that is
    /// not a digit. Each digit character must be below size, and a repeated character keeps its
    /// last position.
    /// </summary>
    private static sbyte[] DigitValues(char[] digits, int size)
    {
        var values = new sbyte[size];
        for (int i = 0; i < size; i++)
        {
            values[i] = -1;
        }
        for (int i = 0; i < digits.Length; i++)
        {
            values[digits[i]] = (sbyte)i;
        }
        return values;
    }

    /// <summary>
    /// Reads a varint uint (7 bits a byte, low group first) from the segment's start and moves
    /// Offset past it; E when the segment ends first or the value passes uint.MaxValue.
    /// </summary>
    public static unsafe uint ReadVarUInt32<E>(ref Segment<byte> segment) where E : Exception, new()
    {
        fixed (byte* items = segment.Items)
        {
            var span = new NativeSpan<byte>(items + segment.Offset, segment.Length);
            ulong value = NumericEncoding.ReadVarUInt64<E>(ref span);
            segment.Offset = (int)(span.Start - items);
            // The value is decoded as up to 64 bits, so this range check runs after Offset has
            // already moved.
            if (value > uint.MaxValue)
            {
                throw new E();
            }
            return (uint)value;
        }
    }

    /// <summary>
    /// Reads four bytes in machine order at the span's start and moves Start past them; E when
    /// fewer remain.
    /// </summary>
    public static unsafe uint ReadFixedUInt32<E>(ref NativeSpan<byte> span) where E : Exception, new()
    {
        if (span.ByteLength() < sizeof(uint))
        {
            throw new E();
        }
        uint result = ReadUIntAt(span.Start);
        span.Start += sizeof(uint);
        return result;
    }

    /// <summary>
    /// Each shift pair isolates one byte and places it in the mirrored position. For example,
    /// (value &lt;&lt; 8 &gt;&gt; 24) takes bits 16-23 and the result puts them in bits 8-15; &amp;
    /// 0xff keeps 8 bits of each piece.
    /// </summary>
    public static uint SwapBytes(this uint value)
    {
        return (uint)((ByteMath.ToInt32(
                                   (byte)(value >> 24)
                                  ) & 0xff) +
                                  ((ByteMath.ToInt32(
                                             (byte)(value << 8 >> 24)
                                            ) & 0xff) << 8) +
                                  ((ByteMath.ToInt32(
                                             (byte)(value << 16 >> 24)
                                            ) & 0xff) << 16) +
                                  ((ByteMath.ToInt32(
                                             (byte)(value << 24 >> 24)
                                            ) & 0xff) << 24));
    }

    /// <summary>
    /// Computes the remainder from the quotient. Example: 17 and 5 give 3 with remainder 2. A zero
    /// divisor throws DivideByZeroException.
    /// </summary>
    public static uint DivideRemainder(uint dividend, uint divisor, out uint remainder)
    {
        uint quotient = dividend / divisor;
        remainder = dividend - quotient * divisor;
        return quotient;
    }

    public static uint ReadVarUInt32<E>(BufferWriter<byte> buffer) where E : Exception, new()
    {
        // Five bytes cover the longest varint a 32-bit value needs (five groups of 7 bits).
        // Decoding works on a copy, and WrittenCount then moves by the bytes actually consumed.
        Segment<byte> segment = buffer.PeekUpTo<IOException>(5);
        var cursor = segment;
        var result = UIntCodec.ReadVarUInt32<E>(ref cursor);
        buffer.WrittenCount += cursor.Offset - segment.Offset;
        return result;
    }

    /// <summary>
    /// Copies four bytes in machine order. MemoryCopy is told the capacity is long.MaxValue, so the
    /// caller must ensure four writable bytes at destination.
    /// </summary>
    public static unsafe void WriteUIntTo(this uint value, byte* destination)
    {
        Buffer.MemoryCopy(&value,
                          destination,
                          long.MaxValue,
                          4);
    }
    public static unsafe uint ReadFixedUInt32<Ex>(BufferWriter<byte> buffer) where Ex : Exception, new()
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
    /// <summary>
    /// The recursion emits the most significant digit first. Example: 60 gives quotient 1, so
    /// base57Digits[1] is appended, then base57Digits[3]; zero yields base57Digits[0] alone.
    /// </summary>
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
        // Example: "10" gives base64Values['1'] = 3, then 3 × 64 + base64Values['0'] = 194; an
        // empty string gives 0.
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
