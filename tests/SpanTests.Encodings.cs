/*
 * Exercises NativeSpan over pinned arrays and the varint, fixed-width, digit-text and
 * decimal-digit conversions, reading back what was written and checking where each reader stops or
 * throws.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// NativeSpan and the integer and digit encodings (built with NativeSpan).
/// </summary>
public partial class SpanTests
{
    [Fact]
    public unsafe void NativeSpanXorsCopiesRowsAndComparesBytes()
    {
        var bytes = Enumerable.Range(0, 13).Select(i => (byte)i).ToArray();
        fixed (byte* b = bytes)
        {
            var span = new NativeSpan<byte>(b, 13);
            // Each byte is XORed with the value, so 12 becomes 12 ^ 0xFF, and a second fill
            // restores every original byte.
            span.XorFill(0xFF);
            Assert.Equal((byte)(12 ^ 0xFF), bytes[12]);
            Assert.Equal((byte)0xFF, bytes[0]);
            span.XorFill(0xFF);
            Assert.Equal(Enumerable.Range(0, 13).Select(i => (byte)i), bytes);
        }
        int[] source = Enumerable.Range(1, 10).ToArray(), target = new int[10];
        fixed (int* s = source)
        fixed (int* t = target)
        {
            // Ten ints in rows of 4 hold two whole rows, 1..4 and 5..8, plus a partial one; the
            // target gets the whole rows in reverse order, and its last two slots stay 0.
            new NativeSpan<int>(s, 10).CopyStrided(new NativeSpan<int>(t, 10), 4);
            var one = new NativeSpan<int>(s, 1);
            fixed (byte* b = new byte[] { 1, 0, 0, 0, 9 })
            {
                // Comparison is by raw bytes: on a little-endian machine the int 1 matches 1,0,0,0
                // but not five bytes, and the int 2 does not match.
                Assert.True(one.ContentEquals(new NativeSpan<byte>(b, 4)));
                Assert.False(one.ContentEquals(new NativeSpan<byte>(b, 5)));
                Assert.False(new NativeSpan<int>(s + 1, 1).ContentEquals(new NativeSpan<byte>(b, 4)));
                Assert.True(default(NativeSpan<int>).ContentEquals(default(NativeSpan<byte>)));
            }
        }
        Assert.Equal(new[] { 5, 6, 7, 8, 1, 2, 3, 4, 0, 0 }, target);
    }

    [Fact]
    public unsafe void IntegerEncodingsRoundTrip()
    {
        var values = new[] { -1L, 0L, 300L, long.MinValue };
        var buffer = new byte[64];
        fixed (byte* start = buffer)
        {
            byte* cursor = start;
            foreach (var value in values)
            {
                value.WriteZigZag(ref cursor);
            }
            // -1 takes ten bytes (all bits set), long.MinValue one.
            Assert.Equal(14, (int)(cursor - start));
            // From offset 8: the last two bytes of -1, one byte for 0, then 300 as 0xD8,0x04, that
            // is 0x58 + 4 × 128 = 600, twice 300, then long.MinValue's single byte.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0, 0xD8, 0x04, 0x01 }, buffer.Skip(8).Take(6));
            var span = new NativeSpan<byte>(start, cursor);
            foreach (var value in values)
            {
                Assert.Equal(value, VarintExtensions.ReadZigZag(ref span));
            }
            Assert.Throws<IOException>(() => VarintExtensions.ReadZigZag(ref span));
        }
        var writer = new BufferWriter<byte>();
        foreach (var value in values)
        {
            value.WriteZigZag(writer);
            value.WriteFixedInt64(writer);
        }
        // Setting WrittenCount back to 0 rewinds the same buffer, so the reads take the
        // interleaved varint and fixed values from the start.
        writer.WrittenCount = 0;
        foreach (var value in values)
        {
            Assert.Equal(value, VarintExtensions.ReadZigZag(writer));
            Assert.Equal(value, VarintExtensions.ReadFixedInt64(writer));
        }
        Assert.Throws<IOException>(() => VarintExtensions.ReadZigZag(writer));

        var reader = new BufferWriter<byte>(new Segment<byte>(new byte[] { 0xAC, 0x02, 0x80 }));
        // 0xAC,0x02 is 0x2C + 2 × 128 = 300 and uses two bytes; the lone 0x80 promises a further
        // byte that is absent, so the type argument's exception is thrown.
        Assert.Equal(300u, UIntCodec.ReadVarUInt32<InvalidDataException>(reader));
        Assert.Equal(2, reader.WrittenCount);
        Assert.Throws<InvalidDataException>(() => UIntCodec.ReadVarUInt32<InvalidDataException>(reader));
        fixed (byte* seed = new byte[] { 1, 0, 0, 0, 2, 0, 0 })
        {
            var span = new NativeSpan<byte>(seed, 7);
            Assert.Equal(1u, UIntCodec.ReadFixedUInt32<IOException>(ref span));
            Assert.Throws<IOException>(() => UIntCodec.ReadFixedUInt32<IOException>(ref span));
        }
    }

    [Fact]
    public void UIntCodecWritesAndParsesDigitText()
    {
        Assert.Equal("10", 36u.ToBase36String());
        Assert.Equal("z", 61u.ToBase62String());
        Assert.Equal("32", 57u.ToBase57String());
        // Empty text parses as 0, the round trips reach uint.MaxValue, and each rejected text
        // throws FormatException rather than giving a partial value.
        Assert.Equal(0u, UIntCodec.ParseBase64(""));
        foreach (var value in new[] { 0u, 63u, 64u, uint.MaxValue })
        {
            Assert.Equal(value, UIntCodec.ParseBase64(value.ToBase64String()));
        }
        Assert.Throws<FormatException>(() => UIntCodec.ParseBase64("z"));
        Assert.Throws<FormatException>(() => UIntCodec.ParseBase64("a!"));
        Assert.Throws<FormatException>(() => UIntCodec.ParseBase64("yyyyyyy"));
    }

    static InlineBuffer Digits(string digits, int count, bool negative = false)
    {
        return new InlineBuffer(System.Text.Encoding.ASCII.GetBytes(digits + "\0\0"), count, negative);
    }

    [Fact]
    public void NumberConverterTurnsDigitsIntoDoubles()
    {
        // The count places the decimal point, the value being 0.digits × 10^count: 15 with 2 is
        // 15, with 42 is 1.5e41, and 25 with -30 is 2.5e-31; 0.1 × 10^400 does not fit a double,
        // so the result is false.
        var number = Digits("15", 2);
        Assert.True(NumberConverter.TryGetDouble(ref number, out var value));
        Assert.Equal(15.0, value);
        number = Digits("15", 2, true);
        NumberConverter.TryGetDouble(ref number, out value);
        Assert.Equal(-15.0, value);
        number = Digits("1234567890123", 13);
        NumberConverter.TryGetDouble(ref number, out value);
        Assert.Equal(1234567890123.0, value);
        number = Digits("001234567890123", 15);
        NumberConverter.TryGetDouble(ref number, out value);
        Assert.Equal(1234567890123.0, value);
        number = Digits("15", 42);
        NumberConverter.TryGetDouble(ref number, out value);
        Assert.InRange(value / 1.5e41, 1 - 1e-15, 1 + 1e-15);
        number = Digits("25", -30);
        NumberConverter.TryGetDouble(ref number, out value);
        Assert.InRange(value / 2.5e-31, 1 - 1e-15, 1 + 1e-15);
        number = Digits("1", 400);
        Assert.False(NumberConverter.TryGetDouble(ref number, out value));

        // Rounding 995 with count 1 to two digits carries 9.95 up to 10, leaving the digit 1 with
        // count 2; 1249 rounds down to the two digits 12.
        number = Digits("995", 1);
        NumberConverter.RoundDigits(ref number, 2);
        Assert.Equal(2, number.Count);
        Assert.Equal(1, number.IndexOfZero());
        number = Digits("1249", 1);
        NumberConverter.RoundDigits(ref number, 2);
        Assert.Equal(2, number.IndexOfZero());
    }
}
