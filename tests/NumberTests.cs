using Xunit;

public class NumberTests
{
    [Fact]
    public void WideIntegerExtractsTheLowNineDigits()
    {
        ulong value = 12345678901234567890UL;
        var wide = new Wide128 { wordLow = (uint)value, wordMid = (uint)(value >> 32) };
        Assert.Equal(234567890u, WideIntegerMath.ExtractDigit(ref wide));
        Assert.Equal(12345678901UL, (ulong)wide.wordMid << 32 | wide.wordLow);
        Assert.Equal(0u, wide.wordHigh);
    }
}
