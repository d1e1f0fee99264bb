/*
 * Reads and writes fixed-size integers in an explicit byte order, big-endian or little-endian,
 * whatever the host's own order is. Every read first pulls the raw bytes in host order through
 * SegmentHelpers.TryRead, then reverses them when BitConverter.IsLittleEndian shows that host
 * order and wanted order differ. Every write works the other way round: it swaps first, then hands
 * the value to SegmentHelpers.Write or TryWrite. The ReverseBytes overloads do the swapping.
 * One-byte types come back unchanged, signed types reinterpret their bits as the unsigned type of
 * the same width, and the 64-bit swap is built from two 32-bit swaps.
 */
using System;
using System.Runtime.CompilerServices;

internal static class EndianBitConverter
{
    /// <summary>
    /// A single byte has no order to reverse, so the value comes back as is.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static sbyte ReverseBytes(sbyte x)
    {
        return x;
    }

    /// <summary>
    /// Swaps the two bytes, so 0x1234 gives 0x3412. The operands are widened to int, so a negative
    /// x is sign-extended, but the masks keep only bits 0 to 15 and the cast drops the rest: -2
    /// (0xFFFE) yields 0xFEFF, which is -257.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static short ReverseBytes(short x)
    {
        return (short)(((x & 0xff) << 8) | ((x & 0xff00) >> 8));
    }

    /// <summary>
    /// Reverses through the uint overload by reinterpreting the same 32 bits, so 0x11223344 becomes
    /// 0x44332211.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ReverseBytes(int x)
    {
        return (int)ReverseBytes((uint)x);
    }

    /// <summary>
    /// Same reinterpretation, through the ulong overload.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static long ReverseBytes(long x)
    {
        return (long)ReverseBytes((ulong)x);
    }

    /// <summary>
    /// One byte, nothing to swap.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static byte ReverseBytes(byte x)
    {
        return x;
    }

    /// <summary>
    /// x is widened to int, so x &lt;&lt; 8 keeps the old high byte above bit 15, where the cast
    /// drops it. The two parts share no bits in the low 16, so + acts like |. For 0xABCD: 0xAB +
    /// 0xABCD00 = 0xABCDAB, which the cast cuts to 0xCDAB.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static ushort ReverseBytes(ushort x)
    {
        return (ushort)((x >> 8) + (x << 8));
    }

    /// <summary>
    /// 核心重载：执行原始的无符号32位整数反转
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static uint ReverseBytes(uint x)
    {
        // SWAR (SIMD Within A Register) 算法，一次性处理4个字节
        var x32 = x & 0x00ff00ffu;            // 提取偶数位字节 (0, 2)
        var y32 = x & 0xff00ff00u;            // 提取奇数位字节 (1, 3)
        // Trace for 0x11223344: x32 = 0x00220044 gives 0x00002200 | 0x44000000, y32 = 0x11003300
        // gives 0x00330000 | 0x00000011, and their sum 0x44332211 is the reversal. The two halves
        // never overlap, so + gives the same result as |.
        return (x32 >> 8 | x32 << 24) + (y32 << 8 | y32 >> 24);
    }

    /// <summary>
    /// 核心重载：执行原始的无符号64位整数反转
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static ulong ReverseBytes(ulong x)
    {
        // The low word, reversed, becomes the high word and the high word, reversed, becomes the
        // low one. 0x0102030405060708 splits into 0x05060708 → 0x08070605 shifted up 32 and
        // 0x01020304 → 0x04030201, giving 0x0807060504030201.
        return (ulong)ReverseBytes((uint)x) << 32 | ReverseBytes((uint)(x >> 32));
    }

