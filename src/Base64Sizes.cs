/*
 * Estimates buffer sizes for Base64 decoding and encoding, throwing for lengths out of range.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

internal static class Base64Sizes
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EstimateDecodedLength(int src)
	{
		if (src < 0)
		{
			ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.length);
		}
		// Every 4 input characters yield 3 bytes, so 10 gives (10 >> 2) * 3 = 6 and any trailing
		// characters are not counted.
		return (src >> 2) * 3;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int EstimateEncodedLength(int src)
	{
		// The unsigned cast also rejects negatives, and the bound keeps (src + 2) / 3 * 4 within
		// int; 5 bytes gives 7 / 3 * 4 = 8 characters.
		if ((uint)src > 1610612733U)
		{
			ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.length);
		}
		return (src + 2) / 3 * 4;
	}

	private static readonly sbyte[] decodingMap;

	private static readonly byte[] encodingMap;
}
