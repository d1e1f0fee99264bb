/// <summary>
/// Plays one video clip inside a black border and finishes the sequence when the clip ends; the
/// clip is the first entry of Names() under the application base directory. LoadAsync builds the
/// player with manual start, and ProcessAsync starts it after the base processing completes. The
/// MediaEnded handler queues Sequence.Finish on the OperationQueue instead of calling it from the
/// event.
/// </summary>
public sealed class VideoPlayerView : ILogWriter {
	private System.Windows.Controls.MediaElement player;
	private System.Windows.Controls.Border frame;
	protected override object View {
		get {
			return frame;
		}
	}
	protected override void ClearReferences() {
		frame = null;
		player = null;
	}
	public override async System.Threading.Tasks.Task ProcessAsync() {
		await base.ProcessAsync();
		player.Play();
	}
	protected override System.Threading.Tasks.Task LoadAsync() {
		frame = new System.Windows.Controls.Border();
		frame.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
		player = new System.Windows.Controls.MediaElement();
		// Manual keeps the clip from starting on load, so the Play call in ProcessAsync is what
		// starts it. Close releases the media when the element unloads.
		player.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
		player.UnloadedBehavior = System.Windows.Controls.MediaState.Close;
		player.Source = UriFactory.ToAbsoluteUri(FileSystemStringExtensions.CombinePath(AppExtensions.GetBaseDirectory(), Names()[0]));
		frame.Child = player;
		player.MediaEnded += OnMediaEnded;
		// Nothing on a clip can be tapped: once loaded, the pointer shows the default cursor.
		PointerMoved = () => Context.ApplyPreset(DocumentSession.CursorKind.Default);
		return TaskExtensions.CompletedTrue;
	}
	private void OnMediaEnded(object sender, System.Windows.RoutedEventArgs e) {
		OperationQueue.GetInstance().Enqueue(this, new System.Action(CompletePlayback));
	}
	private void CompletePlayback() {
		Sequence.Finish();
	}
}
public sealed class PowerOfTwoScale : InterpolationTable {
	protected override BigFloat Evaluate(double value) {
		// The scale is log2(value+1), the inverse of 2^x, so 0 gives 0, 1 gives 1 and 3 gives 2.
		return BigFloat.FromDouble(System.Math.Log(value + 1d, 2d));
	}
}
