using System.Diagnostics.Tracing;



internal sealed class SegmentedTable<TokenCreate>
{
  private readonly TokenCreate[] items;
  private readonly SegmentedTable<TokenCreate>.SegmentHeader header;
  public SegmentHeader GetHeader()
  {
    return this.header;
  }
  public TokenCreate[] GetItems()
  {
    return this.items;
  }

  /// <summary>
  /// SegmentHeader is a struct, so GetHeader returns a copy. SetSegments on that copy does not
  /// change the table's header.
  /// </summary>
  public struct SegmentHeader
  {
    private CacheValue<TokenCreate>[] segments;
    public CacheValue<TokenCreate>[] GetSegments()
    {
      return this.segments;
    }
    public void SetSegments(CacheValue<TokenCreate>[] segments)
    {
      this.segments = segments;
    }
  }
}
