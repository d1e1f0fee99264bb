/*
 * Drives a DocumentSession end to end through subclasses that count loads and releases, record the
 * cursor and the shown view, and build pages, boards and clips with no real view. Every tap and
 * step finish is enqueued on the shared OperationQueue singleton as a callback of the current
 * runnable. With no synchronization context the queue runs these inline, so the state is settled
 * when each await returns. The tap coordinates and step counts asserted below hold only for the
 * shipped definition. Smaller tests check ConfigLoader, the layout calculator, Split and IntParser
 * on their own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The session, its menus, sequences and queue, driven through small subclasses of the WPF-free
/// bases (the concrete BusyCursorHost and ZoomedImageBehavior are WPF). The session reads the
/// shipped definition.txt from the test's output folder.
/// </summary>
[Collection("Game")]
public partial class SessionTests
{
    /// <summary>
    /// Counts loads and releases; View returns the page itself, so Shown can be compared with a
    /// page directly.
    /// </summary>
    sealed class Page : SourceBase
    {
        public int Loads;
        public int Releases;
        protected override Task LoadAsync() { Loads++; return Task.CompletedTask; }
        protected override void ClearReferences() { Releases++; }
        protected override object View => this;
    }

    /// <summary>
    /// Stands in for a clip step, counting loads and releases.
    /// </summary>
    sealed class Clip : ILogWriter
    {
        public int Loads;
        public int Releases;
        protected override Task LoadAsync() { Loads++; return Task.CompletedTask; }
        protected override void ClearReferences() { Releases++; }
        protected override object View => this;
    }

    /// <summary>
    /// Records loads and ignores clues and display; piece loading throws, so any path that reached
    /// it would fail.
    /// </summary>
    sealed class TestBoard : Board
    {
        public int Loads;
        protected override Task LoadAsync() { Loads++; return Task.CompletedTask; }
        protected override object View => this;
        public override void ApplyClue(TileNavigator cell, int durationMilliseconds, HexColor2 color) { }
        public override Task<IDragTarget> LoadPieceAsync(string path) => throw new NotSupportedException();
        public override IDragTarget CreatePiece(Point size) => throw new NotSupportedException();
        public override void ShowCurrent() { }
    }

    /// <summary>
    /// Sequence whose steps become a TestBoard or a Clip, so the definition's steps need no real
    /// media.
    /// </summary>
    sealed class Steps : ActionSequence
    {
        public override Board CreateBoard() => new TestBoard();
        protected override ILogWriter CreateClip() => new Clip();
    }

    /// <summary>
    /// Records what it would show and which cursor preset it would apply, and keeps each page it
    /// creates in creation order.
    /// </summary>
    sealed class Session : DocumentSession
    {
        public readonly List<Page> Pages = new List<Page>();
        public CursorKind Cursor;
        public object Shown;
        public Session() { ShowView = view => Shown = view; }
        public override void ApplyPreset(CursorKind kind) { Cursor = kind; }
        public override Task<IDragTarget> FetchResource(string path) => throw new NotSupportedException();
        public override Task<string> LoadDefinitionAsync() =>
            Task.FromResult(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "definition.txt")));
        public override SourceBase CreateSource() { var page = new Page(); Pages.Add(page); return page; }
        protected override ActionSequence CreateActionSequence() => new Steps();
        public override Vector2 GetViewportSize() => new Vector2();
        // The menus in the order the session makes them.
        public Page RouterPage => Pages[0];
        public Page Options => Pages[1];
        public Page Choice => Pages[2];
        public Page Pause => Pages[3];
        public Page PageMenu => Pages[5];
    }

    sealed class Probe : IRunnable
    {
        public readonly List<string> Calls = new List<string>();
        public Task StartAsync() { Calls.Add("start"); return Task.CompletedTask; }
        public Task ProcessAsync() { Calls.Add("process"); return Task.CompletedTask; }
        public Task StopAsync() { Calls.Add("stop"); return Task.CompletedTask; }
        public Task FinishAsync() { Calls.Add("finish"); return Task.CompletedTask; }
    }

    static OperationQueue Queue => OperationQueue.GetInstance();

    static Vector2 At(double x, double y) => new Vector2 { X = x, Y = y };

    /// <summary>
    /// A tap as the image page hands it on: through the queue, as a callback of the page.
    /// </summary>
    static Task Tap(SourceBase page, double x, double y) => Queue.Enqueue(page, () => page.ClickHandler(At(x, y)));

    // The shipped router's five regions are stacked at x 0.35..0.65, region i at y 0.2 + 0.15 i.
    static Task TapRouter(Session s, int region) => Tap(s.RouterPage, 0.5, 0.25 + 0.15 * region);

    /// <summary>
    /// Without xunit's context the queue's jobs run inline, so a test sees each job's end.
    /// </summary>
    static void Inline() => SynchronizationContext.SetSynchronizationContext(null);

    static async Task<Session> StartAsync()
    {
        Inline();
        var session = new Session();
        await session.ProcessAsync();
        return session;
    }

    /// <summary>
    /// Finishes the current step from inside the queue, as a board or clip does.
    /// </summary>
    static Task FinishCurrent() => Queue.Enqueue(Queue.Current, () => ((Worker)Queue.Current).Sequence.Finish());

    /// <summary>
    /// A second ProcessAsync reuses the six pages instead of creating more, releases the clip that
    /// was playing and puts the router back in front.
    /// </summary>
    [Fact]
    public async Task ProcessAsync_BuildsFromTheDefinition_AndASecondRunRestartsThePage()
    {
        var s = await StartAsync();

        Assert.Equal(6, s.Pages.Count);
        Assert.Equal("router", s.RouterPage.Names()[0]);
        Assert.Equal(5, s.Router.conditions.Count);
        Assert.IsType<TestBoard>(s.MainView.Items[0]);
        Assert.Equal("clip.mp4", s.MainView.Items[1].Names()[0]);
        Assert.Equal(3, s.MainView.Items.Count);
        Assert.Equal(1.0, s.Metrics.parameters.Position);
        Assert.Equal(0.5, s.Metrics.parameters.Start);
        Assert.Same(s.RouterPage, Queue.Current);
        Assert.Same(s.RouterPage, s.Shown);

        // Selecting index 1 before enqueuing the sequence makes it start on the clip rather than
        // the board, loading the clip exactly once.
        s.MainView.SetIndex(1);
        await Queue.EnqueueValue(s.MainView);
        var clip = (Clip)s.MainView.Items[1];
        Assert.Equal(1, clip.Loads);
        await s.ProcessAsync();

        Assert.Equal(1, clip.Releases);
        Assert.Equal(6, s.Pages.Count);
        Assert.Same(s.RouterPage, Queue.Current);
    }

    [Fact]
    public async Task RouterTaps_OpenTheirMenusAndPages()
    {
        var s = await StartAsync();

        // Region 2 is tapped at y 0.55, inside the band that starts at 0.5; the options page
        // returns to the router from its tap at 0.85.
        await TapRouter(s, 2);
        Assert.Same(s.Options, Queue.Current);
        await Tap(s.Options, 0.5, 0.85);
        Assert.Same(s.RouterPage, Queue.Current);

        // x 0.05 lies left of every region's 0.35..0.65 span, so this tap changes nothing.
        await Tap(s.RouterPage, 0.05, 0.05);
        Assert.Same(s.RouterPage, Queue.Current);

        await TapRouter(s, 3);
        Assert.Same(s.Choice, Queue.Current);
        await Tap(s.Choice, 0.5, 0.35);
        Assert.Same(s.RouterPage, Queue.Current);

        // Choosing page 2 starts the main sequence at item 2, points the layout at that sequence
        // and sets the pause menu as its next step.
        await TapRouter(s, 4);
        Assert.Same(s.PageMenu, Queue.Current);
        await Tap(s.PageMenu, 0.5, 0.55);
        Assert.Equal(2, s.CurrentPage);
        Assert.Same(s.MainView.Items[2], Queue.Current);
        Assert.Same(s.MainView, s.Metrics.Sequence);
        Assert.Same(s.Pause, s.MainView.NextStep);

        // After a restart, region 0 goes straight to the chosen page instead of asking first, as
        // it does on a fresh session in the next test.
        await s.ProcessAsync();
        await TapRouter(s, 0);
        Assert.Same(s.MainView.Items[2], Queue.Current);
    }

    [Fact]
    public async Task ContinueOnPageOne_OffersTheChoice_WhoseOverlayLeadsToThePage()
    {
        var s = await StartAsync();

        // On a fresh session region 0 asks through the choice page; its middle option plays an
        // overlay clip that is not a sequence item and turns progress on for the layout's
        // sequence.
        await TapRouter(s, 0);
        Assert.Same(s.Choice, Queue.Current);
        await Tap(s.Choice, 0.5, 0.5);
        var overlayClip = (Worker)Queue.Current;
        Assert.DoesNotContain(overlayClip, s.MainView.Items);
        Assert.True(s.Metrics.Sequence.ShowProgress);

        // Finishing the overlay hands over to the sequence's second item, not back to the router.
        await FinishCurrent();
        Assert.Same(s.MainView.Items[1], Queue.Current);

        await s.ProcessAsync();
        await TapRouter(s, 3);
        await Tap(s.Choice, 0.5, 0.65);
        Assert.Same(s.Pause, Queue.Current);
    }

    [Fact]
    public async Task ChoiceFromTheSession_OverlayEndsBackAtTheRouter()
    {
        var s = await StartAsync();

        await TapRouter(s, 1);
        Assert.Same(s.Choice, Queue.Current);
        await Tap(s.Choice, 0.5, 0.5);
        await FinishCurrent();

        Assert.Same(s.RouterPage, Queue.Current);
    }

    [Fact]
    public async Task ConfigLoader_RunsTheActionOfTheTappedRectangle_AndSetsTheCursor()
    {
        var s = new Session();
        var menu = new ConfigLoader();
        menu.Load("a-852701387menu\nb-852701387\n1-8527013870,0,0.5,0.5\n2-8527013870.5,0.5,0.5,0.5");
        var ran = new List<int>();
        menu.actions.Add(() => { ran.Add(0); return Task.CompletedTask; });
        menu.actions.Add(() => { ran.Add(1); return Task.CompletedTask; });
        var page = new Page { Context = s };
        menu.Attach(page);

        // The second rectangle, at 0.5,0.5 and 0.5 wide and high, holds 0.75,0.75, so action 1
        // runs; 0.6,0.2 lies in neither rectangle, so ran ends as just [1].
        await page.ClickHandler(At(0.75, 0.75));
        await page.ClickHandler(At(0.6, 0.2));
        // The cursor hit test uses PicturePointer: 0.2,0.2 lies in the first rectangle and gives
        // Hand, and 0.9,0.1 lies in none and gives Arrow, whatever point SetPointer receives.
        page.PicturePointer = At(0.2, 0.2);
        page.SetPointer(At(5, 5));
        var over = s.Cursor;
        page.PicturePointer = At(0.9, 0.1);
        page.SetPointer(At(6, 6));

        Assert.Equal("menu", page.Names()[0]);
        Assert.Equal(new[] { "1", "2" }, menu.keys);
        Assert.Equal(new[] { 1 }, ran);
        Assert.Equal(DocumentSession.CursorKind.Hand, over);
        Assert.Equal(DocumentSession.CursorKind.Arrow, s.Cursor);
        Assert.Throws<IndexOutOfRangeException>(() => new ConfigLoader().Load("a-852701387menu\nb-852701387\nno separator"));
    }

    [Fact]
    public async Task Sequence_RunsItsStepsInTurn_AndEndsAtTheFinalStep()
    {
        var s = await StartAsync();
        var main = s.MainView;
        var seen = new List<int>();
        // Wraps IndexChanged but still calls the original, which keeps the session's CurrentPage
        // in step.
        var onPage = main.IndexChanged;
        main.IndexChanged = i => { seen.Add(i); onPage(i); };

        await Queue.EnqueueValue(main);
        var first = (TestBoard)main.Items[0];
        Assert.Same(first, Queue.Current);
        Assert.Same(first, s.Shown);
        await FinishCurrent();
        Assert.Same(main.Items[1], Queue.Current);
        Assert.Equal(1, s.CurrentPage);
        // The three finishes pass indexes 1, 2 and 3; reaching 3, one past the last item, readies
        // the session, returns to the router and releases the clip.
        await FinishCurrent();
        await FinishCurrent();

        Assert.Equal(new[] { 1, 2, 3 }, seen);
        Assert.True(s.IsReady);
        Assert.Same(s.RouterPage, Queue.Current);
        Assert.Equal(1, ((Clip)main.Items[1]).Releases);

        await Queue.EnqueueValue(main);
        Assert.Equal(0, s.CurrentPage);
        Assert.Equal(2, first.Loads);
    }

    [Fact]
    public void Sequence_AnUnknownStepKindFails()
    {
        var steps = new Steps { Source = "clip;a\nvideo;b" };
        Assert.Throws<FormatException>(() => steps.ParseSource());
    }

    [Fact]
    public async Task PauseMenu_ResumesTheStepAsItWas_OrLeavesToTheSession()
    {
        var s = await StartAsync();
        await TapRouter(s, 4);
        await Tap(s.PageMenu, 0.5, 0.25);
        var board = (TestBoard)Queue.Current;

        // With the pause menu shown and Metrics.Sequence cleared, the tap at 0.55 brings back the
        // same board without loading it again and points the layout at the main sequence once
        // more.
        await Queue.EnqueueValue(s.MainView.NextStep);
        s.Metrics.Sequence = null;
        await Tap(s.Pause, 0.5, 0.55);
        Assert.Same(board, Queue.Current);
        Assert.Equal(1, board.Loads);
        Assert.Same(s.MainView, s.Metrics.Sequence);

        await Queue.EnqueueValue(s.Pause);
        await Tap(s.Pause, 0.5, 0.4);
        Assert.Same(s.RouterPage, Queue.Current);

        await TapRouter(s, 1);
        await Tap(s.Choice, 0.5, 0.65);
        await Tap(s.Pause, 0.5, 0.55);
        Assert.Same(s.RouterPage, Queue.Current);
    }

    [Fact]
    public async Task Queue_SwitchesRunnables_RunsCallbacksInTurn_AndReportsErrors()
    {
        var a = new Probe();
        var b = new Probe();
        var order = new List<string>();
        var errors = new List<Exception>();
        Inline();
        Queue.ErrorHandler += errors.Add;
        try
        {
            await Queue.EnqueueValue(a);
            // A callback queued from inside a running one waits until the outer ends, even though
            // the outer throws; the exception goes to ErrorHandler and the await still completes.
            await Queue.Enqueue(a, () =>
            {
                Queue.Enqueue(a, () => { order.Add("inner"); return Task.CompletedTask; });
                order.Add("outer");
                throw new InvalidOperationException("x");
            });
            // Switching to b stops a, then starts and processes b; the next callback is addressed
            // to a, which is no longer current, so it never runs.
            await Queue.EnqueueValue(b);
            await Queue.Enqueue(a, () => { order.Add("stale"); return Task.CompletedTask; });
        }
        finally
        {
            // Removed because the queue outlives this test.
            Queue.ErrorHandler -= errors.Add;
        }

        Assert.Equal(new[] { "start", "process", "stop" }, a.Calls);
        Assert.Equal(new[] { "start", "process" }, b.Calls);
        Assert.Equal(new[] { "outer", "inner" }, order);
        Assert.IsType<InvalidOperationException>(Assert.Single(errors));
    }

    [Fact]
    public async Task UpdatePointer_HandsThePointerToTheCurrentWorker()
    {
        var s = await StartAsync();
        // 0.5,0.25 is the point TapRouter uses for region 0, so the router gives the hand cursor;
        // UpdatePointer copies the session's Pointer to the current worker.
        s.RouterPage.PicturePointer = At(0.5, 0.25);
        s.Pointer = At(40, 30);

        s.UpdatePointer();

        Assert.Equal(30, s.RouterPage.Pointer.Y);
        Assert.Equal(DocumentSession.CursorKind.Hand, s.Cursor);
    }

    [Fact]
    public void Layout_ShowsSlotsByTheSequence_AndProjectsCells()
    {
        // With repeat on and a next step set, the three columns fill the 1920 width, and the right
        // bottom slot is as tall as the side panel is wide, with its bottom level with the
        // result's.
        var steps = new Steps { RepeatEnabled = true, NextStep = new Probe() };
        var metrics = new BoundaryCalculator { Sequence = steps };
        metrics.parameters.Base = At(1920, 1080);
        metrics.Compute();

        Assert.Equal(1920, metrics.leftPanel.Second.X + metrics.result.Second.X + metrics.rightPanel.Second.X, 6);
        Assert.Equal(metrics.leftPanel.Second.X, metrics.rightBottomSlot.Second.Y, 6);
        Assert.Equal(metrics.result.First.Y + metrics.result.Second.Y, metrics.rightBottomSlot.First.Y + metrics.rightBottomSlot.Second.Y, 6);
        Assert.Equal(metrics.leftPanel.Second.X, metrics.leftMiddleSlot.Second.X, 6);
        Assert.Equal(metrics.leftPanel.Second.X, metrics.rightTopSlot.Second.X, 6);
        // Index 4 on a 3-wide board is column 1, row 1 (4 = 1 × 3 + 1), so the cell starts a third
        // of the way across and halfway down the result area.
        var board = new TestBoard { Width = 3, Height = 2 };
        var cell = new TileNavigator { grid = board };
        cell.SetIndex(4);
        var projected = metrics.Project(cell);
        Assert.Equal(metrics.result.First.X + metrics.result.Second.X / 3, projected.First.X, 6);
        Assert.Equal(metrics.result.First.Y + metrics.result.Second.Y / 2, projected.First.Y, 6);

        // With progress on, repeat off and no next step, the listed slots shrink to zero and the
        // left middle slot starts at 540, half of 1080.
        steps.ShowProgress = true;
        steps.RepeatEnabled = false;
        steps.NextStep = null;
        metrics.Compute();

        Assert.Equal(0, metrics.leftBottomSlot.Second.X);
        Assert.Equal(0, metrics.rightBottomSlot.Second.X);
        Assert.Equal(0, metrics.rightTopSlot.Second.X);
        Assert.Equal(0, metrics.rightMiddleSlot.Second.Y);
        Assert.Equal(540, metrics.leftMiddleSlot.First.Y, 6);
        Assert.Equal(metrics.leftPanel.Second.X, metrics.leftTopSlot.Second.Y, 6);
    }

    [Fact]
    public void Split_FitsTheAspectAndCentresIt()
    {
        // A square aspect in 200×100 gives a 100×100 box centred at x (200 - 100) / 2 = 50; the
        // tall case centres vertically in the same way.
        var box = At(200, 100).Split(At(4, 4));
        Assert.Equal(50, box.First.X);
        Assert.Equal(100, box.Second.X);
        var tall = At(100, 200).Split(At(4, 4));
        Assert.Equal(50, tall.First.Y);
    }

    [Fact]
    public void IntParser_OverflowIsAFormatError_AndOnlyRadixTenIsRead()
    {
        // 2147483648 is one more than int.MaxValue, and overflow surfaces as FormatException; any
        // radix but 10 throws NotImplementedException.
        Assert.Throws<FormatException>(() => IntParser.ParseInt("2147483648", 10));
        Assert.Throws<NotImplementedException>(() => IntParser.ParseInt("7", 16));
    }
}
