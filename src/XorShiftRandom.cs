/*
 * Implements a four-word xorshift generator: NextRaw shifts and XORs the 32-bit state words x, y,
 * z and w to produce each output, and every Combine overload turns one or two such outputs into a
 * value for its type. Seeding fills the four words from bytes. StepState mixes the words without
 * producing output.
 */
using System.IO;
using System.Runtime.CompilerServices;

public sealed class XorShiftRandom : IBinaryCombiner<ulong>, IBinaryCombiner<uint>, IBinaryCombiner<int>, IBinaryCombiner<BigFloat>, IBinaryCombiner<double>, IBinaryCombiner<float>, IBinaryCombiner<bool>, IBinaryCombiner<XorShiftRandom>
{
  private uint x;
  private uint y;
  private uint z;
  private uint w;
  public XorShiftRandom(NativeSpan<byte> seed)
  {
    Seed(seed);
  }
  /// <summary>
  /// Seeds from a new Guid, so each instance draws its own sequence.
  /// </summary>
  public unsafe XorShiftRandom()
  {
    // A Guid's 16 bytes supply exactly the four 32-bit state words.
    byte[] seed = System.Guid.NewGuid().ToByteArray();
    fixed (byte* start = seed)
    {
      Seed(new NativeSpan<byte>(start, seed.Length));
    }
  }
  private unsafe void Seed(NativeSpan<byte> seed)
  {
    x = UIntCodec.ReadFixedUInt32<IOException>(ref seed);
    y = UIntCodec.ReadFixedUInt32<IOException>(ref seed);
    z = UIntCodec.ReadFixedUInt32<IOException>(ref seed);
    // The last word is read at the span's current start without advancing it, so the seed needs 16
    // bytes.
    w = UIntCodec.ReadUIntAt(seed.Start);
  }
  public double Combine(double min, double max)
  {
    // NextRaw / uint.MaxValue lies in [0, 1], so both min and max can be returned.
    return min + (max - min) * NextRaw() / uint.MaxValue;
  }
  public BigFloat Combine(BigFloat min, BigFloat max)
  {
    return min + (max - min) * new BigFloat(NextRaw()) / BigFloat.MaxUnsignedInt;
  }
  public float Combine(float min, float max)
  {
    return min + (max - min) * NextRaw() / uint.MaxValue;
  }
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public uint NextRaw()
  {
    var t = x ^ x << 11;
    x = y;
    y = z;
    z = w;
    // The new w depends on the old w and on the old x (through t); the other words just shift down
    // one place.
    return w = w ^ w >> 19 ^ (t ^ t >> 8);
  }
  public void StepState()
  {
    // Each addition uses the word updated just before it, so the change spreads from w through to
    // x.
    w += x;
    z += w;
    y += z;
    x += y;
  }
  public bool Combine(bool min, bool max)
  {
    // Both bounds are ignored; only the low bit of the draw matters.
    return (NextRaw() & 1) != 0u;
  }
  public int Combine(int min, int max)
  {
    long range = default;
    var value = (int) NextRaw();
    // A value above max is lowered by the smallest multiple of the range that brings it to max or
    // below. For example, with min 0, max 9 and value 25, the range is 10, and (25-9)/10 gives
    // quotient 1, remainder 6, rounded up to 2, so the result is 25-20=5.
    if (value > max)
    {
      long wide = value;
      range = 1L + max - min;
      return (int) (wide - range * (VarintExtensions.DivideWithRemainder(wide - max, range, out var remainder) + (remainder == 0L ? 0L : 1L)));
    }
    // A value below min is raised by the smallest multiple of the range that reaches min.
    if (value < min)
    {
      long wide = value, span = (1L - min + max), quotient = VarintExtensions.DivideWithRemainder(min - wide, span, out var remainder);
      return (int) (wide + span * (remainder == 0L ? quotient : quotient + 1L));
    }
    return value;
  }
  public uint Combine(uint min, uint max)
  {
    var value = NextRaw();
    if (value > max)
    {
      uint range = 1u + max - min;
      return value - range * (UIntCodec.DivideRemainder(value - max, range, out var remainder) + (remainder == 0u ? 0u : 1u));
    }
    else if (value < min)
    {
      var range = max - (min - 1u);
      return value + range * (UIntCodec.DivideRemainder(min - value, range, out var remainder) + (remainder == 0u ? 0u : 1u));
    }
    return value;
  }
  public ulong Combine(ulong min, ulong max)
  {
    // The sum of two draws spans 0 to 2^33-2 before it is folded into range.
    var value = (ulong) NextRaw() + NextRaw();
    if (value > max)
    {
      ulong range = 1ul + max - min;
      return value - range * (NumberFormat.DivideWithRemainder64(value - max, range, out var remainder) + (remainder == 0ul ? 0ul : 1ul));
    }
    else if (value < min)
    {
      var range = max - (min - 1ul);
      return value + range * (NumberFormat.DivideWithRemainder64(min - value, range, out var remainder) + (remainder == 0ul ? 0ul : 1ul));
    }
    return value;
  }
}
