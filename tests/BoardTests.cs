/*
 * Tests a puzzle board by running it through a real ActionSequence. EnterAsync parses a
 * "board;..." source line into a TestBoard and enqueues it on the shared OperationQueue, which
 * loads the tiles and shows the board. The Session serves each tile as a solid bitmap whose colour
 * comes from the tile name, so a single pixel tells which tile a cell shows. The tests then tap or
 * hint at normalised coordinates and check cell positions, history, recorded flashes and the
 * queue's current item. Because the queue is a singleton, the class sits in the "Game" collection
 * so that xunit does not run it in parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The puzzle board through Board and TileNavigator with the real pieces (BitmapPiece), in a small
/// subclass of Board (the concrete ImageViewPage is WPF). Tiles come from a test session's
/// FetchResource, each filled with a colour made from its name, or from the shipped data.
/// </summary>
[Collection("Game")]
public class BoardTests
{
    sealed class Session : DocumentSession
    {
        /// <summary>
        /// Every tile defaults to 4×3 pixels; a test can swap in another size to make one tile
        /// differ.
        /// </summary>
        public Func<string, Point> TileSize = name => new Point(4, 3);
        public bool Shipped;
        public override void ApplyPreset(CursorKind kind) { }
        public override Task<IDragTarget> FetchResource(string path)
        {
            // Shipped loads real image files from the test output folder instead of painting
            // tiles.
            if (Shipped)
            {
                return Task.FromResult<IDragTarget>(BitmapPiece.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)));
            }
            var piece = new BitmapPiece(TileSize(path));
            using (var graphics = Graphics.FromImage((Bitmap)piece.GetContent()))
            {
                // One solid colour per tile name lets a test identify a drawn tile from any one of
                // its pixels.
                graphics.Clear(ColorOf(path));
            }
            return Task.FromResult<IDragTarget>(piece);
        }
        /// <summary>
        /// The tests never call these members.
        /// </summary>
        public override Task<string> LoadDefinitionAsync() => throw new NotSupportedException();
        public override SourceBase CreateSource() => throw new NotSupportedException();
        protected override ActionSequence CreateActionSequence() => new Steps();
        public override Vector2 GetViewportSize() => new Vector2();
    }

    sealed class TestBoard : Board
    {
        public readonly List<string> Flashes = new List<string>();
        public int Shown;
        protected override object View => this;
        /// <summary>
        /// Pieces come from the session on Context, so the Session's tiles are the ones drawn.
        /// </summary>
        public override Task<IDragTarget> LoadPieceAsync(string path) => Context.FetchResource(path);
        public override IDragTarget CreatePiece(Point size) => new BitmapPiece(size);
        public override void ShowCurrent() => Shown++;
        /// <summary>
        /// Records one line per flash as "cell time AARRGGBB", which the tests compare as strings.
        /// </summary>
        public override void ApplyClue(TileNavigator cell, int time, HexColor2 color) =>
            Flashes.Add(cell.GetIndex() + " " + time + " " + color.Alpha.ToString("X2") + color.Red.ToString("X2") + color.Green.ToString("X2") + color.Blue.ToString("X2"));
    }

    sealed class Steps : ActionSequence
    {
        public override Board CreateBoard() => new TestBoard();
        protected override ILogWriter CreateClip() => throw new NotSupportedException();
    }

    /// <summary>
    /// Serves as the sequence's FinalStep, with phases that do nothing; tests only check that the
    /// queue reaches it.
    /// </summary>
    sealed class Probe : IRunnable
    {
        public Task StartAsync() => Task.CompletedTask;
        public Task ProcessAsync() => Task.CompletedTask;
        public Task StopAsync() => Task.CompletedTask;
        public Task FinishAsync() => Task.CompletedTask;
    }

    const string Prefix = "t";

    /// <summary>
    /// Alpha is forced to 255 so the colour matches an opaque bitmap pixel under ToArgb; the same
    /// name gives the same colour within a run.
    /// </summary>
    static Color ColorOf(string name) => Color.FromArgb(255, Color.FromArgb(name.GetHashCode()));

    /// <summary>
    /// Builds a tile name from Prefix, the 1-based tile position and the cell letter.
    /// </summary>
    static string Tile(int position, char letter) =>
        Prefix + (position + 1).ToString("-852703116", CultureInfo.InvariantCulture) + letter + "-852701247";

    static Vector2 At(double x, double y) => new Vector2 { X = x, Y = y };

    /// <summary>
    /// A board in a sequence, entered through the queue as the game enters a step. Without
    /// xunit's context the queue's jobs run inline.
    /// </summary>
    static async Task<TestBoard> EnterAsync(Session session, params string[] names)
    {
        // This has to happen before anything is enqueued on this thread.
        SynchronizationContext.SetSynchronizationContext(null);
        var steps = new Steps { Host = session, FinalStep = new Probe(), Source = "board;" + string.Join(";", names) };
        steps.ParseSource();
        // The source has a single board line, so the only parsed item is the board.
        var board = (TestBoard)steps.Items[0];
        await OperationQueue.GetInstance().EnqueueValue(board);
        return board;
    }

    static Color PixelOf(TestBoard board, int x, int y) => ((Bitmap)board.Current.GetContent()).GetPixel(x, y);

    [Fact]
    public async Task Load_DrawsEachCellsFirstTile_RowMajor()
    {
        // Three columns by two rows of 4×3 tiles give a 12×6 target and six cells, each with three
        // tiles; 250 is the flash time carried into every flash record.
        var board = await EnterAsync(new Session(), Prefix, "3", "2", "3", "", "", "000000 FF0000 8000FF00", "250");

        Assert.Equal(new Point(12, 6), board.GetTarget());
        Assert.Equal(6, board.GetCells().Length);
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal(0, board.GetCells()[i].Position);
            Assert.Null(board.GetCells()[i].Limit);
            // Cell i sits in column i % 3 and row i / 3, and the probed pixel lies one pixel
            // inside its tile; for example i = 4 probes (5, 4), cell 'e' in the middle of the
            // second row.
            Assert.Equal(ColorOf(Tile(0, (char)('a' + i))).ToArgb(), PixelOf(board, i % 3 * 4 + 1, i / 3 * 3 + 1).ToArgb());
        }
        // Loading draws once, and the board becomes the queue's current item.
        Assert.Equal(1, board.Shown);
        Assert.Same(board, OperationQueue.GetInstance().Current);
    }

    [Fact]
    public async Task Tap_AdvancesTheCell_RedrawsIt_AndFlashes_UntilItsLastTile()
    {
        var board = await EnterAsync(new Session(), Prefix, "3", "2", "3", "", "", "000000 FF0000 8000FF00", "250");

        // (1,1) is clamped into the last cell; (0,0) is the first.
        await board.ApplyCellAsync(At(1, 1));
        // (0,0) hits cell 0.
        await board.ApplyCellAsync(At(0, 0));

        Assert.Equal(1, board.GetCells()[5].Position);
        // (9,4) lies in column 2, row 1, which is cell 'f', now showing tile 1.
        Assert.Equal(ColorOf(Tile(1, 'f')).ToArgb(), PixelOf(board, 9, 4).ToArgb());
        Assert.Equal(ColorOf(Tile(1, 'a')).ToArgb(), PixelOf(board, 0, 0).ToArgb());
        // Cell 'b' was never tapped, so it still shows tile 0.
        Assert.Equal(ColorOf(Tile(0, 'b')).ToArgb(), PixelOf(board, 5, 0).ToArgb());
        // History lists the most recent tap first, since the taps went to cell 5 and then to cell
        // 0.
        Assert.Equal(new[] { 0, 5 }, board.History.ToArray());
        // A six-digit colour gets alpha FF, and moving to position 1 flashes the second colour.
        Assert.Equal(new[] { "5 250 FFFF0000", "0 250 FFFF0000" }, board.Flashes);
        // One show for the load plus one for each tap.
        Assert.Equal(3, board.Shown);

        // The first tap moves cell 0 to its last tile and flashes the third colour with its own
        // alpha of 80. The second tap finds no further tile, so it adds no history and no flash.
        await board.ApplyCellAsync(At(0.1, 0.1));
        await board.ApplyCellAsync(At(0.1, 0.1));

        Assert.Equal(2, board.GetCells()[0].Position);
        Assert.Equal(ColorOf(Tile(2, 'a')).ToArgb(), PixelOf(board, 0, 0).ToArgb());
        Assert.Equal(3, board.History.Count);
        Assert.Equal("0 250 8000FF00", board.Flashes[2]);
        Assert.Equal(3, board.Flashes.Count);
    }

    [Fact]
    public async Task Hint_FlashesTheNextColour_WithoutMoving_AndNotAtTheLastTile()
    {
        var board = await EnterAsync(new Session(), Prefix, "2", "1", "2", "", "", "000000 FF0000", "90");

        // In this 2×1 board, x = 0.9 falls in cell 1. A hint flashes the next position's colour
        // but moves nothing and records no history.
        await board.ProcessHintAsync(At(0.9, 0.5));
        Assert.Equal(new[] { "1 90 FFFF0000" }, board.Flashes);
        Assert.Equal(0, board.GetCells()[1].Position);
        Assert.Empty(board.History);

        await board.ApplyCellAsync(At(0.9, 0.5));
        // Cell 1 is now at its last tile, so this hint adds no flash; the two flashes are the
        // earlier hint and the tap.
        await board.ProcessHintAsync(At(0.9, 0.5));
        Assert.Equal(2, board.Flashes.Count);
    }

    [Fact]
    public async Task Solved_TheNextTapFinishesTheStep_AndMovesNothing()
    {
        var board = await EnterAsync(new Session(), Prefix, "2", "1", "2", "", "", "000000 FF0000", "90");
        var steps = board.Sequence;

        await board.ApplyCellAsync(At(0, 0));
        Assert.False(board.AreRulesSatisfied());
        // With two tiles per cell, the board counts as solved once both cells reach their last
        // tile.
        await board.ApplyCellAsync(At(1, 0));
        Assert.True(board.AreRulesSatisfied());

        await board.ApplyCellAsync(At(0, 0));
        // The finish runs as a queued job; the one queued after it runs once it is done.
        await OperationQueue.GetInstance().Enqueue(this, () => Task.CompletedTask);

        // The finishing tap flashes nothing beyond the two earlier taps.
        Assert.Equal(2, board.Flashes.Count);
        Assert.Same(steps.FinalStep, OperationQueue.GetInstance().Current);
        // Leaving the board drops its cells.
        Assert.Null(board.GetCells());
    }

    [Fact]
    public async Task ShippedBoards_Load_AndClues_SolveAtTheLimitOfTheLimitedCells()
    {
        var session = new Session { Shipped = true };
        var definition = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "definition.txt"));
        var boards = new List<string[]>();
        foreach (var line in definition.Split('\n'))
        {
            if (line.StartsWith("board;"))
            {
                // Substring(6) strips the six-character "board;" prefix, leaving the fields that
                // EnterAsync takes.
                boards.Add(line.Trim().Substring(6).Split(';'));
            }
        }
        Assert.Equal(2, boards.Count);
        // The first shipped board is entered only to confirm that it loads; the assertions concern
        // the second one.
        await EnterAsync(session, boards[0]);
        var board = await EnterAsync(session, boards[1]);

        // "ad3": cells a and d are limited to 2; "adbcda" puts steps 0 and 5 on cell a.
        Assert.Equal(new int?[] { 2, null, null, 2 }, Array.ConvertAll(board.GetCells(), cell => cell.Limit));
        // Cell a's History starts with -1, followed by the steps the order assigns to it.
        Assert.Equal(new[] { -1, 0, 5 }, board.GetCells()[0].History);
        // Two taps bring cell a (0,0) to its limit of 2 and two taps bring cell d (1,1) to its
        // limit; cells b and c are never touched, yet the board counts as solved.
        await board.ApplyCellAsync(At(0, 0));
        await board.ApplyCellAsync(At(0, 0));
        await board.ApplyCellAsync(At(1, 1));
        Assert.False(board.AreRulesSatisfied());
        await board.ApplyCellAsync(At(1, 1));
        Assert.True(board.AreRulesSatisfied());
    }

    [Theory]
    [InlineData("abe", false)]
    [InlineData("aaaa", false)]
    [InlineData("", true)]
    public async Task Load_Fails_OnAnOrderLetterPastTheCells_ACellNamedTooOften_OrAnotherTileSize(string order, bool oddSize)
    {
        var session = new Session { TileSize = name => new Point(oddSize && name == Tile(0, 'b') ? 5 : 4, 3) };
        // The board is built without a sequence, and Names takes the same fields that a source
        // line would supply.
        var board = new TestBoard { Context = session };
        board.Names(new[] { Prefix, "2", "2", "3", "", order, "000000 FF0000 00FF00", "90" });

        await Assert.ThrowsAsync<IOException>(() => board.StartAsync());
    }
}
