/*
 * Writes and reads signed 64-bit values as variable-length or fixed-width integers, through
 * NumericEncoding, to pointers, native spans or buffer writers.
 */
using System.IO;

public static class VarintExtensions
{
	/// <summary>
	/// 向指定流中写入一个整数
	/// </summary>
	/// <param name="num">写入到流中的数据</param>
	/// <param name="stream">要写入的流</param>
	public static unsafe void WriteZigZag(this long num, ref byte* stream)
	{
		// The value is shifted left with the sign kept in bit 0, so -1 becomes 0xFFFFFFFFFFFFFFFF
		// and 3 becomes 6.
		if (num < 0)
		{
			// 负数
			// 写入负数
			NumericEncoding.WriteVarUInt64((ulong)((num << 1) | 1), ref stream);
		}
		else
		{
			// 非负数
			NumericEncoding.WriteVarUInt64((ulong)(num << 1), ref stream);
		}
	}


	public static void WriteZigZag(this long num, BufferWriter<byte> stream)
	{
		if (num < 0)
		{
			// 负数
			// 写入负数
			NumericEncoding.WriteVarUInt64((ulong)((num << 1) | 1), stream);
		}
		else
		{
			// 非负数
			NumericEncoding.WriteVarUInt64((ulong)(num << 1), stream);
		}
	}

	public static long DivideWithRemainder(long num, long radix, out long remainder)
	{
		// Division truncates toward zero, so the remainder takes the sign of num: -7 and 2 give
		// -3, remainder -1.
		long result = num / radix;
		remainder = num - result * radix;
		return result;
	}

	public static long ReadZigZag(ref NativeSpan<byte> stream)
	{
		return DecodeZigZag(NumericEncoding.ReadVarUInt64<IOException>(ref stream));
	}

	public static long ReadZigZag(BufferWriter<byte> stream)
	{
		return DecodeZigZag(NumericEncoding.ReadVarUInt64<IOException>(stream));
	}

	private static long DecodeZigZag(ulong raw)
	{
		// 最低位为1表示负数，需要将最高位设置为1
		if ((raw & 1) != 0)
		{
			// Restores the top bit that the left shift removed. Tracing 0xFF..FB: shifting right
			// gives 0x7F..FD, and setting bit 63 gives 0xFF..FD, which is -3.
			return (long)((raw >> 1) | 0x8000000000000000);
		}
		return (long)(raw >> 1);
	}

	public static void WriteFixedInt64(this long num, BufferWriter<byte> stream)
	{
		NumericEncoding.WriteFixedUInt64((ulong)num, stream);
	}

	public static long ReadFixedInt64(BufferWriter<byte> stream)
	{
		return (long)NumericEncoding.ReadFixedUInt64<IOException>(stream);
	}

	public static long ReadFixedInt64(ref NativeSpan<byte> span)
	{
		return (long)NumericEncoding.ReadFixedUInt64<IOException>(ref span);
	}

	public static unsafe void WriteTo(this long value, byte* bytes)
	{
		NumericEncoding.WriteTo((ulong)value, bytes);
	}

	public static unsafe long ReadFromPointer(byte* stream)
	{
		// 读取数据
		return (long)NumericEncoding.ReadFromPointer(stream);
	}
}
