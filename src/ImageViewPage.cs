using System;
using System.Drawing;
using System.Threading.Tasks;

/// <summary>
/// The concrete board. Its view is an OverlayPanel that shows the board picture; a left click on
/// a cell advances it, a right click flashes its hint, and a click on the pause slot (rightTopSlot,
/// shown while the sequence has a NextStep) opens the pause menu.
/// </summary>
public sealed class ImageViewPage : Board
{
    private OverlayPanel panel;

    protected override object View
    {
        get { return panel; }
    }

    protected override async Task LoadAsync()
    {
        panel = new OverlayPanel();
        panel.MouseLeftButtonUp += (sender, e) => Tap(ApplyCellAsync);
        panel.MouseRightButtonUp += (sender, e) => Tap(ProcessHintAsync);
        await base.LoadAsync();
    }

    protected override void ClearReferences()
    {
        base.ClearReferences();
        panel = null;
    }

    /// <summary>
    /// Runs the action in the queue at the pointer's last position, mapped into the board
    /// picture's [0,1]² co-ordinates.
    /// </summary>
    private void Tap(Func<Vector2, Task> action)
    {
        BoundaryCalculator metrics = DocumentSession.Current.Metrics;
        if (metrics.rightTopSlot.Contains(Pointer))
        {
            // A block, not an expression: a job that awaited the switch queued behind it would never end.
            OperationQueue.GetInstance().Enqueue(this, () => { OperationQueue.GetInstance().EnqueueValue(Sequence.NextStep); });
        }
        else if (metrics.result.Contains(Pointer))
        {
            Vector2 position = new Vector2
            {
                X = (Pointer.X - metrics.result.First.X) / metrics.result.Second.X,
                Y = (Pointer.Y - metrics.result.First.Y) / metrics.result.Second.Y
            };
            OperationQueue.GetInstance().Enqueue(this, () => action(position));
        }
    }

    public override Task<IDragTarget> LoadPieceAsync(string path)
    {
        return Context.FetchResource(path);
    }

    public override IDragTarget CreatePiece(Point size)
    {
        return new BitmapPiece(size);
    }

    /// <summary>
    /// Shows the current board picture in the panel's middle.
    /// </summary>
    public override void ShowCurrent()
    {
        panel.BoardImage.Source = BitmapConversions.ToBitmapSource((Bitmap)Current.GetContent());
    }

    public override void ApplyClue(TileNavigator cell, int durationMilliseconds, HexColor2 color)
    {
        panel.Handle(cell, durationMilliseconds, color);
    }
}
