/*
 * Builds a puzzle board: a row-major grid of tiles, each stepping through a numbered series of
 * images, plus two full-board pieces that it swaps between. LoadAsync parses the step's arguments,
 * creates one TileNavigator per cell, waits for all their first seeks, checks that tile sizes
 * match, then lays out and draws each cell before creating Current and dropping Previous into it.
 * Pointer positions given as fractions of the board map to a cell through ScaleIndex.
 * ApplyCellAsync advances that cell and flashes a hint colour; ProcessHintAsync only checks
 * whether the cell can advance. ClearReferences disposes and resets everything so LoadAsync can
 * run again, while subclasses supply piece creation, display and the clue effect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;
using System.IO;
using System.Globalization;

public abstract class Board : Worker
{
    /// <summary>
    /// Hooks UpdateCursor to pointer moves so the cursor changes whenever the pointer moves over
    /// the board.
    /// </summary>
    public Board()
    {
        PointerMoved = UpdateCursor;
    }
    public string Suffix = StringResolver.ResolveString(-852701247);
    private string clues;
    private HexColor2[] hints;
    public int FlashMilliseconds;
    private TileNavigator[] cells;


    /// <summary>
    /// Disposes every cell and both pieces, then drops the references so a later load starts from
    /// nothing.
    /// </summary>
    protected override void ClearReferences()
    {
        if (GetCells() != null)
        {
            foreach (var cell in GetCells())
            {
                cell.Dispose();
            }
            SetCells(null);
        }
        Current?.Dispose();
        Current = null;
        Previous?.Dispose();
        Previous = null;
        History.Clear();
        // Resetting the tile size to zero matters: LoadAsync only creates Previous and sets the
        // target when the first tile's size differs from the stored size.
        SetTileSize(default(Point));
    }


    public readonly Stack<int> History = new Stack<int>();



    public string Prefix;
    public int Width;
    public int Height;
    public int MaxCount;
    public IDragTarget Current;
    public IDragTarget Previous;
    private Point tileSize;

    private readonly List<int> order = new List<int>();
    private string orderSpec;
    private int limit;
    private Point target;
    /// <summary>
    /// Base processing runs first, and only then is the current piece shown.
    /// </summary>
    public override async Task ProcessAsync()
    {
        await base.ProcessAsync();
        ShowCurrent();
    }


    /// <summary>
    /// Maps index 1 to 0 and index MaxCount - 1 to 1 in equal steps; with MaxCount 5, index 3 gives
    /// 2 / 3. MaxCount 2 returns a fixed 0.5 and so avoids dividing by zero.
    /// </summary>
    public double ComputeRatio(int index)
    {
        return MaxCount == 2 ? 0.5 : (double)(index - 1) / (MaxCount - 2);
    }

    protected override async Task LoadAsync()
    {
        // The step's arguments: prefix, width, height, tile count, clues, order spec, the hint
        // colours as hex text split by spaces, and the hint flash time in milliseconds.
        var arguments = Names();
        Prefix = arguments[0];
        Width = IntParser.ParseInt(arguments[1], 10);
        Height = IntParser.ParseInt(arguments[2], 10);
        MaxCount = IntParser.ParseInt(arguments[3], 10);
        // An empty clue string becomes null, which leaves every cell without a limit.
        clues = arguments[4].Length == 0 ? null : arguments[4];
        orderSpec = arguments[5];
        SetHints(Array.ConvertAll(arguments[6].Split(' '), hex => new HexColor2(HexColor.ParseHex(hex))));
        FlashMilliseconds = IntParser.ParseInt(arguments[7], 10);
        int count = Width * Height;
        SetCells(new TileNavigator[count]);
        var tasks = new Task[count];
        var limited = new SortedDictionary<int, bool>();
        int cellLimit = 0;
        if (clues != null)
        {
            // The last character of the clues is a one-digit limit, stored zero-based, and each
            // earlier letter names a cell ('a' is cell 0). For example, "ac3" gives cells 0 and 2
            // a limit of 2.
            int index = clues.Length - 1;
            cellLimit = IntParser.ParseInt(clues.Substring(index), 10) - 1;
            while (--index >= 0)
            {
                limited[clues[index] - 97] = true;
            }
        }
        // Cell i is tagged with the letter 'a' + i. Its image names are Prefix, then the step
        // number 1..MaxCount in a resolved format, then the letter, then Suffix.
        char letter = 'a';
        int i;
        for (i = 0; i < count; i++)
        {
            var cell = new TileNavigator()
            {
                grid = this
            };
            GetCells()[i] = cell;
            var names = new string[MaxCount];
            int j;
            for (j = 0; j < MaxCount; j++)
            {
                names[j] = string.Concat(Prefix, (j + 1).ToString(StringResolver.ResolveString(-852703116), CultureInfo.InvariantCulture), letter.ToString(), Suffix);
            }
            cell.Items = names;
            letter++;
            // The seeks start without being awaited, so all cells load at once and are joined
            // below.
            tasks[i] = cell.SeekAsync(0);
            if (limited.ContainsKey(i))
            {
                cell.Limit = cellLimit;
            }
        }
        await TaskExtensions.AwaitWithoutContext2(Task.WhenAll(tasks));
        int x = 0;
        int y = 0;
        int column = 0;
        for (i = 0; i < count; i++)
        {
            await tasks[i];
            var cell = GetCells()[i];
            cell.SetIndex(i);
            {
                var size = cell.GetTile().GetSize();
                // Every tile must match the first tile's size. The first tile sets the board
                // tile size and a target of the whole grid size, and any later mismatch throws.
                if (size != GetTileSize())
                {
                    if (i == 0)
                    {
                        SetTileSize(size);
                        SetTarget(new Point(GetTileSize().X * Width, GetTileSize().Y * Height));
                        // Previous is created at the full board size: tile width times Width by
                        // tile height times Height.
                        Previous = CreatePiece(GetTarget());
                    }
                    else
                    {
                        throw new IOException();
                    }
                }
            }
            // Offsets advance one tile width per column and wrap to a new row after Width cells.
            // With Width 3 and 40x30 tiles, cell 4 sits at (40, 30).
            cell.Offset = new Point(x, y);
            await TaskExtensions.AwaitWithoutContext2(cell.DrawAsync());
            cell.PreloadNext();
            if (++column >= Width)
            {
                column = 0;
                x = 0;
                y += GetTileSize().Y;
            }
            else
            {
                x += GetTileSize().X;
            }
        }
        // Current is created at the same board size, and Previous is then dropped into it at the
        // origin.
        Current = CreatePiece(GetTarget());
        await TaskExtensions.AwaitWithoutContext2(Current.DropAsync(Previous, default(Point)));
        int counter = 0;
        order.Clear();
        // Each letter of the order spec appends its cell index to the order and gives that cell
        // the next running counter. For "aba", cell 0 gets 0 and 2 and cell 1 gets 1. Naming one
        // cell more than MaxCount times throws.
        if (orderSpec != null)
        {
            foreach (var c in orderSpec)
            {
                var index = (byte)c - 97;
                if (index >= GetCells().Length)
                {
                    throw new IOException(StringResolver.ResolveString(-852701427) + orderSpec + StringResolver.ResolveString(-852701204) + Prefix);
                }
                order.Add(index);
                {
                    var cell = GetCells()[index];
                    if (cell.History.Count >= MaxCount)
                    {
                        throw new IOException(StringResolver.ResolveString(-852701216) + c + StringResolver.ResolveString(-852701200) + orderSpec + StringResolver.ResolveString(-852701204) + Prefix);
                    }
                    cell.History.Add(counter++);
                }
            }
        }
    }
    /// <summary>
    /// Shows a hand cursor over any of the six slots or any projected cell, and the default cursor
    /// elsewhere.
    /// </summary>
    private void UpdateCursor()
    {
        if (DocumentSession.Current.Metrics.rightBottomSlot.Contains(Pointer) || DocumentSession.Current.Metrics.leftBottomSlot.Contains(Pointer) || DocumentSession.Current.Metrics.leftTopSlot.Contains(Pointer) || DocumentSession.Current.Metrics.rightTopSlot.Contains(Pointer) || DocumentSession.Current.Metrics.leftMiddleSlot.Contains(Pointer) || DocumentSession.Current.Metrics.rightMiddleSlot.Contains(Pointer))
        {
            DocumentSession.Current.ApplyPreset(DocumentSession.CursorKind.Hand);
            return;
        }
        foreach (var cell in GetCells())
        {
            if (DocumentSession.Current.Metrics.Project(cell).Contains(Pointer))
            {
                DocumentSession.Current.ApplyPreset(DocumentSession.CursorKind.Hand);
                return;
            }
        }
        DocumentSession.Current.ApplyPreset(DocumentSession.CursorKind.Default);
    }
    public abstract void ApplyClue(TileNavigator cell, int durationMilliseconds, HexColor2 color);
    public HexColor2[] GetHints() => this.hints;
    private void SetHints(HexColor2[] value) => this.hints = value;
    public TileNavigator[] GetCells() => this.cells;
    private void SetCells(TileNavigator[] value) => this.cells = value;
    /// <summary>
    /// Rows come from Y and columns from X. On a 4x3 board, (0.6, 0.5) gives column 2 and row 1, so
    /// index 4 * 1 + 2 = 6.
    /// </summary>
    private TileNavigator GetCell(Vector2 position)
    {
        return GetCells()[Width * ScaleIndex(position.Y, Height) + ScaleIndex(position.X, Width)];
    }
    /// <summary>
    /// The cell is only tested for a next step, not moved, and the colour is taken one past its
    /// current Position, so the hints array needs that extra entry.
    /// </summary>
    public async Task ProcessHintAsync(Vector2 position)
    {
        var cell = await LocateCellAsync(position);
        if (cell != null)
        {
            ApplyClue(cell, FlashMilliseconds, GetHints()[cell.Position + 1]);
        }
    }
    /// <summary>
    /// Returns null without a flash when the rules are already met or the cell cannot move.
    /// Otherwise the colour is taken at the cell's new Position.
    /// </summary>
    public async Task ApplyCellAsync(Vector2 position)
    {
        var cell = await ResolveCellAsync(position);
        if (cell != null)
        {
            ApplyClue(cell, FlashMilliseconds, GetHints()[cell.Position]);
        }
    }
    /// <summary>
    /// When any cell has a limit, only limited cells count and each must have reached its limit, so
    /// unlimited cells are ignored. Otherwise every cell must be at its last position, and a board
    /// with no cells passes.
    /// </summary>
    public bool AreRulesSatisfied()
    {
        var allLast = true;
        var hasLimited = false;
        var limitMissed = false;
        foreach (TileNavigator cell in GetCells())
        {
            if (cell.Limit.HasValue)
            {
                hasLimited = true;
                if (!cell.IsLimitReached())
                {
                    limitMissed = true;
                }
            }
            else if (!cell.IsLastPosition())
            {
                allLast = false;
            }
        }
        if (hasLimited)
        {
            return !limitMissed;
        }
        return allLast;
    }
    public async Task<TileNavigator> ResolveCellAsync(Vector2 position)
    {
        // A solved board finishes the sequence and ignores further clicks.
        if (AreRulesSatisfied())
        {
            Sequence.Finish();
            return null;
        }
        TileNavigator cell = GetCell(position);
        return await cell.MoveNextAsync() ? cell : null;
    }
    public async Task<TileNavigator> LocateCellAsync(Vector2 position)
    {
        var cell = GetCell(position);
        return await cell.HasNextAsync() ? cell : null;
    }
    public abstract Task<IDragTarget> LoadPieceAsync(string path);
    public abstract IDragTarget CreatePiece(Point size);
    public abstract void ShowCurrent();
    /// <summary>
    /// The shape goes into Previous, the two pieces swap so the updated one becomes Current and is
    /// shown, and then the same shape is dropped into the new Previous. This keeps both pieces in
    /// step.
    /// </summary>
    public async Task MoveShapeAsync(IDragTarget shape, Point position)
    {
        await Previous.DropAsync(shape, position);
        var current = Current;
        Current = Previous;
        ShowCurrent();
        Previous = current;
        await TaskExtensions.AwaitWithoutContext2(Previous.DropAsync(shape, position));
    }
    public Point GetTileSize() => this.tileSize;
    private void SetTileSize(Point value) => this.tileSize = value;
    public Point GetTarget() => this.target;
    private void SetTarget(Point value) => this.target = value;
    /// <summary>
    /// Multiplies a fraction by the count and floors it, clamping to the last index, so with count
    /// 4 a value of 1.0 gives 3 rather than 4.
    /// </summary>
    internal static int ScaleIndex(double value, int count)
    {
        int i = (int)Math.Floor(value * count);
        if (i < count)
        {
            return i;
        }
        return count - 1;
    }
}
