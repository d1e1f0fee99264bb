/*
 * A read-only, stack-only view over a run of T. It is backed either by a raw pointer or by a
 * Holder plus a byte offset, and GetFirstRef turns either form into a reference. The indexer,
 * copying, comparison and slicing all work from that reference. Slices share the owner and only
 * move the offset and length, so elements are copied only by CopyTo or ToArray. Equality means the
 * same start and length, not equal contents.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public readonly ref partial struct SpanView<T>
{
	/// <summary>
	/// When null, pointer is an absolute address; otherwise pointer is a byte offset into
	/// owner.Data.
	/// </summary>
	private readonly Holder<T> owner;

	private readonly nint pointer;

	private readonly int length;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[CLSCompliant(false)]
	public unsafe SpanView(void* pointer, int length)
	{
		// A pointer view is refused when ArrayHelpers.ContainsReferences reports true for T.
		if (ArrayHelpers.ContainsReferences<T>())
		{
			ThrowHelper.ThrowInvalidType(typeof(T));
		}
		if (length < 0)
		{
			ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.start);
		}
		this.length = length;
		owner = null;
		this.pointer = new IntPtr(pointer);
	}

	public SpanView(T[] array)
	{
		this = new ArraySpan<T>(array);
	}

	/// <summary>
	/// Elements start to start + length of array; a null array gives an empty view when both are 0.
	/// </summary>
	public SpanView(T[] array, int start, int length)
	{
		// A null array is accepted only with start 0 and length 0, giving the default empty view.
		if (array == null)
		{
			if (start != 0 || length != 0)
			{
				ThrowHelper.ThrowArgumentOutOfRange();
			}
			this = default;
			return;
		}
		this = new ArraySpan<T>(array, start, length);
	}

	public T this[int index]
	{
		get
		{
			// The unsigned cast also rejects negative indexes: -1 becomes 4294967295, which is
			// never below length.
			if ((uint)index >= (uint)length)
			{
				ThrowHelper.ThrowIndexOutOfRange();
			}
			return Unsafe.Add(ref GetFirstRef(), index);
		}
	}

	/// <summary>
	/// Reference to the first element (to where it would be when the view is empty).
	/// </summary>
	internal unsafe ref T GetFirstRef()
	{
		if (owner == null)
		{
			return ref Unsafe.AsRef<T>((void*)pointer);
		}
		return ref Unsafe.AddByteOffset(ref owner.Data, pointer);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal SpanView(Holder<T> owner, nint pointer, int length)
	{
		this.length = length;
		this.owner = owner;
		this.pointer = pointer;
	}

	public int GetLength()
	{
		return length;
	}

	public bool IsEmpty()
	{
		return length == 0;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Equals() on ReadOnlySpan will always throw an exception. Use == instead.")]
	public override bool Equals(object obj)
	{
		// Equals and GetHashCode always throw NotSupportedException; compare views with ==
		// instead.
		throw new NotSupportedException(ResourceStrings.GetEqualsNotSupportedMessage());
	}

	[Obsolete("GetHashCode() on ReadOnlySpan will always throw an exception.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public override int GetHashCode()
	{
		throw new NotSupportedException(ResourceStrings.GetHashCodeNotSupportedMessage());
	}

	public static bool operator !=(SpanView<T> left, SpanView<T> right)
	{
		return !(left == right);
	}

	public static implicit operator SpanView<T>(T[] array)
	{
		return new SpanView<T>(array);
	}

	public static implicit operator SpanView<T>(ArraySegment<T> segment)
	{
		return new SpanView<T>(segment.Array, segment.Offset, segment.Count);
	}

	public static SpanView<T> Empty()
	{
		return default(SpanView<T>);
	}

	public Enumerator GetEnumerator()
	{
		return new Enumerator(this);
	}

	public void CopyTo(ArraySpan<T> destination)
	{
		if (!TryCopyTo(destination))
		{
			ThrowHelper.ThrowArgumentOutOfRange();
		}
	}

	public bool TryCopyTo(ArraySpan<T> destination)
	{
		int destinationLength = destination.Length();
		// An empty source succeeds at once, even into an empty destination.
		if (length == 0)
		{
			return true;
		}
		// When the source is too long nothing is copied: 5 elements into a 3-element destination
		// returns false.
		if ((uint)length > (uint)destinationLength)
		{
			return false;
		}
		ArrayHelpers.CopyElements(ref destination.GetFirstRef(), destinationLength, ref GetFirstRef(), length);
		return true;
	}

	public static bool operator ==(SpanView<T> left, SpanView<T> right)
	{
		// Two views are equal only when they have the same length and start at the same element.
		// Two empty views at different places are unequal, while two default views are equal.
		if (left.length == right.length)
		{
			return Unsafe.AreSame(ref left.GetFirstRef(), ref right.GetFirstRef());
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public SpanView<T> Slice(int start)
	{
		if ((uint)start > (uint)length)
		{
			ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.start);
		}
		// The new view keeps the same owner and advances the pointer by start elements, so it
		// aliases the same memory.
		return new SpanView<T>(owner, ArrayHelpers.AdvanceByElements<T>(pointer, start), length - start);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public SpanView<T> Slice(int start, int count)
	{
		// Both bounds are checked unsigned. For length 10 and start 4, count 7 exceeds the
		// remaining 6 and throws.
		if ((uint)start > (uint)length || (uint)count > (uint)(length - start))
		{
			ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.start);
		}
		return new SpanView<T>(owner, ArrayHelpers.AdvanceByElements<T>(pointer, start), count);
	}

	public T[] ToArray()
	{
		if (length == 0)
		{
			// Empty views return the shared EmptyArray from ArrayHelpers.TypeCache rather than a
			// new array.
			return ArrayHelpers.TypeCache<T>.EmptyArray;
		}
		T[] array = new T[length];
		CopyTo(array);
		return array;
	}

	internal Holder<T> GetOwner()
	{
		return owner;
	}

	internal nint GetPointer()
	{
		return pointer;
	}
}
