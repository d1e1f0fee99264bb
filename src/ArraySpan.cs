using System;
using System.Runtime.CompilerServices;

/// <summary>
/// The object a span's address is measured from: an array (or other object) seen through this
/// class, so that <see cref="Data"/> is its first field and a byte offset from it finds the element.
/// </summary>
internal sealed class Holder<T>
{
    public T Data;
}

/// <summary>
/// Writable span over an array range or over unmanaged memory; the same layout as SpanView, which
/// it converts to.
/// </summary>
public readonly ref struct ArraySpan<T>
{
    private readonly Holder<T> owner;

    private readonly nint pointer;

    private readonly int length;

    public ArraySpan(T[] array)
    {
        if (array == null)
        {
            this = default;
            return;
        }
        // A covariant array (a string[] seen as object[]) would fail on store, so it is refused.
        if (default(T) == null && array.GetType() != typeof(T[]))
        {
            ThrowHelper.ThrowArrayTypeMismatch();
        }
        owner = Unsafe.As<Holder<T>>(array);
        pointer = ArrayHelpers.TypeCache<T>.ArrayDataOffset;
        length = array.Length;
    }

    public ArraySpan(T[] array, int start, int length)
    {
        this = new ArraySpan<T>(array);
        if ((uint)start > (uint)this.length || (uint)length > (uint)(this.length - start))
        {
            ThrowHelper.ThrowArgumentOutOfRange();
        }
        pointer = pointer.AdvanceByElements<T>(start);
        this.length = length;
    }

    [CLSCompliant(false)]
    public unsafe ArraySpan(void* pointer, int length)
    {
        if (ArrayHelpers.ContainsReferences<T>())
        {
            ThrowHelper.ThrowInvalidType(typeof(T));
        }
        if (length < 0)
        {
            ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.length);
        }
        owner = null;
        this.pointer = (nint)pointer;
        this.length = length;
    }

    public int Length()
    {
        return length;
    }

    public ref T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)length)
            {
                ThrowHelper.ThrowIndexOutOfRange();
            }
            return ref Unsafe.Add(ref GetFirstRef(), index);
        }
    }

    /// <summary>
    /// Reference to the first element (to where it would be when the span is empty).
    /// </summary>
    internal unsafe ref T GetFirstRef()
    {
        if (owner == null)
        {
            return ref Unsafe.AsRef<T>((void*)pointer);
        }
        return ref Unsafe.AddByteOffset(ref owner.Data, pointer);
    }

    public void Clear()
    {
        for (int i = 0; i < length; i++)
        {
            Unsafe.Add(ref GetFirstRef(), i) = default(T);
        }
    }

    public static implicit operator ArraySpan<T>(T[] array)
    {
        return new ArraySpan<T>(array);
    }

    public static implicit operator SpanView<T>(ArraySpan<T> span)
    {
        return new SpanView<T>(span.owner, span.pointer, span.length);
    }
}
