/*
 * Implements a software binary floating-point number: a separate sign, an unsigned 64-bit mantissa
 * kept with bit 63 set for nonzero values, and a 16-bit exponent, with value = mantissa ×
 * 2^exponent. Constructors and FromParts bring integers, doubles and Log2Fixed values into that
 * form, and Normalize, AddMagnitude and SubtractMagnitude restore it after each operation. The
 * arithmetic and comparison operators branch on the signs first and then work on magnitudes;
 * multiplication and division truncate their exact results. Log2 and Exp2 split a value into an
 * integer power of two and a fraction in [0, 1), pass the fraction through the shared static
 * tables, and apply the integer part through the exponent. Parsing builds values digit by digit
 * from UTF-16 code units with these same operators.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

public partial struct BigFloat
{
	/// <summary>
	/// Pi and Tau share a mantissa and Tau's exponent is one higher, so Tau is exactly twice Pi.
	/// </summary>
	public static readonly BigFloat Pi = new BigFloat(Sign.Positive, 14488038916154245685ul, -62);

	public static readonly BigFloat Tau = new BigFloat(Sign.Positive, 14488038916154245685ul, -61);

	/// <summary>
	/// Static initializers run in textual order, so this must stay below Pi; placed above it, Pi
	/// would still be default (zero) and this would come out zero.
	/// </summary>
	public static readonly BigFloat RadiansPerDegree = BigFloat.Pi / new BigFloat(180u);

	public static readonly BigFloat FullCircleDegrees = new BigFloat(360u);

	public static readonly BigFloat EulerNumber = new BigFloat(Sign.Positive, 12535862302449814171ul, -62);

	private static readonly BigFloat Log2E = new BigFloat(Sign.Positive, 13306513097844322304ul, -63);

	public static readonly BigFloat MaxUnsignedInt = new BigFloat(uint.MaxValue);

	public static readonly BigFloat MaxSignedInt = new BigFloat(2147483647u);

	public static readonly BigFloat One = new BigFloat(1u);

	public static readonly BigFloat Two = new BigFloat(2u);

	public static readonly BigFloat Three = new BigFloat(3u);

	public static readonly BigFloat Four = new BigFloat(4u);

	public static readonly BigFloat Five = new BigFloat(5u);

	public static readonly BigFloat Six = new BigFloat(6u);

	public static readonly BigFloat Seven = new BigFloat(7u);

	public static readonly BigFloat Eight = new BigFloat(8u);

	public static readonly BigFloat Nine = new BigFloat(9u);

	public static readonly BigFloat MinusOne = new BigFloat(-1);

	public static readonly BigFloat MinusTwo = new BigFloat(-2);

	public static readonly BigFloat Ten = new BigFloat(10u);

	public static readonly BigFloat Twenty = new BigFloat(20u);

	/// <summary>
	/// Scales the argument in PowerOfTen and is the divisor in Log10.
	/// </summary>
	private static readonly BigFloat Log2Ten = new BigFloat(Sign.Positive, 15319689349413179392ul, -62);

	public static readonly BigFloat Hundred = new BigFloat(100u);

	/// <summary>
	/// For every nonzero value bit 63 is set, so a larger exponent means a larger magnitude; the
	/// comparison operators and MagnitudeAtLeast depend on this.
	/// </summary>
	private ulong mantissa;

	/// <summary>
	/// Example: 1 is stored as mantissa 2^63 with exponent -63.
	/// </summary>
	private short exponent;

	/// <summary>
	/// Polarity alone marks zero; the comparisons, + and - and the conversions test it before
	/// reading mantissa or exponent.
	/// </summary>
	public BigFloat.Sign Polarity;

	/// <summary>
	/// Shared by all values: Log2 passes its fractional part to Logarithms, and Exp2Positive passes
	/// its fraction to Exponentials.
	/// </summary>
	public static PowerOfTwoScale Logarithms = BuildTable(new PowerOfTwoScale());

	public static PowerOfTwoFactory Exponentials = BuildTable(new PowerOfTwoFactory());

	/// <summary>
	/// Samples a table once; 12 bits give 4097 samples, and linear interpolation between them is off
	/// by under 1e-7.
	/// </summary>
	private static T BuildTable<T>(T table) where T : InterpolationTable
	{
		table.Build(12);
		return table;
	}

	public BigFloat(Log2Fixed value)
	{
		// RawValue is read as a count of 2^-16 units, hence exponent -16 below; Normalize then
		// moves the top set bit to bit 63.
		if (value.RawValue > 0)
		{
			Polarity = Sign.Positive;
		}
		else if (value.RawValue < 0)
		{
			Polarity = Sign.Negative;
			value.RawValue = -value.RawValue;
		}
		else
		{
			Polarity = Sign.Zero;
		}
		mantissa = (uint)value.RawValue;
		exponent = -16;
		Normalize();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BigFloat(uint value)
	{
		if (value == 0)
		{
			Polarity = Sign.Zero;
			exponent = 93;
			mantissa = 93uL;
		}
		else
		{
			Polarity = Sign.Positive;
			// Adding 32 lifts the top bit of the 32-bit value to bit 63: for 1, LeadingZeroCount
			// gives 31, so shift is 63, mantissa 2^63 and exponent -63.
			int shift = 32 + BigFloat.LeadingZeroCount(value);
			mantissa = (ulong)value << shift;
			exponent = (short)(-shift);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BigFloat(ulong value)
	{
		if (value == 0uL)
		{
			Polarity = Sign.Zero;
			exponent = 93;
			mantissa = 93uL;
		}
		else
		{
			Polarity = Sign.Positive;
			// The value already spans 64 bits, so the leading-zero count alone normalizes it.
			int shift = BigFloat.LeadingZeroCount(value);
			mantissa = value << shift;
			exponent = (short)(-shift);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BigFloat(BigFloat.Sign sign, ulong significand, short power)
	{
		Polarity = sign;
		mantissa = significand;
		exponent = power;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BigFloat(BigFloat other)
	{
		Polarity = other.Polarity;
		mantissa = other.mantissa;
		exponent = other.exponent;
	}

	private BigFloat(double value)
	{
		if (value == 0.0)
		{
			Polarity = Sign.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		if (value < 0.0)
		{
			Polarity = Sign.Negative;
			value = 0.0 - value;
		}
		else
		{
			Polarity = Sign.Positive;
		}
		BigFloat.DoubleBits bits = new BigFloat.DoubleBits(value);
		ulong pattern = (ulong)bits.BitPattern;
		ulong fraction = pattern & 0xFFFFFFFFFFFFFuL;
		short biasedExponent = (short)(2047 & (ushort)(pattern >> 52));
		// The 52 stored fraction bits get the implicit leading 1 (2^52) added, and since << binds
		// looser than +, the sum is shifted 11 to reach bit 63. 1086 is the bias 1023 plus 63: 1.0
		// has biased exponent 1023, giving mantissa 2^63 and exponent -63.
		mantissa = fraction + 4503599627370496L << 11;
		exponent = (short)(biasedExponent - 1086);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BigFloat(int value)
	{
		if (value == 0)
		{
			Polarity = Sign.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		uint magnitude;
		if (value < 0)
		{
			Polarity = Sign.Negative;
			// Without overflow checking, -int.MinValue stays int.MinValue, and the cast to uint
			// still yields its magnitude 2^31.
			magnitude = (uint)(-value);
		}
		else
		{
			Polarity = Sign.Positive;
			magnitude = (uint)value;
		}
		int shift = 32 + BigFloat.LeadingZeroCount(magnitude);
		mantissa = (ulong)magnitude << shift;
		exponent = (short)(-shift);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private BigFloat(long value)
	{
		if (value == 0L)
		{
			Polarity = Sign.Zero;
			exponent = 93;
			mantissa = 93uL;
			return;
		}
		ulong magnitude;
		if (value < 0L)
		{
			Polarity = Sign.Negative;
			magnitude = (ulong)(-value);
		}
		else
		{
			Polarity = Sign.Positive;
			magnitude = (ulong)value;
		}
		int shift = BigFloat.LeadingZeroCount(magnitude);
		mantissa = magnitude << shift;
		exponent = (short)(-shift);
	}

	public BigFloat Power(BigFloat power)
	{
		// Computed as 2^(log2(this) × power). A zero base returns zero for every power, zero
		// included; a negative base throws.
		if (Polarity == Sign.Positive)
		{
			return Exp2(Log2() * power);
		}
		if (Polarity == Sign.Negative)
		{
			throw new Exception();
		}
		return this;
	}

	public static BigFloat PowerOfTen(BigFloat value)
	{
		return Exp2(Log2Ten * value);
	}

	/// <summary>
	/// Scales by Log2E and raises 2 to the product, so it inherits Exp2's ranges: a result of 2^31
	/// or more throws, and a scaled argument of -2^31 or below gives zero.
	/// </summary>
	public static BigFloat Exponential(BigFloat value)
	{
		return Exp2(Log2E * value);
	}

	/// <summary>
	/// Change of base through log2: a base of 1 has log2 zero, so the division throws
	/// OverflowException, and a base or value that is not positive throws in Log2.
	/// </summary>
	public static BigFloat LogInBase(BigFloat logBase, BigFloat value)
	{
		return value.Log2() / logBase.Log2();
	}

	public static BigFloat Log10(BigFloat value)
	{
		return value.Log2() / Log2Ten;
	}

	public BigFloat Log2()
	{
		// Zero and negative inputs both throw OverflowException.
		if (Polarity != Sign.Positive)
		{
			throw new OverflowException();
		}
		// The value is 2^(63 + exponent) × (1 + f) with f in [0, 1), so the integer part is added
		// to the table's result for f. For 8 (mantissa 2^63, exponent -60) the integer part is 3
		// and f is zero.
		KeyValuePair<BigFloat, int> keyValuePair = SplitLog2();
		return Logarithms.Convert(keyValuePair.Key) + new BigFloat(keyValuePair.Value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private KeyValuePair<BigFloat, int> SplitLog2()
	{
		// Shifting left drops the set bit 63 and leaves the fraction bits; exponent -64 makes them
		// f in [0, 1), and FromParts turns an all-zero fraction into zero.
		return new KeyValuePair<BigFloat, int>(FromParts(Sign.Positive, mantissa << 1, -64), 63 + exponent);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static BigFloat Exp2(BigFloat value)
	{
		if (value.Polarity == Sign.Negative)
		{
			// For a negative input, 2^-x is computed as 1 / 2^x. An exponent above -33 means a
			// magnitude of at least 2^31; that result is returned as zero.
			if (value.exponent > -33)
			{
				return default(BigFloat);
			}
			// value is a by-value copy, so negating it leaves the caller's argument unchanged.
			value.NegateInPlace();
			return BigFloat.One / Exp2Positive(value);
		}
		return Exp2Positive(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static BigFloat Exp2Positive(BigFloat value)
	{
		KeyValuePair<int, BigFloat> keyValuePair = value.SplitExp2();
		// The table sees only the fraction; the integer part is applied by << as an exponent
		// change, which costs no precision.
		return BigFloat.Exponentials.Convert(keyValuePair.Value) << keyValuePair.Key;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private KeyValuePair<int, BigFloat> SplitExp2()
	{
		if (Polarity == Sign.Zero)
		{
			return default(KeyValuePair<int, BigFloat>);
		}
		if (exponent < -63)
		{
			// Below -63 the value is under 1, so every bit is fraction and is shifted right to
			// line up with exponent -64; at -128 or lower all bits would shift out, so the
			// fraction is zero.
			if (exponent >= -127)
			{
				return new KeyValuePair<int, BigFloat>(0, FromParts(Sign.Positive, mantissa >> -(64 + exponent), -64));
			}
			return default(KeyValuePair<int, BigFloat>);
		}
		// An exponent above -33 means 2^31 or more, which the int integer part cannot hold.
		if (exponent > -33)
		{
			throw new OverflowException();
		}
		// Bits worth 1 or more form the integer part and the rest move up into the fraction. For
		// 2.5 (mantissa 0xA000000000000000, exponent -62) the integer part is mantissa >> 62 = 2,
		// and mantissa << 2 leaves 2^63 at exponent -64, i.e. 0.5.
		return new KeyValuePair<int, BigFloat>((int)(mantissa >> -exponent), FromParts(Sign.Positive, mantissa << 64 + exponent, -64));
	}

	public void NegateInPlace()
	{
		if (Polarity == Sign.Positive)
		{
			Polarity = Sign.Negative;
		}
		else if (Polarity == Sign.Negative)
		{
			Polarity = Sign.Positive;
		}
	}

	public BigFloat Negate()
	{
		BigFloat result = new BigFloat(this);
		if (Polarity == Sign.Positive)
		{
			result.Polarity = Sign.Negative;
		}
		else if (Polarity == Sign.Negative)
		{
			result.Polarity = Sign.Positive;
		}
		return result;
	}

	public static explicit operator ulong(BigFloat value)
	{
		// Truncates toward zero. Exponent 0 is the largest that fits, since the value is then the
		// mantissa itself; below -63 the value is under 1. A negative nonzero value throws.
		if (value.Polarity == Sign.Zero)
		{
			return 0uL;
		}
		if (value.Polarity < 0)
		{
			throw new OverflowException();
		}
		if (value.exponent < -63)
		{
			return 0uL;
		}
		if (value.exponent > 0)
		{
			throw new OverflowException();
		}
		return value.mantissa >> -value.exponent;
	}

	public static explicit operator uint(BigFloat value)
	{
		if (value.Polarity == Sign.Zero)
		{
			return 0u;
		}
		if (value.Polarity < 0)
		{
			throw new OverflowException();
		}
		if (value.exponent < -63)
		{
			return 0u;
		}
		// Exponent -32 or less keeps the value under 2^32.
		if (value.exponent > -32)
		{
			throw new OverflowException();
		}
		return (uint)(value.mantissa >> -value.exponent);
	}

	public static explicit operator Log2Fixed(BigFloat value)
	{
		if (value.Polarity == Sign.Zero)
		{
			return default(Log2Fixed);
		}
		// Produces RawValue in 2^-16 units, truncated: below -79 the value is under 2^-16, and
		// above -49 it is 2^15 or more, which the int raw value cannot hold.
		if (value.exponent < -79)
		{
			return default(Log2Fixed);
		}
		if (value.exponent > -49)
		{
			throw new OverflowException();
		}
		int raw = (int)(value.mantissa >> -value.exponent - 16);
		if (value.Polarity > Sign.Zero)
		{
			return Log2Fixed.FromRawValue(raw);
		}
		return Log2Fixed.FromRawValue(-raw);
	}

	public static explicit operator int(BigFloat value)
	{
		if (value.Polarity == Sign.Zero)
		{
			return 0;
		}
		// Truncates the magnitude toward zero and then applies the sign; an exponent above -33
		// means 2^31 or more.
		if (value.exponent < -63)
		{
			return 0;
		}
		if (value.exponent > -33)
		{
			throw new OverflowException();
		}
		int result = (int)(value.mantissa >> -value.exponent);
		if (value.Polarity > Sign.Zero)
		{
			return result;
		}
		return -result;
	}

	public int ToInt32()
	{
		if (Polarity == Sign.Zero)
		{
			return 0;
		}
		if (exponent > -33)
		{
			throw new OverflowException();
		}
		// Rounds to nearest with ties away from zero. Exponent -64 means a magnitude in [0.5, 1),
		// which rounds to ±1, the sbyte value of Polarity; smaller magnitudes round to 0.
		if (exponent < -63)
		{
			if (exponent < -64)
			{
				return 0;
			}
			return (sbyte)Polarity;
		}
		// halves is floor(2 × |x|), so its low bit is the half bit. For 2.5 (exponent -62) halves
		// is 5, giving 2 plus 1, i.e. 3.
		uint halves = (uint)(mantissa >> -exponent - 1);
		int result = (int)(halves >> 1);
		if ((halves & 1) != 0)
		{
			// checked makes a magnitude that rounds up to 2^31 throw OverflowException instead of
			// wrapping.
			result = checked(result + 1);
		}
		if (Polarity > Sign.Zero)
		{
			return result;
		}
		return -result;
	}

	public static bool operator >=(BigFloat left, BigFloat right)
	{
		// Sign decides first; between two positives the exponent decides and then the mantissa,
		// which holds only because both are normalized. For two negatives the order flips, and two
		// zeros compare equal.
		if (left.Polarity > 0)
		{
			if (right.Polarity > 0)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return left.mantissa >= right.mantissa;
			}
			return true;
		}
		if (left.Polarity < 0)
		{
			if (right.Polarity < 0)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return right.mantissa >= left.mantissa;
			}
			return false;
		}
		if (right.Polarity > 0)
		{
			return false;
		}
		return true;
	}

	public static bool operator >(BigFloat left, BigFloat right)
	{
		if (left.Polarity > 0)
		{
			if (right.Polarity > 0)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return left.mantissa > right.mantissa;
			}
			return true;
		}
		if (left.Polarity < 0)
		{
			if (right.Polarity < 0)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return right.mantissa > left.mantissa;
			}
			return false;
		}
		// A zero left is greater only than a negative right.
		if (right.Polarity > 0)
		{
			return false;
		}
		if (right.Polarity < 0)
		{
			return true;
		}
		return false;
	}

	public static bool operator <=(BigFloat left, BigFloat right)
	{
		if (left.Polarity > 0)
		{
			if (right.Polarity > 0)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return left.mantissa <= right.mantissa;
			}
			return false;
		}
		if (left.Polarity < 0)
		{
			if (right.Polarity < 0)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return right.mantissa <= left.mantissa;
			}
			return true;
		}
		if (right.Polarity > 0)
		{
			return true;
		}
		if (right.Polarity < 0)
		{
			return false;
		}
		return true;
	}

	public static bool operator <(BigFloat left, BigFloat right)
	{
		if (left.Polarity > 0)
		{
			if (right.Polarity > 0)
			{
				if (left.exponent > right.exponent)
				{
					return false;
				}
				if (right.exponent > left.exponent)
				{
					return true;
				}
				return left.mantissa < right.mantissa;
			}
			return false;
		}
		if (left.Polarity < 0)
		{
			if (right.Polarity < 0)
			{
				if (left.exponent > right.exponent)
				{
					return true;
				}
				if (right.exponent > left.exponent)
				{
					return false;
				}
				return right.mantissa < left.mantissa;
			}
			return true;
		}
		if (right.Polarity > 0)
		{
			return true;
		}
		return false;
	}

	public static BigFloat operator <<(BigFloat value, int shift)
	{
		BigFloat result = value;
		// Multiplies by 2^shift through the exponent alone; checked makes an exponent outside
		// short's range throw OverflowException. A zero keeps Polarity Zero.
		result.exponent = checked((short)(result.exponent + (short)shift));
		return result;
	}

	public static BigFloat operator >>(BigFloat value, int shift)
	{
		BigFloat result = value;
		result.exponent = checked((short)(result.exponent - (short)shift));
		return result;
	}

	public void DivideInPlace(BigFloat divisor)
	{
		if (divisor.Polarity == Sign.Zero)
		{
			throw new OverflowException();
		}
		// Only the divisor's top 32 bits are used: a mantissa in [2^63, 2^64) divided by one in
		// [2^31, 2^32) gives a quotient in (2^31, 2^33) with about 32 significant bits, and the
		// +32 accounts for the dropped divisor bits.
		exponent = checked((short)(exponent - (short)(divisor.exponent + 32)));
		mantissa /= divisor.mantissa >> 32;
		// Signs multiply as -1, 0 and +1, so a zero dividend yields zero.
		Polarity = (BigFloat.Sign)((sbyte)Polarity * (sbyte)divisor.Polarity);
		// The quotient's high word is 0 or 1, so the shift is 32 or 31 and restores bit 63. For
		// 1/1: 2^63 / 2^31 = 2^32 at exponent -32, high word 1, shift 31, giving 2^63 at exponent
		// -63.
		int shift = BigFloat.LeadingZeroCount((uint)(mantissa >> 32));
		mantissa <<= shift;
		exponent = checked((short)(exponent - (short)shift));
	}

	public static BigFloat operator /(BigFloat left, BigFloat right)
	{
		// left is a by-value copy, so the caller's operand is unchanged.
		left.DivideInPlace(right);
		return left;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void Normalize()
	{
		// An all-zero mantissa, such as an exact cancellation in subtraction, turns the value into
		// zero and leaves the exponent as it is.
		int shift = BigFloat.LeadingZeroCount(mantissa);
		if (shift >= 64)
		{
			Polarity = Sign.Zero;
			return;
		}
		mantissa <<= shift;
		exponent = checked((short)(exponent - (short)shift));
	}

	public static BigFloat operator *(BigFloat left, BigFloat right)
	{
		// The mantissa product equals its upper 64 bits × 2^64, hence the +64. Only high × high
		// and the top halves of the cross terms are kept; low × low and carries from the dropped
		// bits are omitted, so the result can sit slightly below the exact upper bits.
		left.exponent = checked((short)(left.exponent + (short)(right.exponent + 64)));
		ulong leftHigh = left.mantissa >> 32;
		ulong leftLow = left.mantissa - (leftHigh << 32);
		ulong rightHigh = right.mantissa >> 32;
		ulong rightLow = right.mantissa - (rightHigh << 32);
		left.mantissa = leftHigh * rightHigh + ((leftHigh * rightLow) >> 32) + ((leftLow * rightHigh) >> 32);
		left.Polarity = (BigFloat.Sign)((sbyte)left.Polarity * (sbyte)right.Polarity);
		// Two factors in [2^63, 2^64) give a product in [2^126, 2^128), so at most one shift
		// restores bit 63.
		if ((left.mantissa & 0x8000000000000000uL) == 0)
		{
			left.mantissa <<= 1;
			left.exponent--;
		}
		return left;
	}

	public static BigFloat operator -(BigFloat left, BigFloat right)
	{
		// The operand with the larger magnitude is always the one modified, since
		// SubtractMagnitude needs that to avoid going below zero; the result then takes the sign
		// of the exact difference.
		if (left.Polarity > 0)
		{
			if (right.Polarity > 0)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.SubtractMagnitude(right);
					return left;
				}
				right.SubtractMagnitude(left);
				right.Polarity = Sign.Negative;
				return right;
			}
			if (right.Polarity < 0)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.AddMagnitude(right);
					return left;
				}
				right.AddMagnitude(left);
				right.Polarity = Sign.Positive;
				return right;
			}
			// right is zero, so left is the result.
			return left;
		}
		if (left.Polarity < 0)
		{
			if (right.Polarity > 0)
			{
				if (right.MagnitudeAtLeast(left))
				{
					right.AddMagnitude(left);
					right.Polarity = Sign.Negative;
					return right;
				}
				left.AddMagnitude(right);
				return left;
			}
			if (right.Polarity < 0)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.SubtractMagnitude(right);
					return left;
				}
				right.SubtractMagnitude(left);
				right.Polarity = Sign.Positive;
				return right;
			}
			return left;
		}
		// left is zero, so the result is -right, or zero when right is zero too.
		right.NegateInPlace();
		return right;
	}

	public static BigFloat operator +(BigFloat left, BigFloat right)
	{
		// Same signs add magnitudes; opposite signs subtract the smaller from the larger, which
		// keeps its own sign. A zero operand returns the other one unchanged.
		if (left.Polarity > 0)
		{
			if (right.Polarity > 0)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.AddMagnitude(right);
					return left;
				}
				right.AddMagnitude(left);
				return right;
			}
			if (right.Polarity < 0)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.SubtractMagnitude(right);
					return left;
				}
				right.SubtractMagnitude(left);
				return right;
			}
			return left;
		}
		if (left.Polarity < 0)
		{
			if (right.Polarity > 0)
			{
				if (right.MagnitudeAtLeast(left))
				{
					right.SubtractMagnitude(left);
					return right;
				}
				left.SubtractMagnitude(right);
				return left;
			}
			if (right.Polarity < 0)
			{
				if (left.MagnitudeAtLeast(right))
				{
					left.AddMagnitude(right);
					return left;
				}
				right.AddMagnitude(left);
				return right;
			}
			return left;
		}
		return right;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool MagnitudeAtLeast(BigFloat other)
	{
		// Compares magnitudes only and assumes both values are normalized and nonzero.
		if (exponent > other.exponent)
		{
			return true;
		}
		if (other.exponent > exponent)
		{
			return false;
		}
		return mantissa >= other.mantissa;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void CopyFrom(BigFloat other)
	{
		mantissa = other.mantissa;
		exponent = other.exponent;
		Polarity = other.Polarity;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void AddMagnitude(BigFloat other)
	{
		// Both magnitudes are halved before adding so two mantissas with bit 63 set cannot
		// overflow, and the exponent rises by one to compensate; this mantissa's lowest bit is
		// lost. For 1 + 1: exponent -63 becomes -62 and 2^62 + 2^62 = 2^63, i.e. 2.
		exponent = checked((short)(exponent + 1));
		// A shift of 64 or more would wrap, so an operand that far below counts as nothing.
		mantissa = (exponent - other.exponent >= 64 ? 0uL : other.mantissa >> exponent - other.exponent) + (mantissa >> 1);
		// A sum below 2^63 did not need the halving, so it is undone.
		if ((mantissa & 0x8000000000000000uL) == 0)
		{
			mantissa <<= 1;
			exponent--;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void SubtractMagnitude(BigFloat other)
	{
		// Requires this magnitude to be at least other's, as each caller checks with
		// MagnitudeAtLeast; other is aligned to this exponent and its shifted-out bits are
		// dropped. An equal pair leaves 0, which Normalize turns into zero.
		mantissa -= exponent - other.exponent >= 64 ? 0uL : other.mantissa >> exponent - other.exponent;
		Normalize();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int LeadingZeroCount(ulong value)
	{
		// Returning 64 for zero is what lets Normalize detect an all-zero mantissa.
		if (value == 0)
		{
			return 64;
		}
		uint high = (uint)(value >> 32);
		uint word = ((high != 0) ? high : ((uint)value));
		int bias = ((high != 0) ? 1054 : 1086);
		// Adding word to the bit pattern of 2^52, the double subtracted next, gives exactly 2^52 +
		// word, so after the subtraction the double equals word and its biased exponent is 1023
		// plus the index of word's top bit. 1054 = 1023 + 31; 1086 adds 32 when only the low word
		// is set. For value 1: 1086 - 1023 = 63.
		DoubleBits bits = new DoubleBits(4841369599423283200L + word);
		bits.FloatValue -= 4.503599627370496E+15;
		return bias - (int)(bits.BitPattern >> 52);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int LeadingZeroCount(uint value)
	{
		if (value == 0)
		{
			return 32;
		}
		// Same conversion as the ulong overload; for 1 the exponent field is 1023 and 1054 - 1023
		// = 31.
		DoubleBits bits = new DoubleBits(4841369599423283200L + value);
		bits.FloatValue -= 4.503599627370496E+15;
		return 1054 - (int)(bits.BitPattern >> 52);
	}

	public static BigFloat Divide(ulong numerator, ulong denominator)
	{
		// Integer quotient plus the remainder's binary fraction; a zero denominator throws from
		// the ulong division.
		ulong quotient = numerator / denominator;
		return new BigFloat(quotient) + FractionOf(numerator - quotient * denominator, denominator);
	}

	public static BigFloat FractionOf(ulong numerator, ulong denominator)
	{
		// Returns early because with a zero numerator the loop would never set bit 63. The loop
		// expects numerator < denominator, as Divide's remainder is.
		if (numerator == 0)
		{
			return default(BigFloat);
		}
		short power = 0;
		ulong bits = 0uL;
		do
		{
			// Long division, one quotient bit per step, until bit 63 is set; power counts the
			// steps. For 1/2: the first bit is 1 at power -1, and 63 more steps give 2^63 at -64,
			// i.e. 0.5.
			bits <<= 1;
			power--;
			// The bit shifted out of the top still counts: then the remainder exceeds any denominator.
			bool carry = (numerator & 0x8000000000000000uL) != 0;
			numerator <<= 1;
			if (carry || numerator >= denominator)
			{
				bits++;
				numerator -= denominator;
			}
		}
		while ((bits & 0x8000000000000000uL) == 0);
		return new BigFloat(Sign.Positive, bits, power);
	}

	public unsafe static BigFloat Parse<E>(Segment<ushort> text) where E : Exception, new()
	{
		// fixed pins the element so the raw pointer range stays valid while parsing.
		fixed (ushort* start = &text.GetRef())
		{
			return Parse<E>(new NativeSpan<ushort>(start, text.Length));
		}
	}

	public unsafe static BigFloat Parse<E>(NativeSpan<ushort> text) where E : Exception, new()
	{
		// Accepts an optional leading '-' (45), digits '0' to '9' (48 to 57) and at most one '.'
		// (46); an empty range, a second point or any other unit throws a new E. A lone '-' or '.'
		// parses to zero.
		if (text.Start >= text.End)
		{
			throw new E();
		}
		ushort* ptr = text.Start;
		bool negative = false;
		if (*ptr == 45)
		{
			negative = true;
			ptr++;
		}
		BigFloat result = default(BigFloat);
		bool afterPoint = false;
		BigFloat divisor = BigFloat.Ten;
		while (ptr < text.End)
		{
			ushort symbol = *ptr++;
			if (symbol == 46)
			{
				if (afterPoint)
				{
					throw new E();
				}
				afterPoint = true;
				continue;
			}
			if (symbol < 48 || symbol > 57)
			{
				throw new E();
			}
			BigFloat digit = new BigFloat((uint)(symbol - 48));
			if (afterPoint)
			{
				// Each fractional digit adds digit / 10^k, with divisor holding 10^k; since
				// division keeps about 32 bits, long fractions collect truncation.
				result += digit / divisor;
				divisor *= BigFloat.Ten;
			}
			else
			{
				// Horner step: "12" becomes 1 × 10 + 2.
				result = result * BigFloat.Ten + digit;
			}
		}
		if (!negative)
		{
			return result;
		}
		return result.Negate();
	}

	/// <summary>
	/// Same grammar as Parse, with every code unit supplied by the caller.
	/// </summary>
	public unsafe static BigFloat ParseWithSymbols<E>(Segment<ushort> text, ushort zero, ushort one, ushort two, ushort three, ushort four, ushort five, ushort six, ushort seven, ushort eight, ushort nine, ushort decimalPoint, ushort minus) where E : Exception, new()
	{
		fixed (ushort* start = &text.GetRef())
		{
			return ParseWithSymbolsRange<E>(new NativeSpan<ushort>(start, text.Length), zero, one, two, three, four, five, six, seven, eight, nine, decimalPoint, minus);
		}
	}

	public unsafe static BigFloat ParseWithSymbolsRange<E>(NativeSpan<ushort> text, ushort zero, ushort one, ushort two, ushort three, ushort four, ushort five, ushort six, ushort seven, ushort eight, ushort nine, ushort decimalPoint, ushort minus) where E : Exception, new()
	{
		if (text.Start >= text.End)
		{
			throw new E();
		}
		ushort* ptr = text.Start;
		bool negative = false;
		if (*ptr == minus)
		{
			negative = true;
			ptr++;
		}
		BigFloat result = default(BigFloat);
		bool afterPoint = false;
		BigFloat divisor = BigFloat.Ten;
		while (ptr < text.End)
		{
			ushort symbol = *ptr++;
			// The point is tested before any digit, so if a digit parameter shares its code unit,
			// the point wins.
			if (symbol == decimalPoint)
			{
				if (afterPoint)
				{
					throw new E();
				}
				afterPoint = true;
				continue;
			}
			if (symbol == zero)
			{
				// A zero adds nothing after the point, so only the place value moves on; before
				// the point it only scales by ten.
				if (afterPoint)
				{
					divisor *= BigFloat.Ten;
					continue;
				}
				result *= BigFloat.Ten;
				continue;
			}
			if (symbol == one)
			{
				if (afterPoint)
				{
					result += BigFloat.One / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.One;
				}
				continue;
			}
			if (symbol == two)
			{
				if (afterPoint)
				{
					result += BigFloat.Two / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Two;
				}
				continue;
			}
			if (symbol == three)
			{
				if (afterPoint)
				{
					result += BigFloat.Three / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Three;
				}
				continue;
			}
			if (symbol == four)
			{
				if (afterPoint)
				{
					result += BigFloat.Four / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Four;
				}
				continue;
			}
			if (symbol == five)
			{
				if (afterPoint)
				{
					result += BigFloat.Five / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Five;
				}
				continue;
			}
			if (symbol == six)
			{
				if (afterPoint)
				{
					result += BigFloat.Six / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Six;
				}
				continue;
			}
			if (symbol == seven)
			{
				if (afterPoint)
				{
					result += BigFloat.Seven / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Seven;
				}
				continue;
			}
			if (symbol == eight)
			{
				if (afterPoint)
				{
					result += BigFloat.Eight / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Eight;
				}
				continue;
			}
			if (symbol == nine)
			{
				if (afterPoint)
				{
					result += BigFloat.Nine / divisor;
					divisor *= BigFloat.Ten;
				}
				else
				{
					result = result * BigFloat.Ten + BigFloat.Nine;
				}
				continue;
			}
			throw new E();
		}
		if (!negative)
		{
			return result;
		}
		return result.Negate();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public BigFloat Abs()
	{
		// Zero stays zero; any other sign becomes Positive.
		return new BigFloat((Polarity == Sign.Zero) ? Sign.Zero : Sign.Positive, mantissa, exponent);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BigFloat(int value)
	{
		return new BigFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BigFloat(long value)
	{
		return new BigFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BigFloat(uint value)
	{
		return new BigFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BigFloat(ulong value)
	{
		return new BigFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BigFloat(byte value)
	{
		return new BigFloat((uint)value);
	}

	public static explicit operator double(BigFloat value)
	{
		if (value.Polarity == Sign.Zero)
		{
			return 0.0;
		}
		// Biased exponent = exponent + 1086; a negative sum fails the checked ushort conversion
		// and one above 2047 fails the mask test, both throwing OverflowException.
		ushort biasedExponent = checked((ushort)(value.exponent + 1086));
		if ((biasedExponent & 0x7FF) != biasedExponent)
		{
			throw new OverflowException();
		}
		// Drops the implicit bit 63 and truncates the remaining bits to 52. For 1: -63 + 1086 =
		// 1023 and the masked fraction is 0, the bit pattern of 1.0.
		BigFloat.DoubleBits bits = new BigFloat.DoubleBits((long)(((value.mantissa >> 11) & 0xFFFFFFFFFFFFFuL) | ((ulong)biasedExponent << 52)));
		if (value.Polarity > Sign.Zero)
		{
			return bits.FloatValue;
		}
		return 0.0 - bits.FloatValue;
	}

	public double ToDouble()
	{
		return (double)this;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static BigFloat FromParts(BigFloat.Sign sign, ulong significand, short power)
	{
		// Unlike the private constructor, this normalizes, so any significand is accepted and an
		// all-zero one gives zero.
		BigFloat result = new BigFloat(sign, significand, power);
		result.Normalize();
		return result;
	}

	public static BigFloat FromDouble(double value)
	{
		return new BigFloat(value);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static explicit operator BigFloat(short value)
	{
		// A short argument binds to the public int constructor.
		return new BigFloat(value);
	}

	public string ToDebugString()
	{
		// Writes the sign, the top 16 mantissa bits in binary, then "...*2^" and the exponent; the
		// exponent applies to the full 64-bit mantissa, not to the 16 bits shown.
		StringBuilder stringBuilder = new StringBuilder();
		if ((sbyte)Polarity < 0)
		{
			stringBuilder.Append('-');
		}
		stringBuilder.Append(Convert.ToString((int)(ushort)(mantissa >> 48), 2));
		stringBuilder.Append('.');
		stringBuilder.Append('.');
		stringBuilder.Append('.');
		stringBuilder.Append('*');
		stringBuilder.Append('2');
		stringBuilder.Append('^');
		stringBuilder.Append(exponent);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// The sign as -1, 0 and +1, so that default(BigFloat) is zero.
	/// </summary>
	public enum Sign : sbyte
	{
		/// <summary>
		/// As sbyte the signs multiply to the sign of a product, which * and DivideInPlace use.
		/// </summary>
		Negative = -1,
		Zero = 0,
		Positive = 1
	}

	/// <summary>
	/// Both fields start at offset 0, so writing one and reading the other reinterprets the same 64
	/// bits between long and double.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	private struct DoubleBits
	{
		[FieldOffset(0)]
		public long BitPattern;

		[FieldOffset(0)]
		public double FloatValue;

		public DoubleBits(long bitPattern)
		{
			// A struct constructor must assign every field; the later write is the one that
			// remains.
			FloatValue = 0.0;
			BitPattern = bitPattern;
		}

		public DoubleBits(double value)
		{
			BitPattern = 0L;
			FloatValue = value;
		}
	}
}
