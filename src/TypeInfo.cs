/*
 * Caches sizes once for each T: the managed size, the same size as a long, and the marshaled size,
 * which can differ from the managed one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public static class TypeInfo<T>
{
	public static readonly int Size = Unsafe.SizeOf<T>();

	public static readonly long LongSize = Size;

	public static readonly int ElementSize = Marshal.SizeOf<T>();
}
