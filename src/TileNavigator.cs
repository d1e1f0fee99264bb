using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

public sealed partial class TileNavigator : IDisposable
{
    public int? Limit;
    public String[] Items;
    public Point Offset;
    int index;
    Point cell;
    IDragTarget tile;
    public Board grid;
    public Int32 Position;
    /// <summary>
    /// Starts with one entry so that GetHistory's copy of Position + 1 items works at Position 0.
    /// CopyTo throws once Position + 1 exceeds Count.
    /// </summary>
    public readonly System.Collections.Generic.List<Int32> History = new System.Collections.Generic.List<Int32>(new int[] { -1 });
    Task pending = TaskExtensions.CompletedTrue;
    public void Dispose()
    {
        // DisposeAsync is started but not awaited. The tile is disposed only after the pending
        // load finishes, which may be after Dispose returns.
        DisposeAsync();
    }
    public bool IsLimitReached()
    {
        // A null limit means no limit.
        if (Limit == null)
            return false;
        return Position >= Limit.Value;
    }
    public bool IsLastPosition()
    {
        return Position >= (Items.Length - 1);
    }
    public System.Collections.Generic.IEnumerable<Int32> GetHistory()
    {
        Int32[] result = new Int32[Position + 1];
        History.CopyTo(0, result, 0, Position + 1);
        return result;
    }
    public Int32 GetIndex()
    {
        return index;
    }
    public void SetIndex(Int32 value)
    {
        index = value;
        Int32 column;
        // Row-major order, e.g. value 7 on a grid 3 wide gives row 2, column 1.
        Int32 row = Math.DivRem(value, grid.Width, out column);
        SetCell(new Point(column, row));
    }
    public Point GetCell()
    {
        return cell;
    }
    void SetCell(Point point)
    {
        cell = point;
    }
    public IDragTarget GetTile()
    {
        return tile;
    }
    void SetTile(IDragTarget value)
    {
        tile = value;
    }
    public void PreloadNext()
    {
        int nextPosition = Position + 1;
        if (nextPosition >= Items.Length)
            return;
        // Preloads the next tile. At the last position nothing is loaded and pending keeps the
        // previous task.
        pending = LoadTileAsync(nextPosition);
    }
    public Task DrawAsync()
    {
        return grid.Previous.DropAsync(GetTile(), Offset);
    }
    public async Task<Boolean> MoveNextAsync()
    {
        int nextPosition = Position + 1;
        if (nextPosition >= Items.Length)
            return false;
        // The move must wait for the preload started by the last PreloadNext. Position is updated
        // before the move is awaited.
        await pending;
        Position = nextPosition;
        await grid.MoveShapeAsync(GetTile(), Offset);
        grid.History.Push(GetIndex());
        PreloadNext();
        DocumentSession.Current.UpdatePointer();
        return true;
    }
    /// <summary>
    /// Moves to the position and loads its tile.
    /// </summary>
    public Task SeekAsync(int position)
    {
        Position = position;
        return LoadTileAsync(position);
    }
    /// <summary>
    /// Loads the tile at the position in place of the current one, which is disposed.
    /// </summary>
    async Task LoadTileAsync(int position)
    {
        var loaded = await grid.LoadPieceAsync(Items[position]);
        GetTile()?.Dispose();
        SetTile(loaded);
    }
    /// <summary>
    /// Whether a hint can be shown: there is a position after the current one.
    /// </summary>
    public Task<bool> HasNextAsync()
    {
        return Task.FromResult(Position + 1 < Items.Length);
    }
    async Task DisposeAsync()
    {
        await pending;
        GetTile()?.Dispose();
    }
}
