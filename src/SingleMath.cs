/*
 * Float wrappers over the double-based System.Math functions. Each argument is widened to double,
 * and the result is narrowed back to float.
 */
using System;
using System.Runtime.CompilerServices;

unsafe static class SingleMath
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float AbsoluteValue(float @float)
	{
		return Math.Abs(@float);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float ArcCosine(float @float)
	{
		// Inputs outside [-1, 1] give NaN.
		return (float)Math.Acos(@float);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Cosine(float @float)
	{
		return (float)Math.Cos(@float);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Remainder(float x, float y)
	{
		// This is the IEEE remainder, x - y*round(x/y), so (5, 3) gives -1, not 2.
		return (float)Math.IEEERemainder(x, y);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Power(float x, float y)
	{
		return (float)Math.Pow(x, y);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Sine(float @float)
	{
		return (float)Math.Sin(@float);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SquareRoot(float d)
	{
		// Negative input gives NaN.
		return (float)Math.Sqrt(d);
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Tangent(float a)
	{
		return (float)Math.Tan(a);
	}
}
