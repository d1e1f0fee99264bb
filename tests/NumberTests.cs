/*
 * Checks assorted numeric helpers: 128-bit digit extraction, MD5 and SHA-256 through the
 * BlockHasher interface, hash mixing, TaggedValue equality, bit packing, the assembly key, digit
 * and hex formatting, base64 length estimates and hex colour parsing. Digest feeds ASCII text to a
 * hasher, reads the digest and formats it as lowercase hex for comparison with known values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class NumberTests
{
    [Fact]
    public void WideIntegerExtractsTheLowNineDigits()
    {
        ulong value = 12345678901234567890UL;
        // The 64-bit value is split into low and middle 32-bit words, and the high word stays
        // zero.
        var wide = new Wide128 { wordLow = (uint)value, wordMid = (uint)(value >> 32) };
        // The call returns the value mod 10^9, 234567890, and leaves the quotient 12345678901 in
        // the words.
        Assert.Equal(234567890u, WideIntegerMath.ExtractNineDigits(ref wide));
        Assert.Equal(12345678901UL, (ulong)wide.wordMid << 32 | wide.wordLow);
        Assert.Equal(0u, wide.wordHigh);
    }

    static string Digest(BlockHasher hasher, string text)
    {
        byte[] input = Encoding.ASCII.GetBytes(text);
        hasher.Update(input, 0, input.Length);
        byte[] output = new byte[hasher.GetDigestSize()];
        // Read writes the whole digest at offset 0; a later test shows the hasher starts afresh
        // after this.
        hasher.Read(output, 0);
        return BitConverter.ToString(output).Replace("-", "").ToLowerInvariant();
    }

    [Fact]
    public void Md5DigestsTextAndContinuesFromAClone()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Digest(new Md5Digest(), "abc"));
        Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Digest(new Md5Digest(), ""));
        var md5 = new Md5Digest();
        md5.Update(new byte[] { (byte)'a', (byte)'b' }, 0, 2);
        // The copy taken after "ab" finishes to the digest of "abc", and so does the original
        // afterwards, so finishing the copy leaves the original's state alone.
        var clone = (Md5Digest)md5.Copy();
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Digest(clone, "c"));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Digest(md5, "c"));
    }

    [Fact]
    public void Sha256DigestsOneAndTwoBlocks()
    {
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Digest(new Sha256Digest(), "abc"));
        // This 56-byte message needs a second block once padding and length are added.
        Assert.Equal("248d6a61d20638b8e5c026930c3e6039a33ce45964ff2167f6ecedd419db06c1",
            Digest(new Sha256Digest(), "abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq"));
    }

    [Fact]
    public void DigestsPadAcrossABlockAndStartAfreshAfterRead()
    {
        // 56 bytes leave no room for the length in the first block; Read resets the instance.
        string text = new string('a', 56);
        var md5 = new Md5Digest();
        Assert.Equal("3b0c8ac703f828b04c6c197006d17218", Digest(md5, text));
        // Hashing "abc" on the same instance gives the plain "abc" digest, so nothing is carried
        // over from the first message.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Digest(md5, "abc"));
        var sha = new Sha256Digest();
        Assert.Equal("b35439a4ac6f0948b6d6f9e3c6af0f5f590ce20f1bde7090ef7970686ec6738a", Digest(sha, text));
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Digest(sha, "abc"));
    }

    [Fact]
    public void SmallHelpersComputeTheirValues()
    {
        // 5 / 3 ≈ 1.67 rounds to 2, and 5 - 2·3 = -1, so the quotient is rounded to nearest rather
        // than truncated, which would give 2.
        Assert.Equal(-1f, SingleMath.Remainder(5f, 3f));
        Assert.Equal(33, HashMixer.MixHash(1, 0));
        // CombineHash must agree with MixHash for the same inputs.
        Assert.Equal(HashMixer.MixHash(7, 3), HashHelper.CombineHash(7, 3));
        Assert.True(new TaggedValue("a", 1).Equals(new TaggedValue("a", 1)));
        Assert.False(new TaggedValue("a", 1).Equals(new TaggedValue("a", 2)));
        // Equality holds with a null tag and through the object overload as well.
        Assert.True(new TaggedValue(null, 1).Equals((object)new TaggedValue(null, 1)));
        Assert.True(DigitChecks.IsDigit('9'));
        Assert.False(DigitChecks.IsDigit('/'));
        // Bits come out most significant first: 6 is 00000110.
        Assert.Equal(new[] { false, false, false, false, false, true, true, false }, new ByteBits(6).ToBits());
        var bits = new ByteBits(0);
        // Packing reads the same order, so 1, 0, 1, 1 becomes binary 1011 = 11.
        bits.PackBits(new[] { true, false, true, true });
        Assert.Equal(11, (byte)bits);
    }

    [Fact]
    public async Task AssemblyKeyIsGivenOnlyInsideTheAssembly()
    {
        var context = new SynchronizationContext();
        // A key computed through PostFunc on a plain context must be non-zero and the same each
        // time, while a direct call gives 0.
        long key = await context.PostFunc(AssemblyFingerprint.ComputeAssemblyKey);
        Assert.NotEqual(0L, key);
        Assert.Equal(key, await context.PostFunc(AssemblyFingerprint.ComputeAssemblyKey));
        Assert.Equal(0L, AssemblyFingerprint.ComputeAssemblyKey());
    }

    [Fact]
    public void NumberFormatWritesDigitsAndHex()
    {
        byte[] digits = new byte[5];
        // The digits fill the whole buffer, with zeros on the left: 407 in five bytes becomes
        // "00407".
        NumberFormat.WriteUInt64Digits(407, digits);
        Assert.Equal("00407", Encoding.ASCII.GetString(digits));
        byte[] grouped = new byte[9];
        // Commas go between groups of three, and the buffer is sized exactly to the nine
        // characters.
        NumberFormat.WriteUInt64DigitsWithSeparators(1234567, grouped);
        Assert.Equal("1,234,567", Encoding.ASCII.GetString(grouped));
        byte[] hex = new byte[4];
        // Each call writes two digits at the given offset, in the case that the flag selects.
        NumberFormat.WriteHexDigits(0x3F, hex, 0, HeaderFlags.Lower);
        NumberFormat.WriteHexDigits(0xA5, hex, 2, HeaderFlags.Upper);
        Assert.Equal("3fA5", Encoding.ASCII.GetString(hex));
        Assert.Equal(2, new AggregateException(new Exception(), new Exception()).GetInnerExceptions().Count);
        Assert.Equal((nint)15, (nint)((NativePointer)3u * 5u));
    }

    [Fact]
    public void Base64SizesEstimateLengths()
    {
        // Ten bytes make four started groups of three, and four characters per group gives 16.
        // Negative lengths are rejected.
        Assert.Equal(16, Base64Sizes.EstimateEncodedLength(10));
        Assert.Equal(6, Base64Sizes.EstimateDecodedLength(10));
        Assert.Throws<ArgumentOutOfRangeException>(() => Base64Sizes.EstimateEncodedLength(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => Base64Sizes.EstimateDecodedLength(-1));
    }

    [Fact]
    public void HexColorParsesAndWritesHex()
    {
        // A leading '#' is accepted, and eight digits read as AARRGGBB: 80, FF, 10 and CC give
        // 128, 255, 16 and 204.
        var color = HexColor.ParseHex("#80FF10CC");
        Assert.Equal(new[] { 128, 255, 16, 204 }, new int[] { color.A, color.R, color.G, color.B });
        // ToHex writes RRGGBB without alpha.
        Assert.Equal("1234AB", System.Drawing.Color.FromArgb(18, 52, 171).ToHex());
        // With factor 0.5, each channel doubles and red is capped at 255: 200, 64 and 32 give FF,
        // 80 and 40.
        Assert.Equal("FF8040", System.Drawing.Color.FromArgb(200, 64, 32).ScaleBrightness(0.5f).ToHex());
        Assert.Throws<FormatException>(() => HexColor.ParseHex("12345"));
        Assert.Throws<FormatException>(() => HexColor.ParseHex("GG0000"));
    }
}
