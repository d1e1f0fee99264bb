/// <summary>
/// Approximates a function on [0, 1] with a table of 2^bits + 1 samples from Evaluate and linear
/// interpolation between neighbouring samples; Build must run before Convert, and PowerOfTwoFactory
/// supplies 2^x as the function.
/// </summary>
public abstract class InterpolationTable: IConverter<BigFloat, BigFloat> {
   private int bits;
   public BigFloat[] table;

   public int GetBits() {
      return bits;
   }

   protected abstract BigFloat Evaluate(double position);

   public void SetBits(int value) {
      bits = value;
      // One extra entry holds the sample at position 1; for example, 3 bits gives 9 entries at 0,
      // 1/8, up to 8/8.
      table = new BigFloat[(1 << value) + 1];
   }

   public void Build(int bitCount) {
      SetBits(bitCount);
      double scale = (uint)(1 << bitCount);
      for (int index = 0; index < table.Length; index++) {
         table[index] = Evaluate(index / scale);
      }
   }

   public BigFloat Convert(BigFloat value) {
      BigFloat shifted = value << bits;
      // The integer part of the shifted value picks the lower sample and the remainder weights the
      // step toward the next one.
      uint index = (uint)shifted;
      BigFloat fraction = shifted - new BigFloat(index);
      // An exact hit returns the sample directly, which also avoids reading index + 1 past the
      // last entry.
      if (fraction.Polarity == 0) {
         return table[(int)index];
      }
      BigFloat lower = table[(int)index];
      BigFloat upper = table[(int)(index + 1)];
      return lower + fraction * (upper - lower);
   }
}

/// <summary>
/// The Exponentials table of BigFloat: 2^x sampled on [0, 1].
/// </summary>
public sealed class PowerOfTwoFactory: InterpolationTable {
   protected override BigFloat Evaluate(double value) {
      return BigFloat.FromDouble(MathHelpers.Pow(2d, value));
   }
}
