/*
 * These writers and readers work in pairs: each varint reader decodes what the matching writer
 * emits, and both fixed-width methods go through WriteTo and ReadFromPointer. Readers take an
 * exception type E, which they create and throw when input ends early or a varint runs too long.
 * The ref pointer and ref NativeSpan overloads move the caller's position past the bytes they
 * handle, so consecutive calls cover consecutive values.
 */
using System;

/// <summary>
/// Integer encodings: 64-bit varints (7 bits a byte, low group first, high bit set while more
/// follow) and fixed 8-byte values in machine order, over pointers, NativeSpans and BufferWriters.
/// </summary>
public static class NumericEncoding
{
    /// <summary>
    /// There is no bounds check, so the caller must leave room for up to ten bytes, which is what
    /// the largest ulong needs.
    /// </summary>
    public static unsafe void WriteVarUInt64(ulong value, ref byte* stream)
    {
        while (value >= 0x80)
        {
            *stream++ = (byte)(value | 0x80);
            value >>= 7;
        }
        *stream++ = (byte)value;
    }

    public static void WriteVarUInt64(ulong value, BufferWriter<byte> stream)
    {
        while (value >= 0x80)
        {
            stream.Append((byte)(value | 0x80));
            value >>= 7;
        }
        stream.Append((byte)value);
    }

    /// <summary>
    /// Reads one varint and moves the span's start past it; E when the span ends first or the
    /// value runs past ten bytes.
    /// </summary>
    public static unsafe ulong ReadVarUInt64<E>(ref NativeSpan<byte> stream) where E : Exception, new()
    {
        ulong result = 0;
        // Ten groups of seven bits cover 64 bits, so a value with an eleventh byte ends the loop
        // and throws E.
        for (int shift = 0; shift < 70; shift += 7)
        {
            // Checking before each byte means a truncated varint throws instead of reading past
            // End.
            if (stream.Start >= stream.End)
            {
                throw new E();
            }
            byte next = *stream.Start++;
            result |= (ulong)(next & 0x7F) << shift;
            if (next < 0x80)
            {
                return result;
            }
        }
        throw new E();
    }

    public static ulong ReadVarUInt64<E>(BufferWriter<byte> stream) where E : Exception, new()
    {
        ulong result = 0;
        for (int shift = 0; shift < 70; shift += 7)
        {
            byte next = stream.Pop<E>();
            result |= (ulong)(next & 0x7F) << shift;
            if (next < 0x80)
            {
                return result;
            }
        }
        throw new E();
    }

    public static unsafe void WriteFixedUInt64(ulong value, BufferWriter<byte> stream)
    {
        Segment<byte> target = stream.Allocate(sizeof(ulong));
        // The segment is pinned so that its address can be handed to WriteTo.
        fixed (byte* pointer = &target.GetRef())
        {
            WriteTo(value, pointer);
        }
    }

    public static unsafe ulong ReadFixedUInt64<E>(BufferWriter<byte> stream) where E : Exception, new()
    {
        Segment<byte> source = stream.Take<E>(sizeof(ulong));
        fixed (byte* pointer = &source.GetRef())
        {
            return ReadFromPointer(pointer);
        }
    }

    public static unsafe ulong ReadFixedUInt64<E>(ref NativeSpan<byte> stream) where E : Exception, new()
    {
        // A short span throws before anything is read, so Start stays unchanged.
        if (stream.ByteLength() < sizeof(ulong))
        {
            throw new E();
        }
        ulong result = ReadFromPointer(stream.Start);
        stream.Start += sizeof(ulong);
        return result;
    }

    public static unsafe void WriteTo(ulong value, byte* bytes)
    {
        // The value's bytes are copied as they lie in memory; on a little-endian machine, 1
        // becomes 01 followed by seven zero bytes.
        Buffer.MemoryCopy(&value, bytes, sizeof(ulong), sizeof(ulong));
    }

    public static unsafe ulong ReadFromPointer(byte* bytes)
    {
        ulong result;
        Buffer.MemoryCopy(bytes, &result, sizeof(ulong), sizeof(ulong));
        return result;
    }
}
