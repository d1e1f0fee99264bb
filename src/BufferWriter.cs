/*
 * Keeps a write position (WrittenCount) over the segment held by a ResizableList and hands out
 * views of that segment starting at the position. Peek builds such a view and throws the caller's
 * exception type when too little space is free, and Take does the same then moves the position
 * past the view. The write, slice and clamped-take methods all go through Take, while Allocate and
 * Append move the position with Advance instead.
 */
using System;

public sealed class BufferWriter<T> where T : unmanaged {
	public int WrittenCount;
	public ResizableList<T> Segments = new ResizableList<T>();

	public BufferWriter(Segment<T> segment) {

		Segments = new ResizableList<T>() {
			_segment = segment
		};
		WrittenCount = 0;
	}

	public BufferWriter() {
	}

	public int GetCapacity() {
		return Segments.Length;
	}

	public int GetFreeSpace() {
		// For example, a length of 16 with 10 written leaves 6 free.
		return Segments.Length - WrittenCount;
	}

	public void Reset(Buffers.BufferOptions options) {
		Segments.Clear(options);
		WrittenCount = 0;
	}

	public unsafe void WriteFrom<Ex>(NativeSpan<T> source) where Ex : Exception, new() {
		int length = source.Length();
		// Take checks the free space, throwing Ex if it is short, and advances WrittenCount before
		// the copy runs.
		Segment<T> target = Take<Ex>(length);
		fixed (T* pointer = &target.GetRef())

			Buffer.MemoryCopy(source.Start, pointer, long.MaxValue, length * TypeInfo<T>.Size);
	}

	public void Advance(int count) {
		WrittenCount += count;
		if (WrittenCount > GetCapacity())
			Segments.AddRange(count);
	}

	public void EnsureCapacity(int size) {
		Segments.EnsureCapacity(WrittenCount + size);
	}

	public Segment<T> Allocate(int size) {
		int start = WrittenCount;
		Advance(size);

		Segment<T> segment = Segments._segment;
		// start is the position before Advance, so with offset 0, start 4 and size 3 the view
		// covers 4 up to 7.
		segment.Offset = segment.Offset + start;
		segment.End = segment.Offset + size;

		return segment;
	}

	public Segment<T> AllocateGrowing(int size) {
		EnsureCapacity(size);
		Segment<T> segment = Segments._segment;
		segment.Offset = segment.Offset + WrittenCount;
		segment.End = segment.Offset + size;
		return segment;
	}

	public Segment<T> TakeUpTo<Ex>(int count) where Ex : Exception, new() {
		int max = GetFreeSpace();
		// The count is clamped to the free space, so a request of 10 with 6 free takes 6.
		if (count < max)
			max = count;

		return Take<Ex>(max);
	}

	public Segment<T> TakeRemaining() {
		return Take<Exception>(GetFreeSpace());
	}

	public Segment<T> PeekUpTo<Ex>(int count) where Ex : Exception, new() {

		int max = GetFreeSpace();
		if (count < max)
			max = count;
		return Peek<Ex>(max);
	}

	public Segment<T> Take<Ex>(int count) where Ex : Exception, new() {

		Segment<T> segment = Peek<Ex>(count);

		WrittenCount += count;
		return segment;
	}

	public Segment<T> Peek<Ex>(int count) where Ex : Exception, new() {
		// Peek leaves WrittenCount unchanged; only Take moves it.
		if (GetFreeSpace() < count) {
			throw new Ex();
		}
		Segment<T> segment = Segments._segment;
		segment.Offset += WrittenCount;
		segment.End = segment.Offset + count;
		return segment;
	}

	public void Append(T value) {
		Advance(1);
		// Advance has already moved the position, so the value is stored at the old position,
		// WrittenCount - 1.
		Segments.SetAt(WrittenCount - 1, value);
	}

	public T Pop<E>() where E : Exception, new() {
		if (WrittenCount >= Segments.Length)
			throw new E();
		int index = WrittenCount;
		WrittenCount = index + 1;
		return Segments.GetAt(index);
	}

	public Segment<T> Slice<Ex>(int count) where Ex : Exception, new() {
		return Take<Ex>(count).Merge(null);
	}

	public Segment<T> SliceRemaining<Ex>() where Ex : Exception, new() {
		return Take<Ex>(Segments.Length - WrittenCount).Merge(null);
	}
}
