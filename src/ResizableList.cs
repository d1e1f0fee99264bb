/*
 * Keeps a growable list in a Segment whose live elements lie in _segment.Items from Offset up to
 * End. Add, AddRange, AddSegment and InsertAt call EnsureCapacity, which can swap in a larger
 * array with the elements moved to index 0. Removing from the front only advances Offset, while
 * other removals and TruncateTo write default values into freed slots. Indexes taken by the
 * element methods are relative to Offset.
 */
using System;

public sealed partial class ResizableList<T> : Buffers, IIndexedBuffer<T>, IMergeable<ResizableList<T>>, ICloneable
{
	public Segment<T> _segment;

	public ResizableList()
	{
	}

	public ResizableList(int capacity)
	{
		// The list starts with Length equal to capacity, all default values; CreateWithCapacity
		// instead gives Length 0.
		_segment = new Segment<T>(capacity);
	}

	public ResizableList(T[] items)
	{
		_segment = new Segment<T>(items);
	}

	public int Length
	{
		get
		{
			return _segment.Length;
		}
	}

	/// <summary>
	/// Makes room for capacity elements from Offset. A larger array is at least twice the live
	/// length and gets the live elements at its start.
	/// </summary>
	public void EnsureCapacity(int capacity)
	{
		if (_segment.Remaining() >= capacity)
		{
			return;
		}
		int length = Length;
		// Example: Add on an empty list allocates 1 slot, then 2, then 4, each time the larger of
		// the request and twice the length. Remaining counts from Offset, so space left by
		// RemoveFirst is reclaimed only when this copy happens.
		T[] items = new T[Math.Max(capacity, length << 1)];
		if (length > 0)
		{
			Array.Copy(_segment.Items, _segment.Offset, items, 0, length);
		}
		_segment = new Segment<T>(items, 0, length);
	}

	public void AddRange(int count)
	{
		EnsureCapacity(Length + count);
		// The added slots are not written; they keep whatever the array holds there.
		_segment.End += count;
	}

	public Segment<T>.SegmentEnumerator GetEnumerator()
	{
		return _segment.GetEnumerator();
	}

	public void Add(T item)
	{
		EnsureCapacity(Length + 1);
		int index = _segment.End;
		_segment.End = index + 1;
		_segment.Items[index] = item;
	}

	public void AddSegment(Segment<T> segment)
	{
		int count = segment.Length;
		if (count <= 0)
		{
			return;
		}
		int length = Length;
		EnsureCapacity(length + count);
		Array.Copy(segment.Items, segment.Offset, _segment.Items, _segment.End, count);
		_segment.End += count;
	}

	public static ResizableList<T> CreateWithCapacity(int capacity)
	{
		ResizableList<T> list = new ResizableList<T>();
		list._segment = Segment<T>.CreateSized(capacity);
		return list;
	}

	public void SetAtGrowing(int index, T item)
	{
		int length = _segment.Length;
		if (index >= length)
		{
			int newLength = index + 1;
			if (_segment.Items == null)
			{
				_segment.Items = new T[newLength];
				_segment.Offset = 0;
				_segment.End = newLength;
			}
			else
			{
				EnsureCapacity(newLength);
				_segment.End = _segment.Offset + newLength;
				// Clears the gap between the old end and index so skipped slots read as default.
				// Example: length 3 and index 5 clear positions 3 and 4, then 5 is written,
				// leaving Length 6.
				new ArraySpan<T>(_segment.Items, _segment.Offset + length, index - length).Clear();
			}
		}
		_segment.SetAt(index, item);
	}

	public T GetAtGrowing(int index)
	{
		int length = _segment.Length;
		if (index >= length)
		{
			int newLength = index + 1;
			if (_segment.Items == null)
			{
				_segment.Items = new T[newLength];
				_segment.Offset = 0;
				_segment.End = newLength;
				return default(T);
			}
			EnsureCapacity(newLength);
			_segment.End = _segment.Offset + newLength;
			new ArraySpan<T>(_segment.Items, _segment.Offset + length, newLength - length).Clear();
			return default(T);
		}
		return _segment.GetAt(index);
	}

	public void Clear(Buffers.BufferOptions options)
	{
		if (_segment.Items == null)
		{
			return;
		}
		// Release drops the array so the next add allocates anew, Clear zeroes only the live
		// range, and other options keep the contents; in each case Offset and End then return to
		// 0.
		switch (options)
		{
		case Buffers.BufferOptions.Release:
			_segment.Items = null;
			break;
		case Buffers.BufferOptions.Clear:
			new ArraySpan<T>(_segment.Items, _segment.Offset, Length).Clear();
			break;
		}
		_segment.Offset = 0;
		_segment.End = 0;
	}

	public void TruncateTo(int length)
	{
		if (_segment.Items != null)
		{
			int end = _segment.Offset + length;
			if (end < _segment.End)
			{
				new ArraySpan<T>(_segment.Items, end, _segment.End - end).Clear();
				_segment.End = end;
			}
		}
	}

	public void InsertAt(int index, T item)
	{
		EnsureCapacity(Length + 1);
		// The position is read after EnsureCapacity because a new array moves Offset to 0.
		// Example: a b c with x inserted at 1 copies b c one slot right, giving a x b c.
		int position = _segment.Offset + index;
		T[] items = _segment.Items;
		int end = _segment.End;
		_segment.End = end + 1;
		Array.Copy(items, position, items, position + 1, end - position);
		_segment.SetAt(index, item);
	}

	public void RemoveAt(int index)
	{
		// A one-element list takes the last-index branch, so RemoveFirst never sees it.
		int last = Length - 1;
		if (index == last)
		{
			RemoveLast();
			return;
		}
		if (index == 0)
		{
			RemoveFirst();
			return;
		}
		int position = _segment.Offset + index;
		int next = position + 1;
		Array.Copy(_segment.Items, next, _segment.Items, position, _segment.End - next);
		_segment.End--;
		_segment.Items[_segment.End] = default(T);
	}

	public void RemoveFirst()
	{
		int index = _segment.Offset;
		// O(1) removal by moving Offset; the slot before it stays unused.
		_segment.Offset = index + 1;
		_segment.Items[index] = default(T);
	}

	public void RemoveLast()
	{
		int index = _segment.End - 1;
		_segment.End = index;
		_segment.Items[index] = default(T);
	}

	public T GetAt(int index)
	{
		return _segment.GetAt(index);
	}

	public void SetAt(int index, T item)
	{
		_segment.SetAt(index, item);
	}

	public ResizableList<T> Merge(IMergeable<ResizableList<T>> other)
	{
		// The copy holds only the live elements in an exact-size array at Offset 0; an empty list
		// gives a copy with no array.
		ResizableList<T> copy = new ResizableList<T>();
		copy._segment = _segment.Merge(null);
		return copy;
	}

	public object Clone()
	{
		return Merge(null);
	}
}
