/*
 * Covers segments, span views, multi-node sequence slices, memory backed by an array or a buffer
 * source, endian conversion, ThrowHelper's argument blame, type facts and per-thread instances.
 * Node and Manager supply a three-node chain and an owned buffer. Most checks trace offsets across
 * node boundaries or the parameter name an invalid range reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public partial class SpanTests
{
    /// <summary>
    /// A chain node over an int array whose running index is where its items start in the whole
    /// chain; Add links a successor that starts right after them, so arrays of 3, 2 and 3 items
    /// start at 0, 3 and 5.
    /// </summary>
    sealed class Node : CacheNode<int>
    {
        public Node(int[] items, long runningIndex)
        {
            SetValue(SegmentHelpers.AsMemory(items, 0, items.Length));
            SetRunningIndex(runningIndex);
        }

        public Node Add(int[] items)
        {
            var next = new Node(items, GetRunningIndex() + GetValue().Length());
            SetNext(next);
            return next;
        }
    }

    /// <summary>
    /// Buffer source over Items whose TryGetSegment exposes that array, so memory cut by Range maps
    /// back to it.
    /// </summary>
    sealed class Manager : BufferSourceBase<int>
    {
        public readonly int[] Items = { 10, 20, 30, 40 };
        public override ArraySpan<int> CreateBuffer() => Items;
        public override PinnedBuffer Get(int index = 0) => default(PinnedBuffer);
        public override void Get() { }
        protected override void DisposeCore(bool disposing) { }
        public BufferCursor<int> Range(int start, int length) => CursorRange(start, length);
        protected internal override bool TryGetSegment(out ArraySegment<int> segment)
        {
            segment = new ArraySegment<int>(Items);
            return true;
        }
    }

    static int[] Items(SequenceSlice<int> slice)
    {
        var items = new List<int>();
        for (var cursor = slice.GetEnumerator(); cursor.MoveNext();)
        {
            items.AddRange(cursor.Current().AsSpan().ToArray());
        }
        return items.ToArray();
    }

    static void Named<E>(string name, Action action) where E : ArgumentException
    {
        Assert.Equal(name, Assert.Throws<E>(action).ParamName);
    }

    [Fact]
    public void SegmentSlicesMergesAndConcatenates()
    {
        // Merging a slice gives a segment holding just its items at offset 0; concatenation
        // honours each part's offset, so 3,4,5 taken from 1 for 2 contributes 4,5.
        var merged = new Segment<int>(new[] { 1, 2, 3, 4, 5 }).Slice(1, 3).Merge(null);
        Assert.Equal(new[] { 2, 3, 4 }, merged.Items);
        Assert.Equal(0, merged.Offset);
        var joined = Segment<int>.Concatenate(new[] { new Segment<int>(new[] { 1, 2 }), new Segment<int>(new[] { 3, 4, 5 }, 1, 2) });
        Assert.Equal(new[] { 1, 2, 4, 5 }, joined.Items);
        Assert.Equal(4, joined.Length);
        // An empty segment merges to null Items, and appending to an empty segment still gives a
        // new array rather than the other's.
        Assert.Null(new Segment<int>(new int[3], 1, 0).Merge(null).Items);
        var other = new Segment<int>(new[] { 7 });
        Assert.NotSame(other.Items, new Segment<int>(new int[0]).Append(other).Items);
    }

    [Fact]
    public void SpanViewSlicesComparesAndCopies()
    {
        var array = new[] { 1, 2, 3, 4 };
        var view = new SpanView<int>(array);
        Assert.Equal(new[] { 2, 3 }, view.Slice(1, 2).ToArray());
        Named<ArgumentOutOfRangeException>("start", () => new SpanView<int>(array).Slice(5));
        // Equality means the same array, offset and length, not the same contents.
        Assert.True(view.Slice(1) == new SpanView<int>(array, 1, 3));
        Assert.False(view == new SpanView<int>(new[] { 1, 2, 3, 4 }));
        Assert.False(view.Slice(1, 2) == view.Slice(1, 3));
        int sum = 0;
        foreach (var item in view)
        {
            sum += item;
        }
        Assert.Equal(10, sum);
        Assert.False(view.TryCopyTo(new int[3]));
        // Overlapping copy one place on keeps the data.
        view.Slice(0, 3).CopyTo(new ArraySpan<int>(array, 1, 3));
        Assert.Equal(new[] { 1, 1, 2, 3 }, array);
    }

    [Fact]
    public void SequenceSliceMeasuresSeeksAndSlices()
    {
        var flat = new SequenceSlice<int>(new[] { 1, 2, 3, 4, 5 }, 1, 3);
        Assert.Equal(3L, flat.Length());
        Assert.Equal(new[] { 3, 4 }, Items(flat.Slice(1, 2)));
        // With its top bit masked off, the tag is the array index: start 1 plus offset 2.
        Assert.Equal(3, flat.GetPosition(2).GetTag() & int.MaxValue);

        var first = new Node(new[] { 1, 2, 3 }, 0);
        var last = first.Add(new[] { 4, 5 }).Add(new[] { 6, 7, 8 });
        // From index 1 of the first node to index 2 of the last, the length is (5 + 2) - (0 + 1) =
        // 6.
        var chain = new SequenceSlice<int>(first, 1, last, 2);
        Assert.Equal(6L, chain.Length());
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, Items(chain));
        // Offset 3 from index 1 is overall position 4, which lies in the second node (it starts at
        // 3) at index 1.
        var position = chain.GetPosition(3);
        Assert.Same(first.GetNext(), position.GetValue());
        Assert.Equal(1, position.GetTag());
        Assert.Equal(new[] { 3, 4, 5, 6 }, Items(chain.Slice(1, 4)));
        Assert.Equal(new[] { 5, 6, 7 }, Items(chain.SliceFrom(position)));
        Assert.Equal(new[] { 4, 5 }, Items(chain.Slice(2, chain.GetPosition(4))));
        // The chain spans several nodes, so there is no single segment, but the range reports its
        // ends as given.
        Assert.False(ReadResults.TryGetSingle(chain, out _));
        Assert.True(ReadResults.TryGetRange(chain, out var startNode, out var startIndex, out var endNode, out var endIndex));
        Assert.Equal(((CacheNode<int>)first, 1, (CacheNode<int>)last, 2), (startNode, startIndex, endNode, endIndex));

        // Offset 7 passes the length 6; the other cases show which argument each bad range blames,
        // such as an end node before the start node, or an end index before the start index in one
        // node.
        Assert.Throws<ArgumentOutOfRangeException>(() => chain.GetPosition(7));
        Named<ArgumentOutOfRangeException>("length", () => chain.Slice(1, 6));
        Named<ArgumentOutOfRangeException>("length", () => chain.Slice(position, -1));
        Named<ArgumentOutOfRangeException>("offset", () => chain.GetPosition(-1));
        Named<ArgumentNullException>("endSegment", () => new SequenceSlice<int>(first, 0, null, 0));
        Named<ArgumentOutOfRangeException>("endSegment", () => new SequenceSlice<int>(last, 0, first, 0));
        Named<ArgumentOutOfRangeException>("startIndex", () => new SequenceSlice<int>(first, 4, last, 0));
        Named<ArgumentOutOfRangeException>("endIndex", () => new SequenceSlice<int>(first, 2, first, 1));
        Named<ArgumentOutOfRangeException>("length", () => new SequenceSlice<int>(new int[5], 3, 3));
        Named<ArgumentOutOfRangeException>("start", () => new SequenceSlice<int>(new int[5], 6, 0));
        Named<ArgumentNullException>("array", () => new SequenceSlice<int>(null));
    }

    [Fact]
    public void MemoryGivesBackItsArrayOrManager()
    {
        var array = new[] { 1, 2, 3, 4, 5 };
        CacheValue<int> memory = SegmentHelpers.AsMemory(array, 1, 3);
        Assert.True(SegmentHelpers.TryGetSegment(memory, out var segment));
        Assert.Equal((array, 1, 3), (segment.Array, segment.Offset, segment.Count));
        Assert.Equal(new[] { 2, 3, 4 }, SegmentHelpers.ToEnumerable(memory));
        // Plain array memory has no manager, but both it and a single-memory slice give back the
        // array segment unchanged.
        Assert.False(SegmentHelpers.TryGetManager<int, Manager>(memory, out _));
        Assert.True(ReadResults.TryGetArraySegment(new SequenceSlice<int>(memory), out segment));
        Assert.Equal((array, 1, 3), (segment.Array, segment.Offset, segment.Count));

        var manager = new Manager();
        CacheValue<int> owned = manager.Range(1, 2);
        // Memory cut by the manager leads back to that manager, and through its TryGetSegment to
        // Items at offset 1, count 2.
        Assert.True(SegmentHelpers.TryGetManager(owned, out Manager back));
        Assert.Same(manager, back);
        Assert.True(SegmentHelpers.TryGetSegment(owned, out segment));
        Assert.Equal((manager.Items, 1, 2), (segment.Array, segment.Offset, segment.Count));
        Assert.Equal(new[] { 20, 30 }, owned.AsSpan().ToArray());
        var slice = new SequenceSlice<int>(owned);
        Assert.Equal(2L, slice.Length());
        Assert.Equal(new[] { 20, 30 }, Items(slice));
        Assert.Equal(4, ((CacheValue<int>)manager.GetResults()).Length());

        // A string array cannot back object memory, since writes through it could store
        // non-strings; start 4 plus length 2 passes the array's 5.
        Assert.Throws<ArrayTypeMismatchException>(() => SegmentHelpers.AsMemory<object>(new string[1], 0, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => SegmentHelpers.AsMemory(array, 4, 2));
    }

    [Fact]
    public void EndianConverterSwapsReadsAndWrites()
    {
        Assert.Equal(0x44332211u, EndianBitConverter.ReverseBytes(0x11223344u));
        Assert.Equal(0x0807060504030201ul, EndianBitConverter.ReverseBytes(0x0102030405060708ul));
        var bytes = new byte[] { 0x12, 0x34, 0x56 };
        // Only the leading bytes a type needs are read, giving 0x1234 big-endian or 0x3412
        // little-endian; an int needs four, so the try fails.
        Assert.True(EndianBitConverter.TryReadBigEndian(bytes, out short big));
        Assert.Equal(0x1234, big);
        Assert.True(EndianBitConverter.TryReadLittleEndian(bytes, out ushort little));
        Assert.Equal(0x3412, little);
        Assert.False(EndianBitConverter.TryReadBigEndian(bytes, out int _));
        var target = new byte[4];
        EndianBitConverter.WriteBigEndian(target, 0x01020304);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, target);
        // A ushort write overwrites only the first two bytes, low byte first, and leaves 3 and 4.
        EndianBitConverter.WriteLittleEndian(target, (ushort)0xABCD);
        Assert.Equal(new byte[] { 0xCD, 0xAB, 3, 4 }, target);
        Assert.False(EndianBitConverter.TryWriteBigEndian(new byte[3], 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => EndianBitConverter.WriteLittleEndian(new byte[7], 1L));
    }

    [Fact]
    public void ThrowHelperBlamesTheRightArgument()
    {
        // Against a five-item array, start 3 blames length, start 6 blames start, and a null array
        // blames array.
        Named<ArgumentOutOfRangeException>("length", () => ThrowHelper.ThrowArrayRange(new int[5], 3));
        Named<ArgumentOutOfRangeException>("start", () => ThrowHelper.ThrowArrayRange(new int[5], 6));
        Named<ArgumentNullException>("array", () => ThrowHelper.ThrowArrayRange(null, 0));
        Named<ArgumentOutOfRangeException>("start", () => ThrowHelper.ThrowStartOrLength(-1));
        Named<ArgumentOutOfRangeException>("length", () => ThrowHelper.ThrowStartOrLength(0));
    }

    struct WithText
    {
        public int Number;
        public string Text;
    }

    [Fact]
    public void TypeInfoAndPerThreadInstances()
    {
        Assert.Equal(1, TypeInfo<bool>.Size);
        Assert.Equal(4, TypeInfo<bool>.ElementSize);
        Assert.False(ArrayHelpers.ContainsReferences<int>());
        Assert.True(ArrayHelpers.ContainsReferences<string>());
        Assert.True(ArrayHelpers.ContainsReferences<WithText>());
        // An int, or a nullable enum inside a pair, holds no references; a string field anywhere
        // does.
        Assert.False(ArrayHelpers.ContainsReferences<KeyValuePair<int, DayOfWeek?>>());

        // Each thread gets its own instance, and later calls on the same thread reuse it.
        var mine = ThreadStaticHolder<List<int>>.GetInstance();
        Assert.Same(mine, ThreadStaticHolder<List<int>>.GetInstance());
        List<int> other = null;
        var thread = new Thread(() => other = ThreadStaticHolder<List<int>>.GetInstance());
        thread.Start();
        thread.Join();
        Assert.NotNull(other);
        Assert.NotSame(mine, other);
    }
}
