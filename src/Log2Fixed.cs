/*
 * Wraps a raw 16.16 fixed-point int and takes its logarithm in the same format. It normalizes the
 * value to a mantissa below 1.0 and then evaluates a fixed-point series.
 */
using System;
using System.Runtime.CompilerServices;

public struct Log2Fixed
{
	public int RawValue;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private Log2Fixed(int rawValue) {
		RawValue = rawValue;
	}

	/// <summary>
	/// Computes the logarithm of a 16.16 fixed-point value, in 16.16 fixed point.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int ComputeLogFixed(int value) {
		int sum;
		long zSquared;
		int shift;
		int mantissa = 0;
		// The shift puts the mantissa in [32768, 65536). For example, 65536 (1.0) has 15 leading
		// zeros, so shift 0 becomes 1 and the mantissa is 32768, while 1 gives shift -15 and
		// mantissa 1 << 15.
		shift = 15 - BigFloat.LeadingZeroCount((uint)value);
		if (shift >= 0) {
			shift++;
			mantissa = value >> shift;
		} else if (shift < 0) {
			shift++;
			mantissa = value << -shift;
		}
		int exponentPart = shift * 45426;
		// z is (m - 1) / (m + 1) in 16.16, which lies between about -21845 and 0 for that mantissa
		// range.
		int z = (int)(((long)(mantissa - 65536) << 16) / (mantissa + 65536));
		zSquared = z * z >> 16;
		// Horner steps run from the highest coefficient down to 65536 in zSquared, and the sum is
		// then scaled by 2z.
		sum = 3120;
		sum = (int)((sum * zSquared >> 16) + 3449L);
		sum = (int)((sum * zSquared >> 16) + 3855L);
		sum = (int)((sum * zSquared >> 16) + 4369L);
		sum = (int)((sum * zSquared >> 16) + 5041L);
		sum = (int)((sum * zSquared >> 16) + 5957L);
		sum = (int)((sum * zSquared >> 16) + 7281L);
		sum = (int)((sum * zSquared >> 16) + 9362L);
		sum = (int)((sum * zSquared >> 16) + 13107L);
		sum = (int)((sum * zSquared >> 16) + 21845L);
		sum = (int)((sum * zSquared >> 16) + 65536L);
		sum = (int)((long)sum * (z << 1) >> 16);
		return exponentPart + sum;
	}

	public Log2Fixed Log() {
		// Zero and negative raw values throw.
		if (RawValue < 1) {
			throw new OverflowException();
		}
		return new Log2Fixed(ComputeLogFixed(RawValue));
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Log2Fixed FromRawValue(int rawValue) {
		return new Log2Fixed(rawValue);
	}

	public string FormatValue() {
		return new BigFloat(this).ToDouble().ToString();
	}
}
