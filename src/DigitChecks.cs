/*
 * Checks whether an int holds an ASCII decimal digit.
 */
using System.Runtime.CompilerServices;

internal static class DigitChecks
{
	#region methods
	#region public methods
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsDigit(int c)
	{
		// Values below '0' wrap to large unsigned numbers, so a single compare covers both bounds:
		// '/' gives 0xFFFFFFFF.
		return (uint)(c - '0') <= 9u;
	}
	#endregion
	#endregion
	public static readonly byte[] AsciiBuffer;
}
