/*
 * Describes a window of an array: elements of Items from Offset up to but not including End, with
 * Length as End minus Offset. Copying a Segment shares the array, so Skip and Slice return views
 * over the same storage, while Take, Append, Concatenate, ExtendBy and Merge copy into new arrays.
 * SegmentEnumerator walks the window captured when it is created.
 */
using System;

public partial struct Segment<T> : IIndexedBuffer<T>, IMergeable<Segment<T>>, ICloneable
{
	public struct SegmentEnumerator : ICursor, IDisposable
	{
		private T[] _items;

		private int _index;

		private int _end;

		public T Current;

		public SegmentEnumerator(in Segment<T> segment)
		{
			_items = segment.Items;
			_index = segment.Offset;
			_end = segment.End;
			// Current is loaded ahead: callers read it while HasCurrent is true, then call
			// MoveNext. After the last element Current keeps that last value.
			if (_end > _index)
			{
				Current = _items[_index];
			}
			else
			{
				Current = default(T);
			}
		}

		public bool HasCurrent
		{
			get
			{
				return _index < _end;
			}
		}

		public void Dispose()
		{
		}

		public void MoveNext()
		{
			if (HasCurrent)
			{
				_index++;
				if (_index < _end)
				{
					Current = _items[_index];
				}
			}
		}
	}

	public T[] Items;

	public int Offset;

	public int End;

	public Segment(T[] items)
	{
		Items = items;
		Offset = 0;
		End = items.Length;
	}

	public Segment(T[] items, int offset, int length)
	{
		Items = items;
		Offset = offset;
		End = offset + length;
	}

	/// <summary>
	/// A segment over a new array of length items.
	/// </summary>
	public Segment(int length)
		: this(new T[length])
	{
	}

	/// <summary>
	/// Reference to the first live element, Items[Offset].
	/// </summary>
	public ref T GetRef()
	{
		return ref Items[Offset];
	}

	public static Segment<T> ExtendBy(Segment<T> segment, int extra)
	{
		int length = segment.Length;
		// Example: length 3 and extra 2 give Length 5, with the two added slots default.
		T[] items = new T[length + extra];
		Array.Copy(segment.Items, segment.Offset, items, 0, length);
		return FromArray(items);
	}

	public static Segment<T> FromArray(T[] items)
	{
		return new Segment<T>(items, 0, items.Length);
	}

	public static Segment<T> CreateSized(int capacity)
	{
		// Length 0 with room for capacity elements, unlike Segment(int), whose Length equals the
		// array size.
		return new Segment<T>(new T[capacity], 0, 0);
	}

	public static Segment<T> Concatenate(Segment<T>[] segments)
	{
		int total = segments[0].Length;
		int i = 0;
		while ((i = i + 1) < segments.Length)
		{
			total += segments[i].Length;
		}
		int length;
		Segment<T> result = new Segment<T>(total);
		foreach (Segment<T> segment in segments)
		{
			length = segment.Length;
			if (length <= 0)
			{
				continue;
			}
			// result.Offset serves as the write cursor and is reset afterwards. Example: lengths
			// 2, 0 and 3 give a total of 5, with copies at 0 and 2 and the empty one skipped.
			Array.Copy(segment.Items, segment.Offset, result.Items, result.Offset, length);
			result.Offset += length;
		}
		result.Offset = 0;
		return result;
	}

	public Segment<T> Take(int count)
	{
		Segment<T> result = new Segment<T>(count);
		Array.Copy(Items, Offset, result.Items, 0, count);
		return result;
	}

	public Segment<T> Append(Segment<T> other)
	{
		int length = Length;
		if (length == 0)
		{
			// An empty receiver returns a copy of other, which has no array when other is empty
			// too.
			return other.Merge(null);
		}
		int otherLength = other.Length;
		Segment<T> result = new Segment<T>(length + otherLength);
		Array.Copy(Items, Offset, result.Items, 0, length);
		Array.Copy(other.Items, other.Offset, result.Items, length, otherLength);
		return result;
	}

	public SegmentEnumerator GetEnumerator()
	{
		return new SegmentEnumerator(in this);
	}

	public Segment<T> Skip(int count)
	{
		Segment<T> result = this;
		// Only Offset moves; End stays, so Length shrinks by count.
		result.Offset += count;
		return result;
	}

	public Segment<T> Slice(int start, int length)
	{
		Segment<T> result = this;
		result.Offset += start;
		result.End = result.Offset + length;
		return result;
	}

	public int Remaining()
	{
		if (Items == null)
		{
			return 0;
		}
		// Counts slots from Offset to the array end, live ones included, which EnsureCapacity
		// compares against a total length.
		return Items.Length - Offset;
	}

	public int Length
	{
		get
		{
			return End - Offset;
		}
	}

	public T GetAt(int index)
	{
		// The index is relative to Offset; only the array's own bounds check it.
		return Items[Offset + index];
	}

	public void SetAt(int index, T item)
	{
		Items[Offset + index] = item;
	}

	public Segment<T> Merge(IMergeable<Segment<T>> other)
	{
		int length = Length;
		// An empty window yields default(Segment<T>), whose Items is null.
		if (length <= 0)
		{
			return default(Segment<T>);
		}
		T[] items = new T[length];
		Array.Copy(Items, Offset, items, 0, length);
		return new Segment<T>(items, 0, length);
	}

	public object Clone()
	{
		return Merge(null);
	}
}
