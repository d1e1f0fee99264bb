using System;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class BigFloatTests
{
    /// <summary>
    /// Turns each char into its UTF-16 code unit, the form the Parse methods take; for example
    /// "12.5" becomes 49, 50, 46, 53.
    /// </summary>
    static Segment<ushort> Text(string text)
    {
        return new Segment<ushort>(Array.ConvertAll(text.ToCharArray(), c => (ushort)c));
    }

    [Fact]
    public async Task BigFloatComputesAndCasts()
    {
        Assert.Equal(12, (int)(new BigFloat(3) * new BigFloat(4)));
        Assert.Equal(2.5, BigFloat.Divide(10, 4).ToDouble());
        // A denominator above 2^63 once lost the remainder's top bit, and the division never ended.
        Task<double[]> wide = Task.Run(() => new[] { BigFloat.Divide(1, (1uL << 63) + 3).ToDouble(), BigFloat.Divide(ulong.MaxValue - 1, ulong.MaxValue).ToDouble() });
        // The divisions run on a worker task raced against a ten-second delay, so a division that
        // never ends fails this assertion instead of hanging the run. 1/(2^63+3) must land within
        // 1E-34 of 2^-63, and (2^64-2)/(2^64-1) within 1E-15 of 1.
        Assert.True(await Task.WhenAny(wide, Task.Delay(10000)) == wide && Math.Abs((await wide)[0] - 1.0842021724855044E-19) < 1E-34 && Math.Abs((await wide)[1] - 1) < 1E-15);
        Assert.Equal(-3.0, (new BigFloat(7) - new BigFloat(10)).ToDouble());
        // ToInt32 rounds halves away from zero: 2.5 gives 3 and -2.5 gives -3, where rounding to
        // even would give 2 and -2.
        Assert.Equal(3, BigFloat.FromDouble(2.5).ToInt32());
        Assert.Equal(-3, BigFloat.FromDouble(-2.5).ToInt32());
        Assert.Equal(Math.PI, BigFloat.Pi.ToDouble());
        Assert.True(new BigFloat(-2) < new BigFloat(1) && BigFloat.Tau > BigFloat.Pi);
    }

    [Fact]
    public void AnOperandTooSmallToShowCountsAsNothing()
    {
        // 2^-64 lies far below double's 52-bit fraction, so 1 + 2^-64 and 1 - 2^-64 must both
        // convert back to exactly 1.0, while 2^-40 still fits and has to survive.
        Assert.Equal(1.0, (BigFloat.One + (BigFloat.One >> 64)).ToDouble());
        Assert.Equal(1.0, (BigFloat.One - (BigFloat.One >> 64)).ToDouble());
        Assert.Equal(1.0 + Math.Pow(2, -40), (BigFloat.One + (BigFloat.One >> 40)).ToDouble());
    }

    [Fact]
    public void BigFloatRejectsWhatItCannotHold()
    {
        // Out-of-range casts, division by a zero (default) BigFloat and Log2 of zero all raise
        // OverflowException.
        Assert.Throws<OverflowException>(() => (uint)new BigFloat(-1));
        Assert.Throws<OverflowException>(() => (uint)(BigFloat.One << 32));
        Assert.Throws<OverflowException>(() => BigFloat.One / default(BigFloat));
        Assert.Throws<OverflowException>(() => default(BigFloat).Log2());
    }

    [Fact]
    public void ParsesDecimalText()
    {
        // The type argument names the exception that Parse throws on bad text.
        Assert.Equal(12.5, BigFloat.Parse<FormatException>(Text("12.5")).ToDouble());
        Assert.Equal(-0.25, BigFloat.Parse<FormatException>(Text("-0.25")).ToDouble(), 9);
        // The ten symbols stand for the digits 0 to 9 in order, then the decimal point and the
        // minus sign, so "~bc,ag" reads as -12.06.
        Assert.Equal(-12.06, BigFloat.ParseWithSymbols<FormatException>(Text("~bc,ag"), 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', ',', '~').ToDouble(), 9);
        Assert.Throws<FormatException>(() => BigFloat.Parse<FormatException>(Text("1.2.3")));
        // Empty input is rejected rather than read as zero.
        Assert.Throws<FormatException>(() => BigFloat.Parse<FormatException>(default(NativeSpan<ushort>)));
        Assert.Throws<FormatException>(() => BigFloat.Parse<FormatException>(Text("1x")));
    }

    [Fact]
    public void LogsAndPowersOfTwoGoThroughTheTables()
    {
        Assert.Equal(8.0, BigFloat.Exp2(new BigFloat(3)).ToDouble());
        Assert.Equal(0.5, BigFloat.Exp2(new BigFloat(-1)).ToDouble());
        Assert.Equal(3.0, new BigFloat(8).Log2().ToDouble());
        // Log2 of a non-power of two is only checked to six places, and Power, built on these, to
        // five.
        Assert.Equal(Math.Log(3, 2), new BigFloat(3).Log2().ToDouble(), 6);
        Assert.Equal(Math.Sqrt(2), BigFloat.Exp2(BigFloat.FromDouble(0.5)).ToDouble(), 6);
        Assert.Equal(9.0, new BigFloat(3).Power(BigFloat.Two).ToDouble(), 5);
    }

    [Fact]
    public void Log2FixedTakesTheLogarithmInSixteenDotSixteen()
    {
        // Raw values are 16.16 fixed point: 131072 is 2.0, and the result 45427 / 65536 ≈ 0.6931,
        // the natural log of 2.
        Assert.Equal(45427, Log2Fixed.FromRawValue(131072).Log().RawValue);
        Assert.Equal(1.5, new BigFloat(Log2Fixed.FromRawValue(98304)).ToDouble());
        Assert.Throws<OverflowException>(() => Log2Fixed.FromRawValue(0).Log());
    }

    [Fact]
    public unsafe void XorShiftDrawsTheKnownSequenceAndStaysInRange()
    {
        // The four state words are copied into the 16-byte seed in machine byte order.
        byte[] seed = new byte[16];
        uint[] state = { 123456789, 362436069, 521288629, 88675123 };
        Buffer.BlockCopy(state, 0, seed, 0, 16);
        XorShiftRandom random;
        fixed (byte* start = seed)
        {
            random = new XorShiftRandom(new NativeSpan<byte>(start, 16));
        }
        // This seed must always give these first three raw draws.
        Assert.Equal(3701687786u, random.NextRaw());
        Assert.Equal(458299110u, random.NextRaw());
        Assert.Equal(2500872618u, random.NextRaw());
        // Each Combine overload must stay within both inclusive bounds on every one of 200 draws.
        for (int i = 0; i < 200; i++)
        {
            Assert.InRange(random.Combine(10, 19), 10, 19);
            Assert.InRange(random.Combine(1000u, 1009u), 1000u, 1009u);
            Assert.InRange(random.Combine(5000000000ul, 5000000009ul), 5000000000ul, 5000000009ul);
            Assert.InRange(random.Combine(-1.0, 1.0), -1.0, 1.0);
        }
    }

}
