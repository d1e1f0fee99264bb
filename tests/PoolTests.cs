/*
 * Checks pooled and resizable buffers: the bucketed ArrayPoolBase, the static BucketArrayPool,
 * SlotCache memory owners, ResizableList, BufferWriter, PooledList over MemoryBuffer,
 * SortedKeySet, and helpers for dictionaries and array segments. The Items helpers copy a list's
 * visible elements out through GetAt so they can be compared as arrays. Each test builds its own
 * containers, except the static pools and SlotCache instances, which are shared across the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class PoolTests
{
    /// <summary>
    /// Separate overloads are needed because ResizableList exposes Length as a property and
    /// PooledList as a method.
    /// </summary>
    static int[] Items(ResizableList<int> list) => Enumerable.Range(0, list.Length).Select(list.GetAt).ToArray();

    static int[] Items(PooledList<int> list) => Enumerable.Range(0, list.Length()).Select(list.GetAt).ToArray();

    // Shared array pool with size buckets.
    [Fact]
    public void ArrayPoolRentsFromSizeBuckets()
    {
        // A request of 20 is served from the 32-element bucket, and a returned array is handed out
        // again. A request of 100 is above this pool's 64 maximum, so it gets an array of exactly
        // that length.
        var pool = ArrayPoolBase<int>.Create(64, 1);
        var rented = pool.Rent(20);
        Assert.Equal(32, rented.Length);
        pool.Return(rented, false);
        Assert.Same(rented, pool.Rent(20));
        Assert.Equal(100, pool.Rent(100).Length);
        Assert.Throws<ArgumentOutOfRangeException>(() => pool.Rent(-1));
        // Only arrays with a bucket's length can be returned.
        Assert.Throws<ArgumentException>(() => pool.Return(new int[20], false));
    }

    [Fact]
    public void ArrayPoolTriesOneLargerBucketThenAllocatesItsOwnLength()
    {
        var pool = ArrayPoolBase<int>.Create(128, 1);
        // One array per bucket: the second request finds the 32-element bucket empty and takes
        // from the 64-element bucket, and the third allocates a new 32-element array.
        Assert.Equal(32, pool.Rent(20).Length);
        Assert.Equal(64, pool.Rent(20).Length);
        Assert.Equal(32, pool.Rent(20).Length);
        // Zero-length requests always get one shared array.
        Assert.Same(pool.Rent(0), pool.Rent(0));
    }

    [Fact]
    public void ArrayPoolClearsOnlyWhenAskedAndDropsReturnsToAFullBucket()
    {
        var pool = ArrayPoolBase<int>.Create(16, 1);
        var first = pool.Rent(16);
        first[0] = 5;
        pool.Return(first, false);
        // The 16-element bucket already holds first, so this second return is dropped.
        pool.Return(new int[16], false);
        Assert.Same(first, pool.Rent(16));
        // Returning with clear set to false leaves the contents in place; returning with true
        // zeroes them.
        Assert.Equal(5, first[0]);
        pool.Return(first, true);
        Assert.Equal(0, pool.Rent(16)[0]);
    }

    // Static pool BucketArrayPool.
    [Fact]
    public void BucketArrayPoolRentsExactLengthAndClearsOnReturn()
    {
        // Arrays are rented at exactly the requested length, and only Return with true clears
        // them.
        var rented = BucketArrayPool<int>.Rent(5);
        Assert.Equal(5, rented.Length);
        rented[2] = 7;
        BucketArrayPool<int>.Return(rented);
        Assert.Equal(7, rented[2]);
        BucketArrayPool<int>.Return(rented, true);
        Assert.Equal(new int[5], rented);
    }

    // Memory owners SlotCache / PooledBufferManager.
    [Fact]
    public void SlotCacheHandsOutPooledBuffers()
    {
        var slot = SlotCache<int>.Instance().GetSlot(-1);
        // A default request (-1) gives 1024 ints, and a disposed slot refuses GetResults.
        Assert.Equal(1024, slot.GetResults().Length());
        ((IDisposable)slot).Dispose();
        Assert.Throws<ObjectDisposedException>(() => slot.GetResults());
        var error = Assert.Throws<ArgumentOutOfRangeException>(() => SlotCache<int>.Instance().GetSlot(-2));
        Assert.Equal("minimumBufferSize", error.ParamName);
    }

    [Fact]
    public void SlotCacheSizesDefaultSlotsByElementWidthAndKeepsAskedSizes()
    {
        // 512 longs take the same 4096 bytes as the 1024 ints a default int slot gets. A request
        // of 5 ints gives 16.
        Assert.Equal(512, SlotCache<long>.Instance().GetSlot(-1).GetResults().Length());
        Assert.Equal(16, SlotCache<int>.Instance().GetSlot(5).GetResults().Length());
    }

    // ResizableList.
    [Fact]
    public void ResizableListInsertsRemovesAndPads()
    {
        var list = new ResizableList<int>(new[] { 1, 2, 3, 4 });
        list.InsertAt(1, 9);
        Assert.Equal(new[] { 1, 9, 2, 3, 4 }, Items(list));
        list.RemoveAt(2);
        Assert.Equal(new[] { 1, 9, 3, 4 }, Items(list));
        // Setting index 6 on four items pads indices 4 and 5 with zeros.
        list.SetAtGrowing(6, 7);
        Assert.Equal(new[] { 1, 9, 3, 4, 0, 0, 7 }, Items(list));
    }

    [Fact]
    public void ResizableListKeepsIndicesRelativeToItsOffset()
    {
        var list = new ResizableList<int>();
        for (int i = 1; i <= 5; i++) list.Add(i);
        // Removing from the front moves the list's offset, and later indices count from the
        // remaining items.
        list.RemoveAt(0);
        list.RemoveAt(3);
        Assert.Equal(new[] { 2, 3, 4 }, Items(list));
        list.InsertAt(1, 8);
        list.SetAtGrowing(0, 6);
        Assert.Equal(new[] { 6, 8, 3, 4 }, Items(list));
        list.SetAtGrowing(5, 1);
        Assert.Equal(new[] { 6, 8, 3, 4, 0, 1 }, Items(list));
    }

    [Fact]
    public void ResizableListClearAndTruncateFollowTheirOptions()
    {
        var list = new ResizableList<int>(new[] { 1, 2, 3, 4 });
        list.TruncateTo(6);
        // TruncateTo(6) on four items changes nothing, while TruncateTo(2) zeroes the dropped tail
        // in the backing array.
        list.TruncateTo(2);
        Assert.Equal(new[] { 1, 2, 0, 0 }, list._segment.Items);
        // Clear zeroes the backing array and keeps it, while Release drops it.
        list.Clear(Buffers.BufferOptions.Clear);
        Assert.Equal(0, list.Length);
        Assert.Equal(new int[4], list._segment.Items);
        list.Add(5);
        list.Clear(Buffers.BufferOptions.Release);
        Assert.Null(list._segment.Items);
        var copy = (ResizableList<int>)new ResizableList<int>(new[] { 1, 2 }).Clone();
        Assert.Equal(new[] { 1, 2 }, Items(copy));
    }

    // BufferWriter over a Segment.
    [Fact]
    public void BufferWriterReadsLittleEndianThenPopsThenThrows()
    {
        var writer = new BufferWriter<byte>(new Segment<byte>(new byte[] { 0x34, 0x12, 0xFF }));
        // The two bytes 0x34, 0x12 read little-endian as 0x1234, and then a read past the end
        // throws the exception type given.
        Assert.Equal(0x1234, UShortExtensions.ReadUShort<EndOfStreamException>(writer));
        Assert.Equal(255, writer.Pop<EndOfStreamException>());
        Assert.Throws<EndOfStreamException>(() => writer.Pop<EndOfStreamException>());
    }

    [Fact]
    public void BufferWriterTakesOnlyWhatIsFree()
    {
        var writer = new BufferWriter<byte>(new Segment<byte>(new byte[] { 1, 2, 3, 4, 5 }, 1, 3));
        // The view covers elements 2, 3 and 4. Take fails when more is asked than is free and
        // consumes nothing, while TakeUpTo returns whatever remains.
        Assert.Throws<InvalidDataException>(() => writer.Take<InvalidDataException>(4));
        Assert.Equal(0, writer.WrittenCount);
        var taken = writer.TakeUpTo<InvalidDataException>(2);
        Assert.Equal(new byte[] { 2, 3 }, taken.Merge(null).Items);
        Assert.Equal(new byte[] { 4 }, writer.TakeUpTo<InvalidDataException>(8).Merge(null).Items);
        Assert.Equal(0, writer.GetFreeSpace());
    }

    [Fact]
    public void BufferWriterGrowsOnAppend()
    {
        var writer = new BufferWriter<int>();
        for (int i = 1; i <= 5; i++) writer.Append(i);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Items(writer.Segments));
        writer.Reset(Buffers.BufferOptions.Clear);
        // After Reset the writer still hands out a growing region of the requested length.
        var region = writer.AllocateGrowing(3);
        Assert.Equal(3, region.Length);
    }

    // PooledList / MemoryBuffer over ByteBuffer / TypedBuffer.
    [Fact]
    public void PooledListAppendsAndGrows()
    {
        var list = PooledList<int>.Create(2);
        list.Append(7, true);
        list.Append(8, true);
        // Appending beyond the initial capacity of 2 grows the list when the flag is true.
        list.Append(9, true);
        Assert.Equal(new[] { 7, 8, 9 }, Items(list));
        list.Dispose();
    }

    [Fact]
    public void PooledListAppendsAfterTheSliceOfAWrappedBuffer()
    {
        // The wrapped view holds two ints; Append puts 13 right after them, and ResetCursor(1)
        // shortens the visible length to one.
        var list = new PooledList<int>(MemoryBuffer<int>.Wrap(2, ByteBuffer.Wrap(new byte[32]), 4));
        list.SetAt(0, 11);
        list.SetAt(1, 12);
        list.Append(13, false);
        Assert.Equal(new[] { 11, 12, 13 }, Items(list));
        list.ResetCursor(1);
        Assert.Equal(new[] { 11 }, Items(list));
    }

    [Fact]
    public void MemoryBufferCopiesAndViewsItsSliceAsBytes()
    {
        var buffer = MemoryBuffer<int>.Wrap(1, ByteBuffer.Wrap(new byte[16]), 3);
        buffer.SetAt(0, 0x01020304);
        buffer.SetAt(1, 5);
        // The two-int slice views as 8 bytes, in little-endian order, as the copy shows.
        var bytes = buffer.AsBytes();
        Assert.Equal(8, bytes.Length());
        Assert.Equal(4, bytes.GetAt(0));
        var copy = buffer.Merge(null);
        Assert.Equal(new byte[] { 4, 3, 2, 1, 5, 0, 0, 0 }, copy.Data);
        Assert.Null(MemoryBuffer<int>.Create(4).Merge(null).Data);
        var list = PooledList<int>.Create(1);
        // CopyFrom carries the slice's values into a list created with capacity 1.
        list.CopyFrom(buffer, true);
        Assert.Equal(new[] { 0x01020304, 5 }, Items(list));
    }

    // SortedKeySet and ListExtensions.DeepCopy.
    struct Key : IMergeable<Key>, IComparable<Key>
    {
        public int Value;
        /// <summary>
        /// Merge multiplies by ten, so the output shows which elements DeepCopy passed through
        /// Merge.
        /// </summary>
        public Key Merge(IMergeable<Key> other) => new Key { Value = Value * 10 };
        public int CompareTo(Key other) => Value.CompareTo(other.Value);
    }

    [Fact]
    public void SortedKeySetKeepsUniqueKeysInOrder()
    {
        var set = new SortedKeySet<int>();
        // Duplicates are dropped and keys come out sorted.
        set.AddRange(new[] { 3, 1, 3, 2 });
        Assert.Equal(new[] { 1, 2, 3 }, set.ToArray<int>());
        var keys = new SortedKeySet<Key>();
        keys.AddRange(new[] { new Key { Value = 2 }, new Key { Value = 1 } });
        // The keys come out in sorted order and each is merged: 1 becomes 10 and 2 becomes 20.
        Assert.Equal(new[] { 10, 20 }, ListExtensions.DeepCopy(keys).Select((Key k) => k.Value));
        var other = new SortedKeySet<int> { 9 };
        // Consume replaces the set's contents with those of the other set.
        set.Consume(other);
        Assert.Equal(new[] { 9 }, set.ToArray<int>());
    }

    // Nearest entries, segment helpers and range search.
    struct Ranked : IRanker<int>
    {
        public int Value;
        /// <summary>
        /// The rank is negative below the key, zero at it and positive above it.
        /// </summary>
        public int Rank(int key) => Value - key;
    }

    [Fact]
    public void NearestEntriesFindTheNeighboursOfAKey()
    {
        var map = new SortedDictionary<int, string> { { 1, "a" }, { 3, "b" }, { 5, "c" } };
        // A key between two entries yields both neighbours; a key below or above all entries
        // yields only the nearest one; an exact key yields just that entry; an empty map yields
        // null.
        Assert.Equal(new[] { 3, 5 }, map.NearestEntries(4).Select(p => p.Key));
        Assert.Equal(new[] { 1 }, map.NearestEntries(0).Select(p => p.Key));
        Assert.Equal(new[] { 3 }, map.NearestEntries(3).Select(p => p.Key));
        Assert.Equal(new[] { 5 }, map.NearestEntries(9).Select(p => p.Key));
        Assert.Null(new SortedDictionary<int, string>().NearestEntries(1));
    }

    [Fact]
    public void DictionaryEqualsComparesEntriesInOrder()
    {
        var left = new SortedDictionary<int, int> { { 1, 2 } };
        Assert.True(left.DictionaryEquals(new SortedDictionary<int, int> { { 1, 2 } }));
        Assert.False(left.DictionaryEquals(new SortedDictionary<int, int> { { 1, 3 } }));
        // A dictionary with an extra entry is unequal in both directions.
        Assert.False(left.DictionaryEquals(new SortedDictionary<int, int> { { 1, 2 }, { 2, 2 } }));
        Assert.False(new SortedDictionary<int, int> { { 1, 2 }, { 2, 2 } }.DictionaryEquals(left));
        var lists = new Dictionary<int, List<int>>();
        // The second call returns the list stored by the first.
        Assert.Same(lists.GetOrCreate(1), lists.GetOrCreate(1));
    }

    [Fact]
    public void ArraySegmentsConcatenateAndCopyAdvancing()
    {
        var joined = ArraySegmentExtensions.ConcatSegments(new[] { new ArraySegment<byte>(new byte[] { 1, 2 }), new ArraySegment<byte>(new byte[] { 3, 4, 5 }, 1, 2) });
        // Each segment's offset and count are honoured, so the second segment contributes only 4
        // and 5.
        Assert.Equal(new byte[] { 1, 2, 4, 5 }, joined);
        var source = new ArraySegment<int>(new[] { 1, 2, 3 });
        var target = new ArraySegment<int>(new int[2]);
        // Copies the smaller of the two counts, here 2, and advances both segments past the copied
        // items.
        Assert.Equal(2, ArraySegmentExtensions.CopyAndAdvance(ref source, ref target));
        Assert.Equal(new[] { 3 }, source.ToArray());
        Assert.Equal(0, target.Count);
        target = new ArraySegment<int>(new int[4], 1, 3);
        Assert.Equal(1, ArraySegmentExtensions.CopyAndAdvance(ref source, ref target));
        // The copy starts at the target's offset 1, and that offset then moves to 2.
        Assert.Equal(new[] { 0, 3, 0, 0 }, target.Array);
        Assert.Equal(2, target.Offset);
    }

    [Fact]
    public void FindRangeGivesTheItemsAroundTheKey()
    {
        var segment = new Segment<Ranked>(new[] { 1, 3, 5 }.Select(v => new Ranked { Value = v }).ToArray());
        segment.FindRange(4, out int lower, out int upper);
        // With key 4 between 3 and 5 the indices are 1 and 2. Below or above every item, the
        // missing side gets the same value that both sides get for an empty slice.
        Assert.Equal((1, 2), (lower, upper));
        segment.FindRange(0, out lower, out upper);
        Assert.Equal((-93, 0), (lower, upper));
        segment.FindRange(9, out lower, out upper);
        Assert.Equal((2, -93), (lower, upper));
        segment.Slice(0, 0).FindRange(1, out lower, out upper);
        Assert.Equal((-93, -93), (lower, upper));
    }
}