    /// <summary>
    /// Reads the bytes in host order, then on a little-endian host reverses them so the first byte
    /// is the most significant: bytes 0x00 0x2A give 42. The swap runs whether or not TryRead
    /// succeeded, and the returned flag is passed through unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryReadBigEndian(SpanView<byte> source, out short value)
    {
        bool result = SegmentHelpers.TryRead<short>(source, out value);
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same pattern as the short overload, for a 32-bit value.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryReadBigEndian(SpanView<byte> source, out int value)
    {
        bool result = SegmentHelpers.TryRead<int>(source, out value);
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same pattern; the swap goes through the ulong reversal.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryReadBigEndian(SpanView<byte> source, out long value)
    {
        bool result = SegmentHelpers.TryRead<long>(source, out value);
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same pattern for unsigned 16-bit values.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryReadBigEndian(SpanView<byte> source, out ushort value)
    {
        bool result = SegmentHelpers.TryRead<ushort>(source, out value);
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same pattern, using the SWAR uint reversal directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryReadBigEndian(SpanView<byte> source, out uint value)
    {
        bool result = SegmentHelpers.TryRead<uint>(source, out value);
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same pattern; the 64-bit swap is two 32-bit swaps with the halves exchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryReadBigEndian(SpanView<byte> source, out ulong value)
    {
        bool result = SegmentHelpers.TryRead<ulong>(source, out value);
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Mirror of TryReadBigEndian: the swap runs only on a big-endian host, so on a little-endian
    /// host this is a plain read and bytes 0x2A 0x00 give 42.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryReadLittleEndian(SpanView<byte> source, out short value)
    {
        bool result = SegmentHelpers.TryRead<short>(source, out value);
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same little-endian pattern for int; the flag from TryRead is returned untouched.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryReadLittleEndian(SpanView<byte> source, out int value)
    {
        bool result = SegmentHelpers.TryRead<int>(source, out value);
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryReadLittleEndian(SpanView<byte> source, out long value)
    {
        bool result = SegmentHelpers.TryRead<long>(source, out value);
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryReadLittleEndian(SpanView<byte> source, out ushort value)
    {
        bool result = SegmentHelpers.TryRead<ushort>(source, out value);
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryReadLittleEndian(SpanView<byte> source, out uint value)
    {
        bool result = SegmentHelpers.TryRead<uint>(source, out value);
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Same little-endian pattern for ulong, swapping only on a big-endian host.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryReadLittleEndian(SpanView<byte> source, out ulong value)
    {
        bool result = SegmentHelpers.TryRead<ulong>(source, out value);
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return result;
    }

    /// <summary>
    /// Reverses before writing, so the destination receives the most significant byte first. value
    /// is a by-value parameter, so the swap changes only this local copy and never the caller's
    /// variable. On a big-endian host the bytes already have that order and are written untouched.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteBigEndian(ArraySpan<byte> destination, short value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<short>(destination, ref value);
    }

    /// <summary>
    /// Same as the short overload, with the 32-bit swap.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteBigEndian(ArraySpan<byte> destination, int value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<int>(destination, ref value);
    }

    /// <summary>
    /// Same pattern; long is swapped through the ulong reversal.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteBigEndian(ArraySpan<byte> destination, long value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<long>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static void WriteBigEndian(ArraySpan<byte> destination, ushort value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<ushort>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static void WriteBigEndian(ArraySpan<byte> destination, uint value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<uint>(destination, ref value);
    }

    /// <summary>
    /// Same pattern for ulong, swapping the two 32-bit halves and their bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static void WriteBigEndian(ArraySpan<byte> destination, ulong value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<ulong>(destination, ref value);
    }

    /// <summary>
    /// Same swap as WriteBigEndian, but returns the success flag from SegmentHelpers.TryWrite. The
    /// swap happens before that call either way and touches only the local copy.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryWriteBigEndian(ArraySpan<byte> destination, short value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<short>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryWriteBigEndian(ArraySpan<byte> destination, int value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<int>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryWriteBigEndian(ArraySpan<byte> destination, long value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<long>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryWriteBigEndian(ArraySpan<byte> destination, ushort value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<ushort>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryWriteBigEndian(ArraySpan<byte> destination, uint value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<uint>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryWriteBigEndian(ArraySpan<byte> destination, ulong value)
    {
        if (BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<ulong>(destination, ref value);
    }

    /// <summary>
    /// Swaps only on a big-endian host. On a little-endian host the value is written in its native
    /// layout, so a short 42 lands as 0x2A 0x00.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteLittleEndian(ArraySpan<byte> destination, short value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<short>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteLittleEndian(ArraySpan<byte> destination, int value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<int>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteLittleEndian(ArraySpan<byte> destination, long value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<long>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static void WriteLittleEndian(ArraySpan<byte> destination, ushort value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<ushort>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static void WriteLittleEndian(ArraySpan<byte> destination, uint value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<uint>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static void WriteLittleEndian(ArraySpan<byte> destination, ulong value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        SegmentHelpers.Write<ulong>(destination, ref value);
    }

    /// <summary>
    /// Little-endian counterpart of TryWriteBigEndian, returning TryWrite's flag unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryWriteLittleEndian(ArraySpan<byte> destination, short value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<short>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryWriteLittleEndian(ArraySpan<byte> destination, int value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<int>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool TryWriteLittleEndian(ArraySpan<byte> destination, long value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<long>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryWriteLittleEndian(ArraySpan<byte> destination, ushort value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<ushort>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryWriteLittleEndian(ArraySpan<byte> destination, uint value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<uint>(destination, ref value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public static bool TryWriteLittleEndian(ArraySpan<byte> destination, ulong value)
    {
        if (!BitConverter.IsLittleEndian)
        {
            value = ReverseBytes(value);
        }
        return SegmentHelpers.TryWrite<ulong>(destination, ref value);
    }
}
