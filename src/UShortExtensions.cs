/*
 * Helpers for ushort values: ASCII lowercasing, clamping to a byte, and copying two bytes to and
 * from raw memory in machine byte order.
 */
using System;

public static class UShortExtensions
{
	public static ushort ToLowerAscii(this ushort value)
	{
		if (value < 'A')
		{
			return value;
		}
		if (value > 'Z')
		{
			return value;
		}
		// Only 'A' through 'Z' are shifted: 0x41 becomes 0x61.
		return (ushort)(value + 0x20);
	}


	public static unsafe void WriteTo(this ushort value, byte* toWhere)
	{
		Buffer.MemoryCopy(&value, toWhere, long.MaxValue, sizeof(ushort));
	}

	/// <summary>
	/// Takes exactly two bytes from the buffer, with E passed on to Take.
	/// </summary>
	public static unsafe ushort ReadUShort<E>(BufferWriter<byte> buffer)
		where E : Exception, new()
	{
		Segment<byte> segment = buffer.Take<E>(sizeof(ushort));
		fixed (byte* bytes = &segment.GetRef())
		{
			return ReadUShort(bytes);
		}
	}

	public static unsafe ushort ReadUShort(byte* fromWhere)
	{
		ushort result;
		Buffer.MemoryCopy(fromWhere, &result, sizeof(ushort), sizeof(ushort));
		return result;
	}

	public static byte ToByteClamped(this ushort value)
	{
		// For example, 300 becomes 255.
		if (value > byte.MaxValue)
		{
			return byte.MaxValue;
		}
		return (byte)value;
	}
}
