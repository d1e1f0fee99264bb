/*
 * Writes unsigned integers as ASCII digits into byte spans, filling each span from its last slot
 * backwards, so callers first size the span with a digit-count helper. Alongside sit small
 * division, trailing-zero and hex helpers, exception extensions for rethrowing and dumping nested
 * exceptions, a conversion to a WPF Rect, and a pointer-sized integer wrapper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;

static partial class NumberFormat
    {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static char ReadCharOrDefault(in CharCursor s, char c)
        {
        // The fallback is returned only when the read gives '\0' and the cursor is empty; a real
        // '\0' at the front of a non-empty cursor is returned as is.
        char c1 = s.FirstOrDefault();
        return c1 == char.MinValue && s.Length() == 0
            ? c
            : c1;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void FillWithZeroDigits(ArraySpan<byte> s)
        {
        for(int i = 0; i < s.Length(); i++)
            s[i] = (byte)'0';
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteHexDigits(byte num, ArraySpan<byte> outputBuffer, int position, HeaderFlags flags)
        {
        // Moves the high nibble into bits 8-11 and keeps the low nibble in bits 0-3, so each
        // output byte comes from one nibble.
        uint packed = ((num & 0xF0u) << 4) + (num & 0x0Fu) - 35209u;
        // The flags are ORed into the whole value, so any flag bits reach both output bytes.
        uint mask = ((((uint)-(int)packed) & 0x00007070) >> 4) + packed + 0x0000B9B9 | (uint)flags;
        // The low nibble's character goes to position + 1 and the high nibble's to position,
        // giving big-endian digit order.
        outputBuffer[position + 1] = (byte)mask;
        outputBuffer[position] = (byte)(mask >> 8);
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteUInt64Digits(ulong value, ArraySpan<byte> outputBuffer)
        {
        // The span length sets how many digits are written: a longer span gets leading '0's, and
        // the value must fit in it. For 123 in three slots, the slots get '3', then '2', and slot
        // 0 gets '1'.
        int idx = outputBuffer.Length() - 1;
        while(idx >= 1)
            {
            // The value plus 48, minus the quotient times 10, is the last digit plus 48, its ASCII
            // code, found without a modulo. For 123 this is 171 - 120 = 51, which is '3'.
            var input = value + 48;
            value /= 10;
            outputBuffer[idx] = (byte)(input - (value * 10));
            idx--;
            }

        outputBuffer[0] = (byte)(value + 48);
        }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteUInt64DigitsWithSeparators(ulong value, ArraySpan<byte> outputBuffer)
        {
        int fmtCounter = 0;
        // The span must also hold a slot for each comma. For 1234 in five slots: '4', '3', '2',
        // then a comma at slot 1, and slot 0 gets '1', giving "1,234".
        for(int idx = outputBuffer.Length() - 1; idx >= 1; idx--)
            {
            var input = value + 48;
            value /= 10;
            outputBuffer[idx] = (byte)(input - (value * 10));
            if(fmtCounter == 2)    // eg., 1,000
                {
                // Decrementing idx here, plus the loop's own decrement, skips past the comma slot.
                outputBuffer[--idx] = (byte)',';
                fmtCounter = 0;
                continue;
                }
            fmtCounter++;
            }

        outputBuffer[0] = (byte)(value + 48);
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteUInt32Digits(uint value, ArraySpan<byte> outputBuffer)
        {
        int idx = outputBuffer.Length() - 1;
        while(idx >= 1)
            {
            var input = value + 48;
            value /= 10;
            outputBuffer[idx] = (byte)(input - (value * 10));
            idx--;
            }

        outputBuffer[0] = (byte)(value + 48);
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteFourDigits(uint value, ArraySpan<byte> outputBuffer, int position)
        {
        // The value must be below 10000, because the quotient left for the first slot is written
        // as a single digit.
        var input = value + 48;
        value /= 10;
        outputBuffer[position + 3] = (byte)(input - (value * 10));
        input = value + 48;
        value /= 10;
        outputBuffer[position + 2] = (byte)(input - (value * 10));
        input = value + 48;
        value /= 10;
        outputBuffer[position + 1] = (byte)(input - (value * 10));
        outputBuffer[position] = (byte)(value + 48);
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void WriteTwoDigits(uint value, ArraySpan<byte> outputBuffer, int position)
        {
        // The value must be below 100, for the same reason as the four-digit writer.
        var input = value + 48;
        value /= 10;
        outputBuffer[position + 1] = (byte)(input - (value * 10));
        outputBuffer[position] = (byte)(value + 48);
        }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong DivideWithRemainder64(ulong x, ulong y, out ulong remainder)
        {
        // The remainder comes from one multiply and subtract instead of a second division. A zero
        // divisor throws DivideByZeroException.
        ulong quotient = x / y;
        remainder = x - (quotient * y);
        return quotient;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint DivideWithRemainder32(uint x, uint y, out uint remainder)
        {
        uint quotient = x / y;
        remainder = x - (quotient * y);
        return quotient;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int StripTrailingDecimalZeros(uint value, out uint stripped)
        {
        int count = 0;
        // Zero is skipped because 0 divides by 10 with remainder 0 forever. It returns a count of
        // 0 and a stripped value of 0.
        if(value != 0)
            for(; ; )
                {
                // For 1200, two divisions succeed, giving stripped 12 and a count of 2.
                var quotient = DivideWithRemainder32(value, 10, out var remainder);
                if(remainder == 0)
                    {
                    value = quotient;
                    count++;
                    continue;
                    }
                break;
                }

        stripped = value;
        return count;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CountDecimalDigits64(ulong value)
        {
        int digits = 1;
        uint part;
        // Splits off blocks of 7 or 14 digits, so part is always below 10^7 and the chain below
        // adds at most 6. For 123456789, part is 12, giving 1 + 7 + 1 = 9.
        if(value >= 10000000)
            {
            if(value >= 100000000000000)
                {
                // At the ulong maximum, part is 184467, six digits, so the chain still covers it.
                part = (uint)(value / 100000000000000);
                digits += 14;
                }
            else
                {
                part = (uint)(value / 10000000);
                digits += 7;
                }
            }
        else
            part = (uint)value;

        if(part >= 10)
            {
            if(part < 100)
                digits++;
            else if(part < 1000)
                digits += 2;
            else if(part < 10000)
                digits += 3;
            else if(part < 100000)
                digits += 4;
            else if(part < 1000000)
                digits += 5;
            else
                digits += 6;
            }

        return digits;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CountDecimalDigits32(uint value)
        {
        int digits = 1;
        // After dividing by 10^5, at most 42949 is left from the uint maximum. For 100000, value
        // becomes 1 and the result is 6.
        if(value >= 100000)
            {
            value /= 100000;
            digits += 5;
            }

        if(value >= 10)
            {
            if(value < 100)
                digits++;
            else if(value < 1000)
                digits += 2;
            else if(value < 10000)
                digits += 3;
            else
                digits += 4;
            }

        return digits;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CountHexDigits64(ulong value)
        {
        // Zero still counts as one digit. Each step halves the remaining width, so 0x10000 gives 1
        // + 4 = 5.
        int digits = 1;
        if(value > 0xFFFFFFFF)
            {
            digits += 8;
            value >>= 32;
            }
        if(value > 0xFFFF)
            {
            digits += 4;
            value >>= 16;
            }
        if(value > 0xFF)
            {
            digits += 2;
            value >>= 8;
            }
        if(value > 0xF)
            digits++;

        return digits;
        }


    }                                                  // Class NumberFormat



public static class ExceptionExtensions
    {
    public static string GetSource(this Exception e)
        {
        return e.Source;
        }

    public static void SetSource(this Exception e, string source)
        {
        e.Source = source;
        }

    /// <summary>
    /// ExceptionDispatchInfo rethrows the same exception object with its original stack trace kept,
    /// rather than starting a new trace here.
    /// </summary>
    public static void Rethrow(this Exception e)
        {
        ExceptionDispatchInfo.Capture(e).Throw();
        }
    public static IList<Exception> GetInnerExceptions(this Exception e)
        {
        // An AggregateException gives its own inner-exception collection; any other exception
        // gives an array of zero or one element.
        if(e is AggregateException exception)
            return  exception.InnerExceptions;

        var inner = e.InnerException;
        return inner == null
            ? new Exception[0]
            : new[] { inner };
        }

    public static StringBuilder ToDetailedString(this Exception e)
        {
        var sb = new StringBuilder();
        // Type, message, stack trace and source are each followed by two runs of three CRLFs. A
        // null StackTrace or Source appends nothing.
        sb.Append(e.GetType().ToString());
        sb.Append("\r\n\r\n\r\n");
        sb.Append("\r\n\r\n\r\n");
        sb.Append(e.Message);
        sb.Append("\r\n\r\n\r\n");
        sb.Append("\r\n\r\n\r\n");
        sb.Append(e.StackTrace);
        sb.Append("\r\n\r\n\r\n");
        sb.Append("\r\n\r\n\r\n");
        sb.Append(e.Source);
        sb.Append("\r\n\r\n\r\n");
        sb.Append("\r\n\r\n\r\n");

        // Recurses down each inner exception, so the text grows with every nesting level and every
        // branch of an AggregateException.
        foreach(Exception inner_e in e.GetInnerExceptions())
            {
            sb.Append(inner_e.ToDetailedString());
            }
        
        return sb;
        }                                                    // method ToDetailedString

    } // ExceptionExtensions








public static class RectExtensions
    {
    /// <summary>
    /// Second's X and Y become the Rect's width and height, not its far corner. A negative value in
    /// Second makes the WPF constructor throw ArgumentException.
    /// </summary>
    public static System.Windows.Rect GetBounds(this DoubleRect rect_)
        {
        double left = rect_.First.X;
        double top = rect_.First.Y;
        return new System.Windows.Rect(left, top, rect_.Second.X, rect_.Second.Y);
        }
    } // static class RectExtensions

/// <summary>
/// Holds an integer as a void* of native width, with conversions to and from nint and raw pointers.
/// </summary>
internal unsafe struct NativePointer
    {
    private readonly void* value;

    private NativePointer(uint value)
        {
        this.value = (void*)(nuint)value;
        }

    private NativePointer(ulong value)
        {
        // In a 32-bit process the conversion to nuint keeps only the low 32 bits.
        this.value = (void*)(nuint)value;
        }

    public static implicit operator NativePointer(uint value)
        {
        return new NativePointer(value);
        }

    public static implicit operator nint(NativePointer pointer)
        {
        return (IntPtr)pointer.value;
        }

    public static explicit operator NativePointer(int value)
        {
        // Goes through uint, so -1 becomes 0xFFFFFFFF and is not sign-extended on 64-bit.
        return new NativePointer((uint)value);
        }

    public static explicit operator void*(NativePointer pointer)
        {
        return pointer.value;
        }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static NativePointer operator *(NativePointer i, NativePointer j)
        {
        // The size check is fixed for each process. In 32-bit processes the product wraps modulo
        // 2^32, and in 64-bit processes modulo 2^64.
        if(sizeof(nint) == 4)
            return new NativePointer((uint)i.value * (uint)j.value);

        ulong value = (ulong)i.value * (ulong)j.value;
        return new NativePointer(value);
        }
    }                                                  // struct NativePointer
