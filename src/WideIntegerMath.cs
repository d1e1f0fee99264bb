using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

internal static class WideIntegerMath
{
	/// <summary>
	/// Divides the 64-bit value high:low by one billion, leaving the quotient in low and
	/// returning the remainder; high must stay below one billion or the quotient overflows uint.
	/// </summary>
	private static uint DivideByBillion(uint high, ref uint low)
	{
		ulong dividend = (ulong)high << 32 | low;
		low = (uint)(dividend / 1000000000UL);
		return (uint)(dividend % 1000000000UL);
	}

	/// <summary>
	/// Long division from the high word down, each remainder feeding the next word; value keeps the
	/// quotient and the result is the value modulo one billion.
	/// </summary>
	internal static uint ExtractNineDigits(ref Wide128 value)
	{
		uint highRemainder = WideIntegerMath.DivideByBillion(0U, ref value.wordHigh);
		uint midRemainder = WideIntegerMath.DivideByBillion(highRemainder, ref value.wordMid);
		return WideIntegerMath.DivideByBillion(midRemainder, ref value.wordLow);
	}

	internal static void AddToValue(ref Wide128 value, uint addend)
	{
		if (WideIntegerMath.AddWithCarry(ref value.wordLow, addend))
		{
			if (WideIntegerMath.AddWithCarry(ref value.wordMid, 1U))
			{
				WideIntegerMath.AddWithCarry(ref value.wordHigh, 1U);
			}
		}
	}

	private static bool AddWithCarry(ref uint target, uint addend)
	{
		uint original = target;
		uint sum = original + addend;
		target = sum;
		// A wrapped sum is smaller than an operand, which signals the carry.
		return sum < original || sum < addend;
	}

	/// <summary>
	/// Computes (x * 4 + x) * 2; bits shifted or carried past wordHigh are lost.
	/// </summary>
	internal static void MultiplyByTen(ref Wide128 value)
	{
		Wide128 right = value;
		WideIntegerMath.ShiftLeftOne(ref value);
		WideIntegerMath.ShiftLeftOne(ref value);
		WideIntegerMath.AddWide(ref value, right);
		WideIntegerMath.ShiftLeftOne(ref value);
	}

	private static void ShiftLeftOne(ref Wide128 value)
	{
		// Top bits are read before shifting so they can move into the next word.
		uint lowCarry = ((value.wordLow & 2147483648U) != 0U) ? 1U : 0U;
		uint midCarry = ((value.wordMid & 2147483648U) != 0U) ? 1U : 0U;
		value.wordLow <<= 1;
		value.wordMid = (value.wordMid << 1 | lowCarry);
		value.wordHigh = (value.wordHigh << 1 | midCarry);
	}

	private static void AddWide(ref Wide128 dst, Wide128 src)
	{
		if (WideIntegerMath.AddWithCarry(ref dst.wordLow, src.wordLow))
		{
			if (WideIntegerMath.AddWithCarry(ref dst.wordMid, 1U))
			{
				WideIntegerMath.AddWithCarry(ref dst.wordHigh, 1U);
			}
		}
		if (WideIntegerMath.AddWithCarry(ref dst.wordMid, src.wordMid))
		{
			WideIntegerMath.AddWithCarry(ref dst.wordHigh, 1U);
		}
		WideIntegerMath.AddWithCarry(ref dst.wordHigh, src.wordHigh);
	}
}
