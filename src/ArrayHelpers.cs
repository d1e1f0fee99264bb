internal static partial class ArrayHelpers {
	/// <summary>
	/// Moves an address forward by count elements of T. With count 3 and an 8-byte T, the result is
	/// address plus 24.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static unsafe nint AdvanceByElements<T>(this nint address, int count) {
		uint offset;
		// The 32-bit branch multiplies in 32 bits. The 64-bit branch widens count first, so a
		// product such as 1,000,000,000 elements of 8 bytes does not overflow the offset.
		if (sizeof(nint) == 4) {
			offset = (uint)(count * System.Runtime.CompilerServices.Unsafe.SizeOf<T>());
			return (nint)((nuint)address + offset);
		}
		ulong longOffset = (ulong)count * (ulong)System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
		return (nint)((nuint)address + (nuint)longOffset);
	}
	public static bool ContainsReferences<T>() {
		return ArrayHelpers.TypeCache<T>.ContainsReferences;
	}
	/// <summary>
	/// Primitives and enums hold no references, and non-value types are references.
	/// Nullable&lt;X&gt; is judged by X. Other structs are judged by their instance fields,
	/// recursively, so a struct with an int field and a string field gives true through the string.
	/// </summary>
	private static bool IsReferenceOrContainsReferences(System.Type type) {
		if (System.Reflection.IntrospectionExtensions.GetTypeInfo(type).IsPrimitive) {
			return false;
		}
		if (!System.Reflection.IntrospectionExtensions.GetTypeInfo(type).IsValueType) {
			return true;
		}
		System.Type underlyingType = System.Nullable.GetUnderlyingType(type);
		if (underlyingType != null) {
			type = underlyingType;
		}
		if (System.Reflection.IntrospectionExtensions.GetTypeInfo(type).IsEnum) {
			return false;
		}
		foreach (System.Reflection.FieldInfo field in System.Reflection.IntrospectionExtensions.GetTypeInfo(type).DeclaredFields) {
			if (!field.IsStatic && IsReferenceOrContainsReferences(field.FieldType)) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Unsafe.InitBlockUnaligned takes a uint count, so on 64-bit the count is split: first its low
	/// 32 bits, then pieces of at most uint.MaxValue. For 2^32 + 5 bytes, this clears 5 bytes, then
	/// 4,294,967,295, then 1. A zero count clears nothing and skips the loop.
	/// </summary>
	public static unsafe void ClearMemory(byte* destination, nuint byteCount) {
		if (sizeof(nuint) == 4) {
			System.Runtime.CompilerServices.Unsafe.InitBlockUnaligned(destination, 0, (uint)byteCount);
			return;
		}
		ulong remaining = byteCount;
		uint chunk = (uint)(remaining & uint.MaxValue);
		System.Runtime.CompilerServices.Unsafe.InitBlockUnaligned(destination, 0, chunk);
		remaining -= chunk;
		destination = (byte*)((nuint)destination + chunk);
		while (remaining > 0ul) {
			chunk = remaining >= uint.MaxValue ? uint.MaxValue : (uint)remaining;
			System.Runtime.CompilerServices.Unsafe.InitBlockUnaligned(destination, 0, chunk);
			destination = (byte*)((nuint)destination + chunk);
			remaining -= chunk;
		}
	}
	/// <summary>
	/// Copies sourceLength elements; backwards when the destination starts inside the source, so
	/// overlapping ranges keep their data. The destination must have room for them.
	/// </summary>
	public static void CopyElements<T>(ref T destination, int destinationLength, ref T source, int sourceLength) {
		// The backward path handles a destination that starts after the source but before the
		// source's end. With the destination two elements past the source and length 5, a forward
		// copy would overwrite elements 2 to 4 before reading them. Equal addresses take the
		// forward path.
		if (System.Runtime.CompilerServices.Unsafe.IsAddressGreaterThan(ref destination, ref source) && System.Runtime.CompilerServices.Unsafe.IsAddressLessThan(ref destination, ref System.Runtime.CompilerServices.Unsafe.Add(ref source, sourceLength))) {
			for (int i = sourceLength - 1; i >= 0; i--) {
				System.Runtime.CompilerServices.Unsafe.Add(ref destination, i) = System.Runtime.CompilerServices.Unsafe.Add(ref source, i);
			}
			return;
		}
		for (int i = 0; i < sourceLength; i++) {
			System.Runtime.CompilerServices.Unsafe.Add(ref destination, i) = System.Runtime.CompilerServices.Unsafe.Add(ref source, i);
		}
	}
	/// <summary>
	/// Lets a value plus an IComparer&lt;T&gt; act as an IComparable&lt;T&gt;. CompareTo's sign is
	/// that of comparing the stored value against the argument.
	/// </summary>
	internal struct ComparerPair<T, TComparer> : System.IComparable<T> where TComparer : System.Collections.Generic.IComparer<T> {
		private readonly T value;
		private readonly TComparer comparer;
		public ComparerPair(T value, TComparer comparer) {
			this.value = value;
			this.comparer = comparer;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public int CompareTo(T other) {
			return comparer.Compare(value, other);
		}
	}
	public static partial class TypeCache<T> {
		public static readonly bool ContainsReferences = ArrayHelpers.IsReferenceOrContainsReferences(typeof(T));
		public static readonly T[] EmptyArray = new T[0];
		public static readonly nint ArrayDataOffset = ArrayHelpers.TypeCache<T>.GetArrayDataOffset();
		/// <summary>
		/// Byte offset from a Holder's Data field to element 0 when an array is seen as a Holder.
		/// </summary>
		private static nint GetArrayDataOffset() {
			// A one-element array is read as a Holder<T>, so the distance from its Data field to
			// element 0 can be measured.
			T[] probe = new T[1];
			return System.Runtime.CompilerServices.Unsafe.ByteOffset(ref System.Runtime.CompilerServices.Unsafe.As<Holder<T>>(probe).Data, ref probe[0]);
		}
	}
}
