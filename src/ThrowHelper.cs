/*
 * Each Throw method throws an exception built by a matching Create method marked NoInlining, so
 * constructing the exception and its message stays out of the calling code. Argument names come
 * from SpanFieldKind values, and several messages come from ResourceStrings or StringResolver. The
 * range helpers at the end choose which argument to name from the values passed, checking them in
 * a fixed order.
 */
using System;
using System.Runtime.CompilerServices;

internal static class ThrowHelper
{
	internal static void ThrowArgumentNull(SpanFieldKind argument)
	{
		throw CreateArgumentNullException(argument);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentNullException(SpanFieldKind argument)
	{
		// The parameter name is the enum member's name as text.
		return new ArgumentNullException(argument.ToString());
	}

	internal static void ThrowArrayTypeMismatch()
	{
		throw CreateArrayTypeMismatchException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArrayTypeMismatchException()
	{
		return new ArrayTypeMismatchException();
	}

	internal static void ThrowInvalidType(Type type)
	{
		throw CreateInvalidTypeException(type);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateInvalidTypeException(Type type)
	{
		string message = ResourceStrings.GetMessageC();
		// The message from GetMessageC is formatted with the offending type.
		return new ArgumentException(ResourceStrings.FormatOne(message, type));
	}

	internal static void ThrowArgumentD()
	{
		throw CreateArgumentExceptionD();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentExceptionD()
	{
		return new ArgumentException(ResourceStrings.GetMessageD());
	}

	internal static void ThrowIndexOutOfRange()
	{
		throw CreateIndexOutOfRangeException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateIndexOutOfRangeException()
	{
		return new IndexOutOfRangeException();
	}

	internal static void ThrowArgumentOutOfRange()
	{
		throw CreateArgumentOutOfRangeException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentOutOfRangeException()
	{
		return new ArgumentOutOfRangeException();
	}

	internal static void ThrowArgumentOutOfRange(SpanFieldKind argument)
	{
		throw CreateArgumentOutOfRangeException(argument);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentOutOfRangeException(SpanFieldKind argument)
	{
		return new ArgumentOutOfRangeException(argument.ToString());
	}

	internal static void ThrowValueAboveLimit()
	{
		throw CreateValueAboveLimitException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateValueAboveLimitException()
	{
		// Two-argument form: parameter name from StringResolver, message from GetMessageJ
		// formatted with a byte argument.
		return new ArgumentOutOfRangeException(StringResolver.ResolveString(-852701905), ResourceStrings.FormatOne(ResourceStrings.GetMessageJ(), (byte)99));
	}

	internal static void ThrowNamedArgumentOutOfRange()
	{
		throw CreateNamedArgumentOutOfRangeException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateNamedArgumentOutOfRangeException()
	{
		// This exception and the FormatException share the message from GetMessageG.
		return new ArgumentOutOfRangeException(StringResolver.ResolveString(-852701889), ResourceStrings.GetMessageG());
	}

	internal static void ThrowInvalidOperation()
	{
		throw CreateInvalidOperationException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateInvalidOperationException()
	{
		return new InvalidOperationException();
	}

	internal static void ThrowInvalidOperationF()
	{
		throw CreateInvalidOperationExceptionF();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateInvalidOperationExceptionF()
	{
		return new InvalidOperationException(ResourceStrings.GetMessageF());
	}

	internal static void ThrowInvalidOperationM()
	{
		throw CreateInvalidOperationExceptionM();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateInvalidOperationExceptionM()
	{
		return new InvalidOperationException(ResourceStrings.GetMessageM());
	}

	internal static void ThrowInvalidOperationL()
	{
		throw CreateInvalidOperationExceptionL();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateInvalidOperationExceptionL()
	{
		return new InvalidOperationException(ResourceStrings.GetMessageL());
	}

	internal static void ThrowArgumentOutOfRangeFirst()
	{
		throw CreateArgumentOutOfRangeExceptionFirst();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentOutOfRangeExceptionFirst()
	{
		// Parameter name resolved through StringResolver.
		return new ArgumentOutOfRangeException(StringResolver.ResolveString(-852701940));
	}

	internal static void ThrowArgumentOutOfRangeSecond()
	{
		throw CreateArgumentOutOfRangeExceptionSecond();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentOutOfRangeExceptionSecond()
	{
		return new ArgumentOutOfRangeException(StringResolver.ResolveString(-852701949));
	}

	internal static void ThrowObjectDisposed()
	{
		throw CreateObjectDisposedException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateObjectDisposedException()
	{
		// ObjectDisposedException takes the resolved string as the object name.
		return new ObjectDisposedException(StringResolver.ResolveString(-852701936));
	}

	internal static void ThrowFormat()
	{
		throw CreateFormatException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateFormatException()
	{
		return new FormatException(ResourceStrings.GetMessageG());
	}

	internal static void ThrowArgumentK()
	{
		throw CreateArgumentExceptionK();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateArgumentExceptionK()
	{
		return new ArgumentException(ResourceStrings.GetMessageK());
	}

	internal static void ThrowNotSupported()
	{
		throw CreateNotSupportedException();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Exception CreateNotSupportedException()
	{
		return new NotSupportedException();
	}

	public static bool TryThrowFormat(out int value)
	{
		// The out value and false return exist only so the method compiles; ThrowFormat always
		// throws a FormatException, so no caller receives them.
		value = 0;
		ThrowFormat();
		return false;
	}

	public static bool TryThrowFormat<T>(out T value, out int consumed)
	{
		// Same pattern as the int overload, also setting consumed to 0 before throwing.
		value = default(T);
		consumed = 0;
		ThrowFormat();
		return false;
	}

	public static void ThrowSegmentRange<T>(CacheNode<T> startSegment, int startIndex, CacheNode<T> endSegment)
	{
		// Unlike the other helpers, the exception type and argument named depend on the values
		// passed in.
		throw CreateSegmentRangeException(startSegment, startIndex, endSegment);
	}

	private static Exception CreateSegmentRangeException<T>(CacheNode<T> startSegment, int startIndex, CacheNode<T> endSegment)
	{
		// The first failing check names the argument: null startSegment, then null endSegment,
		// then endSegment when start lies after end.
		if (startSegment == null)
		{
			return CreateArgumentNullException(SpanFieldKind.startSegment);
		}
		if (endSegment == null)
		{
			return CreateArgumentNullException(SpanFieldKind.endSegment);
		}
		// ReferenceEquals skips the index comparison when both arguments are the same node, so one
		// node never fails this check.
		if (!ReferenceEquals(startSegment, endSegment) && startSegment.GetRunningIndex() > endSegment.GetRunningIndex())
		{
			return CreateArgumentOutOfRangeException(SpanFieldKind.endSegment);
		}
		// The unsigned cast also catches a negative startIndex: -1 becomes 4294967295, larger than
		// any length, so startIndex is named.
		if ((uint)startSegment.GetValue().Length() < (uint)startIndex)
		{
			return CreateArgumentOutOfRangeException(SpanFieldKind.startIndex);
		}
		// When no earlier check fails, endIndex is named by default.
		return CreateArgumentOutOfRangeException(SpanFieldKind.endIndex);
	}

	public static void ThrowArrayRange(Array array, int start)
	{
		throw CreateArrayRangeException(array, start);
	}

	private static Exception CreateArrayRangeException(Array array, int start)
	{
		if (array == null)
		{
			return CreateArgumentNullException(SpanFieldKind.array);
		}
		// With the unsigned cast, a start from 0 to array.Length passes, so length is named.
		// Example: array length 4 with start 2 names length, while start 5 or -1 names start.
		if ((uint)start <= (uint)array.Length)
		{
			return CreateArgumentOutOfRangeException(SpanFieldKind.length);
		}
		return CreateArgumentOutOfRangeException(SpanFieldKind.start);
	}

	public static void ThrowStartOrLength(long start)
	{
		throw CreateStartOrLengthException(start);
	}

	private static Exception CreateStartOrLengthException(long start)
	{
		// A nonnegative start means the length was out of range; a negative start names start.
		if (start >= 0)
		{
			return CreateArgumentOutOfRangeException(SpanFieldKind.length);
		}
		return CreateArgumentOutOfRangeException(SpanFieldKind.start);
	}
}
