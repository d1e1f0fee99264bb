/*
 * Pairs an item array with a header struct that wraps an array of CacheValue segments.
 */
using System.Diagnostics.Tracing;



internal sealed class SegmentedTable<T>
{
  private readonly T[] items;
  /// <summary>
  /// GetHeader returns a copy of this struct, so calling SetSegments on the result leaves this
  /// table's stored header unchanged.
  /// </summary>
  private readonly SegmentedTable<T>.SegmentHeader header;
  public SegmentHeader GetHeader()
  {
    return this.header;
  }
  public T[] GetItems()
  {
    return this.items;
  }

  public struct SegmentHeader
  {
    private CacheValue<T>[] segments;
    public CacheValue<T>[] GetSegments()
    {
      return this.segments;
    }
    public void SetSegments(CacheValue<T>[] segments)
    {
      this.segments = segments;
    }
  }
}
