using System;
using System.Runtime.CompilerServices;

internal readonly partial struct SequenceSlice<T0>
{
    /// <summary>
    /// Each bound pairs an object (segment, array, string or manager) with an int tag; only the low
    /// 31 bits of the tag are the index.
    /// </summary>
    private readonly TaggedValue start;
    private readonly TaggedValue end;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private SequenceSlice(object startObject, int startIndex, object endObject, int endIndex)
    {
        this.start = new TaggedValue(startObject, startIndex);
        this.end = new TaggedValue(endObject, endIndex);
    }

    /// <summary>Creates a new object that represents a range between the specified start and end.</summary>
    /// <param name="startSegment">The segment holding the inclusive start of the range.</param>
    /// <param name="startIndex">The inclusive start of the range.</param>
    /// <param name="endSegment">The segment holding the exclusive end of the range.</param>
    /// <param name="endIndex">The exclusive end of the range.</param>
    public SequenceSlice(CacheNode<T0> startSegment, int startIndex, CacheNode<T0> endSegment, int endIndex)
    {
        // Rejects a null segment, a start segment with a later running index than a different end
        // segment, an index past its segment's length, and end before start within one segment.
        // The uint casts turn -1 into a huge value, so it fails the length test; an index equal to
        // the length passes.
        if (startSegment == null || endSegment == null || (startSegment != endSegment && startSegment.GetRunningIndex() > endSegment.GetRunningIndex() || ((uint)startSegment.GetValue().Length() < (uint)startIndex || ((uint)endSegment.GetValue().Length() < (uint)endIndex || startSegment == endSegment && endIndex < startIndex))))
        {
            ThrowHelper.ThrowSegmentRange<T0>(startSegment, startIndex, endSegment);
        }
        this.start = new TaggedValue(startSegment, PositionHelper.SegmentStart(startIndex));
        this.end = new TaggedValue(endSegment, PositionHelper.SegmentEnd(endIndex));
        return;
    }

    /// <summary>Creates a new object that represents a range for the specified array.</summary>
    /// <param name="array">The array.</param>
    public SequenceSlice(T0[] array)
    {
        if (array == null)
        {
            ThrowHelper.ThrowArgumentNull(SpanFieldKind.array);
        }
        this.start = new TaggedValue(array, PositionHelper.ArrayStart(0));
        this.end = new TaggedValue(array, PositionHelper.ArrayEnd(array.Length));
        return;
    }

    /// <summary>Creates a new object that represents a range of the specified length and start index for the specified array.</summary>
    /// <param name="array">The array.</param>
    /// <param name="start">The inclusive start of the range.</param>
    /// <param name="length">The length of the range.</param>
    public SequenceSlice(T0[] array, int start, int length)
    {
        // start is checked first, so array.Length - start cannot go negative. Example: Length 10
        // and start 4 leave 6, so length 7 throws.
        if (array == null || (uint)start > (uint)array.Length || (uint)length > (uint)(array.Length - start))
        {
            ThrowHelper.ThrowArrayRange(array, start);
        }
        this.start = new TaggedValue(array, PositionHelper.ArrayStart(start));
        this.end = new TaggedValue(array, PositionHelper.ArrayEnd(start + length));
        return;
    }

    /// <summary>Creates a new object that represents a range for the specified value.</summary>
    /// <param name="value">The value.</param>
    public SequenceSlice(CacheValue<T0> value)
    {
        BufferSourceBase<T0> manager;
        int startIndex;
        int endIndex;
        // Tried in order: manager, array segment, then string only when T0 is char; anything else
        // throws.
        if (SegmentHelpers.TryGetManagerSegment<T0, BufferSourceBase<T0>>(value, out manager, out startIndex, out endIndex))
        {
            this.start = new TaggedValue(manager, PositionHelper.ManagerStart(startIndex));
            this.end = new TaggedValue(manager, PositionHelper.ManagerEnd(startIndex + endIndex));
            return;
        }
        ArraySegment<T0> span;
        if (SegmentHelpers.TryGetSegment<T0>(value, out span))
        {
            var array = span.Array;
            var offset = span.Offset;
            this.start = new TaggedValue(array, PositionHelper.ArrayStart(offset));
            this.end = new TaggedValue(array, PositionHelper.ArrayEnd(offset + span.Count));
            return;
        }
        if (typeof(T0) == typeof(char))
        {
            string text;
            int offset;
            int length;
            if (!SegmentHelpers.TryGetString((CacheValue<char>)(object)value, out text, out offset, out length))
            {
                ThrowHelper.ThrowInvalidOperation();
            }
            this.start = new TaggedValue(text, PositionHelper.StringStart(offset));
            this.end = new TaggedValue(text, PositionHelper.StringEnd(offset + length));
            return;
        }
        // A struct constructor must assign every field on every path the compiler sees, so these
        // defaults follow the throw helper call.
        ThrowHelper.ThrowInvalidOperation();
        this.start = default(TaggedValue);
        this.end = default(TaggedValue);
        return;
    }

    /// <summary>Gets an empty range.</summary>
    public static readonly SequenceSlice<T0> Empty = new SequenceSlice<T0>(ArrayHelpers.TypeCache<T0>.EmptyArray);

    /// <summary>Gets the length of the range.</summary>
    public long Length()
    {
        return this.ComputeLength();
    }

    /// <summary>Determines whether the length of the range <see cref="Length" /> is equal to zero.</summary>
    public bool IsEmpty()
    {
        return this.Length() == 0L;
    }

    public CacheValue<T0> First()
    {
        return this.GetFirstSpan();
    }

    /// <summary>Gets the inclusive start of the indexing range.</summary>
    public TaggedValue StartPosition()
    {
        return this.start;
    }

    /// <summary>Gets the exclusive end of the indexing range.</summary>
    public TaggedValue EndPosition()
    {
        return this.end;
    }

    /// <summary>
    /// Creates a new object that represents a range of the specified length from the specified start.</summary>
    /// <param name="start">The inclusive start of the range.</param>
    /// <param name="length">The length of the range.</param>
    public SequenceSlice<T0> Slice(int start, int length)
    {
        return this.SliceCore(start, length);
    }

    /// <summary>
    /// Creates a new object that represents a range between the specified start and end.</summary>
    /// <param name="start">The inclusive start of the range.</param>
    /// <param name="end">The exclusive end of the range.</param>
    public SequenceSlice<T0> Slice(int start, TaggedValue end)
    {
        return this.SliceCore(start, end);
    }

    /// <summary>
    /// Creates a new object that represents a range of the specified length from the specified start.</summary>
    /// <param name="start">The inclusive start of the range.</param>
    /// <param name="length">The length of the range.</param>
    public SequenceSlice<T0> Slice(TaggedValue start, int length)
    {
        return this.SliceCore(start, length);
    }

    /// <summary>
    /// Creates a new object that represents a range between the specified start and end.</summary>
    /// <param name="start">The inclusive start of the range.</param>
    /// <param name="end">The exclusive end of the range.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SequenceSlice<T0> Slice(TaggedValue start, TaggedValue end)
    {
        ValidateBounds((uint)SequenceSlice<T0>.GetIndex(in start), start.GetValue(), (uint)SequenceSlice<T0>.GetIndex(in end), end.GetValue());
        return SliceBetween(in start, in end);
    }

    /// <summary>Creates a new object that represents a range from the specified start to the end of this range.</summary>
    /// <param name="start">The inclusive start of the range.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SequenceSlice<T0> SliceFrom(TaggedValue start)
    {
        ValidatePosition(in start);
        return SliceBetween(in start, in this.end);
    }

    /// <summary>
    /// Negative counts throw; zero returns this range unchanged without walking segments.
    /// </summary>
    public SequenceSlice<T0> SliceFrom(long number)
    {
        if (number < 0L)
        {
            ThrowHelper.ThrowStartOrLength(number);
        }
        if (number == 0L)
        {
            return this;
        }
        var position = Seek(in this.start, in this.end, number, SpanFieldKind.start);
        return SliceBetween(in position, in this.end);
    }

    public SequenceEnumerator GetEnumerator()
    {
        return new SequenceEnumerator(in this);
    }

    /// <summary>
    /// Gets the position at the specified offset from the start of the range.</summary>
    /// <param name="offset">The offset from the start of the range.</param>
    public TaggedValue GetPosition(long offset)
    {
        return this.GetPosition(offset, this.start);
    }

    /// <summary>
    /// Gets the position at the specified offset from the specified origin.</summary>
    /// <param name="offset">The offset from the origin.</param>
    /// <param name="origin">The position to start from.</param>
    public TaggedValue GetPosition(long offset, TaggedValue origin)
    {
        // origin is not checked against this range here; only Seek's bounds checks apply.
        if (offset < 0L)
        {
            ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.offset);
        }
        return this.Seek(in origin, in this.end, offset, SpanFieldKind.offset);
    }

    /// <summary>
    /// When advance is set, position takes next even if the call returns false.
    /// </summary>
    public bool TryGet(ref TaggedValue position, out CacheValue<T0> span, bool advance)
    {
        TaggedValue next;
        var result = TryGetCore(in position, out span, out next);
        if (advance)
        {
            position = next;
        }
        return result;
    }

    /// <summary>
    /// Moves number items from start, never past end. When start and end differ, start's object
    /// must be a CacheNode. Using up the start segment exactly moves on: length 8, index 3, number
    /// 5 gives (next segment, 0).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private TaggedValue Seek(in TaggedValue start, in TaggedValue end, long number, SpanFieldKind argument)
    {
        var startIndex = SequenceSlice<T0>.GetIndex(in start);
        object startObject;
        int available;
        int endIndex = SequenceSlice<T0>.GetIndex(in end);
        startObject = start.GetValue();
        object endObject = end.GetValue();
        if (startObject != endObject)
        {
            var segment = (CacheNode<T0>)startObject;
            available = segment.GetValue().Length() - startIndex;
            if (available <= number)
            {
                // A negative count means the index lies past the segment's length.
                if (available < 0)
                {
                    ThrowHelper.ThrowInvalidOperation();
                }
                return SequenceSlice<T0>.SeekMultiSegment(segment.GetNext(), endObject, endIndex, number - available, argument);
            }
        }
        else if (endIndex - startIndex < number)
        {
            // Within one object the move must fit in endIndex - startIndex, which also keeps the
            // int cast below exact.
            ThrowHelper.ThrowArgumentOutOfRange(argument);
        }
        return new TaggedValue(startObject, startIndex + (int)number);
    }

    /// <summary>
    /// Subtracts whole segment lengths until one is longer than remaining. Example: lengths 4 and
    /// 6, then the end segment with index 3; remaining 12 leaves 2, giving (end, 2). A null next
    /// before the end segment, or remaining above endIndex there, throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static TaggedValue SeekMultiSegment(CacheNode<T0> segment, object endObject, int endIndex, long remaining, SpanFieldKind argument)
    {
        for (; segment != null && segment != endObject; segment = segment.GetNext())
        {
            CacheValue<T0> value = segment.GetValue();
            int length = value.Length();
            if (length > remaining)
            {
                return new TaggedValue(segment, (int)remaining);
            }
            remaining -= length;
        }
        if (segment == null || endIndex < remaining)
        {
            ThrowHelper.ThrowArgumentOutOfRange(argument);
        }
        return new TaggedValue(segment, (int)remaining);
    }

    /// <summary>
    /// Same rule as Seek for the first segment: a count equal to what is left moves to index 0 of
    /// the next segment. Errors name length.
    /// </summary>
    private static TaggedValue SeekInSegment(CacheNode<T0> segment, object segmentObject, int startIndex, object endObject, int endIndex, long count)
    {
        CacheValue<T0> value = segment.GetValue();
        int available = value.Length() - startIndex;
        if (available > count)
        {
            return new TaggedValue(segmentObject, startIndex + (int)count);
        }
        if (available < 0)
        {
            ThrowHelper.ThrowInvalidOperation();
        }
        return SequenceSlice<T0>.SeekMultiSegment(segment.GetNext(), endObject, endIndex, count - available, SpanFieldKind.length);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int GetIndex(in TaggedValue value)
    {
        // Clears the sign bit: tag 0x80000005 gives index 5.
        return value.GetTag() & int.MaxValue;
    }

    /// <summary>
    /// One unsigned compare for start &lt;= value &lt;= end, assuming start &lt;= end. Example:
    /// start 5, end 10, value 3: 3 - 5 wraps to 4294967294, above 5, so false.
    /// </summary>
    private static bool InRange(uint value, uint start, uint end)
    {
        return value - start <= end - start;
    }

    private static bool InRange(ulong value, ulong start, ulong end)
    {
        return value - start <= end - start;
    }

    /// <summary>
    /// Items between start and end: one object gives the index difference; segments count by their
    /// running start indexes.
    /// </summary>
    private long ComputeLength()
    {
        return (long)Running(this.end.GetValue(), (uint)GetIndex(in this.end)) - (long)Running(this.start.GetValue(), (uint)GetIndex(in this.start));
    }

    private static ulong Running(object position, uint index)
    {
        var segment = position as CacheNode<T0>;
        return segment == null ? index : (ulong)segment.GetRunningIndex() + index;
    }

    /// <summary>
    /// The memory of position's object from index on: to endIndex when that object is the end
    /// object, else to the end of its segment.
    /// </summary>
    private CacheValue<T0> MemoryAt(object position, int index)
    {
        int endIndex = SequenceSlice<T0>.GetIndex(in this.end);
        var segment = position as CacheNode<T0>;
        if (segment != null)
        {
            CacheValue<T0> value = segment.GetValue();
            int stop = position == this.end.GetValue() ? endIndex : value.Length();
            return value.Slice(index, stop - index);
        }
        if (position is BufferSourceBase<T0>)
        {
            return new CacheValue<T0>(position, index | int.MinValue, endIndex - index);
        }
        return new CacheValue<T0>(position, index, endIndex - index);
    }

    private CacheValue<T0> GetFirstSpan()
    {
        return MemoryAt(this.start.GetValue(), SequenceSlice<T0>.GetIndex(in this.start));
    }

    /// <summary>
    /// The range from start to end, both given as positions in this range; the kind flags of this
    /// range's tags are kept.
    /// </summary>
    private SequenceSlice<T0> SliceBetween(in TaggedValue start, in TaggedValue end)
    {
        return new SequenceSlice<T0>(start.GetValue(), SequenceSlice<T0>.GetIndex(in start) | (this.start.GetTag() & int.MinValue), end.GetValue(), SequenceSlice<T0>.GetIndex(in end) | (this.end.GetTag() & int.MinValue));
    }

    private SequenceSlice<T0> SliceCore(long start, long length)
    {
        if (start < 0L || length < 0L)
        {
            ThrowHelper.ThrowStartOrLength(start);
        }
        var from = Seek(in this.start, in this.end, start, SpanFieldKind.start);
        return SliceBetween(in from, Seek(in from, in this.end, length, SpanFieldKind.length));
    }

    private SequenceSlice<T0> SliceCore(long start, TaggedValue end)
    {
        ValidatePosition(in end);
        if (start < 0L)
        {
            ThrowHelper.ThrowStartOrLength(start);
        }
        return SliceBetween(Seek(in this.start, in end, start, SpanFieldKind.start), in end);
    }

    private SequenceSlice<T0> SliceCore(TaggedValue start, long length)
    {
        ValidatePosition(in start);
        if (length < 0L)
        {
            ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.length);
        }
        return SliceBetween(in start, Seek(in start, in this.end, length, SpanFieldKind.length));
    }

    private void ValidatePosition(in TaggedValue position)
    {
        var index = (uint)SequenceSlice<T0>.GetIndex(in position);
        ValidateBounds(index, position.GetValue(), index, position.GetValue());
    }

    /// <summary>
    /// Throws unless start and end lie in this range with start not after end.
    /// </summary>
    private void ValidateBounds(uint startIndex, object startObject, uint endIndex, object endObject)
    {
        object first = this.start.GetValue();
        ulong low = Running(first, (uint)GetIndex(in this.start));
        ulong high = Running(this.end.GetValue(), (uint)GetIndex(in this.end));
        ulong to = Running(endObject, endIndex);
        bool foreign = !(first is CacheNode<T0>) && (startObject != first || endObject != first);
        if (startObject == null || endObject == null || foreign || !InRange(to, low, high) || !InRange(Running(startObject, startIndex), low, to))
        {
            ThrowHelper.ThrowArgumentOutOfRange();
        }
    }

    /// <summary>
    /// The memory at position up to the end of its segment (or of the range); next is the start of
    /// the following segment, or default after the end object.
    /// </summary>
    private bool TryGetCore(in TaggedValue position, out CacheValue<T0> memory, out TaggedValue next)
    {
        object current = position.GetValue();
        if (current == null)
        {
            memory = default(CacheValue<T0>);
            next = default(TaggedValue);
            return false;
        }
        memory = MemoryAt(current, SequenceSlice<T0>.GetIndex(in position));
        var segment = current as CacheNode<T0>;
        next = segment == null || current == this.end.GetValue() ? default(TaggedValue) : new TaggedValue(segment.GetNext(), 0);
        return true;
    }

    internal bool IsSingleSegment()
    {
        return this.start.GetValue() == this.end.GetValue();
    }

    internal bool TryGetRange(out CacheNode<T0> startNode, out int startIndex, out CacheNode<T0> endNode, out int endIndex)
    {
        startNode = this.start.GetValue() as CacheNode<T0>;
        endNode = this.end.GetValue() as CacheNode<T0>;
        bool found = startNode != null;
        startIndex = found ? SequenceSlice<T0>.GetIndex(in this.start) : 0;
        endIndex = found ? SequenceSlice<T0>.GetIndex(in this.end) : 0;
        return found;
    }

    internal bool TryGetArraySegment(out ArraySegment<T0> segment)
    {
        var array = this.start.GetValue() as T0[];
        int startIndex = SequenceSlice<T0>.GetIndex(in this.start);
        segment = array == null ? default(ArraySegment<T0>) : new ArraySegment<T0>(array, startIndex, SequenceSlice<T0>.GetIndex(in this.end) - startIndex);
        return array != null;
    }

    internal bool TryGetText(out string text, out int start, out int length)
    {
        text = this.start.GetValue() as string;
        start = text == null ? 0 : SequenceSlice<T0>.GetIndex(in this.start);
        length = text == null ? 0 : SequenceSlice<T0>.GetIndex(in this.end) - start;
        return text != null;
    }

    /// <summary>
    /// Provides an enumerator over the segments of this range.
    /// </summary>
    public struct SequenceEnumerator
    {
        private readonly SequenceSlice<T0> sequence;
        private TaggedValue position;
        private CacheValue<T0> current;
        public SequenceEnumerator(in SequenceSlice<T0> sequence)
        {
            this.current = default(CacheValue<T0>);
            this.position = sequence.StartPosition();
            this.sequence = sequence;
        }
        public CacheValue<T0> Current()
        {
            return this.current;
        }

        /// <summary>
        /// A position whose object is null ends enumeration without calling TryGet; otherwise
        /// TryGet fills current and advances position.
        /// </summary>
        public bool MoveNext()
        {
            if (this.position.GetValue() == null)
            {
                return false;
            }
            return this.sequence.TryGet(ref this.position, out this.current, true);
        }
    }
}
