using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

internal static class WideIntegerMath
{
	/// <summary>
	/// Divides the 64-bit value lower:divider by one billion, leaving the quotient in divider and
	/// returning the remainder; lower must stay below one billion or the quotient overflows uint.
	/// </summary>
	private static uint DivideByBillion(uint lower, ref uint divider)
	{
		ulong num = (ulong)lower << 32 | (ulong)divider;
		divider = (uint)(num / 1000000000UL);
		return (uint)(num % 1000000000UL);
	}

	/// <summary>
	/// Long division from the high word down, each remainder feeding the next word; time keeps the
	/// quotient and the result is the value modulo one billion.
	/// </summary>
	internal static uint ExtractDigit(ref Wide128 time)
	{
		uint lower = WideIntegerMath.DivideByBillion(0U, ref time.wordHigh);
		uint lower2 = WideIntegerMath.DivideByBillion(lower, ref time.wordMid);
		return WideIntegerMath.DivideByBillion(lower2, ref time.wordLow);
	}

	internal static void AddToValue(ref Wide128 time, uint millisecond)
	{
		if (WideIntegerMath.AddWithCarry(ref time.wordLow, millisecond))
		{
			if (WideIntegerMath.AddWithCarry(ref time.wordMid, 1U))
			{
				WideIntegerMath.AddWithCarry(ref time.wordHigh, 1U);
			}
		}
	}

	private static bool AddWithCarry(ref uint target, uint addend)
	{
		uint num = target;
		uint num2 = num + addend;
		target = num2;
		// A wrapped sum is smaller than an operand, which signals the carry.
		return num2 < num || num2 < addend;
	}

	/// <summary>
	/// Computes (x * 4 + x) * 2; bits shifted or carried past wordHigh are lost.
	/// </summary>
	internal static void MultiplyByTen(ref Wide128 time)
	{
		Wide128 right = time;
		WideIntegerMath.ShiftLeftOne(ref time);
		WideIntegerMath.ShiftLeftOne(ref time);
		WideIntegerMath.AddWide(ref time, right);
		WideIntegerMath.ShiftLeftOne(ref time);
	}

	private static void ShiftLeftOne(ref Wide128 time)
	{
		// Top bits are read before shifting so they can move into the next word.
		uint num = ((time.wordLow & 2147483648U) != 0U) ? 1U : 0U;
		uint num2 = ((time.wordMid & 2147483648U) != 0U) ? 1U : 0U;
		time.wordLow <<= 1;
		time.wordMid = (time.wordMid << 1 | num);
		time.wordHigh = (time.wordHigh << 1 | num2);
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
