/*
 * Rotates value left 5 bits, adds value back, then XORs other; HashSeed is random per process.
 */
using System;

internal static class HashMixer
{
	public static readonly int HashSeed = Guid.NewGuid().GetHashCode();

	public static int MixHash(int value, int other)
	{
		uint num = (uint)(value << 5 | (int)((uint)value >> 27));
		return (int)num + value ^ other;
	}
}
