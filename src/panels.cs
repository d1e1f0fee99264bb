public sealed class VideoPlayerView : ILogWriter {
	private System.Windows.Controls.MediaElement player;
	private System.Windows.Controls.Border frame;
	protected override object GetFrameBorder() {
		return frame;
	}
	protected override void ClearReferences() {
		frame = null;
		player = null;
	}
	/// <summary>
	/// Play must be called explicitly because LoadedBehavior is Manual.
	/// </summary>
	public override async System.Threading.Tasks.Task OpenAsync() {
		await base.OpenAsync();
		player.Play();
	}
	protected override System.Threading.Tasks.Task InitializeAsync() {
		frame = new System.Windows.Controls.Border();
		frame.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
		player = new System.Windows.Controls.MediaElement();
		player.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
		// Closing on unload releases the media.
		player.UnloadedBehavior = System.Windows.Controls.MediaState.Close;
		// The clip is the first entry of Names(), resolved against the application base directory.
		player.Source = UriFactory.ToAbsoluteUri(FileSystemStringExtensions.CombinePath(AppExtensions.GetBaseDirectory(), Names()[0]));
		frame.Child = player;
		player.MediaEnded += OnMediaEnded;
		return TaskExtensions.CompletedTrue;
	}
	private void OnMediaEnded(object sender, System.Windows.RoutedEventArgs e) {
		// Completion is queued rather than run inside the MediaEnded handler.
		OperationQueue.GetInstance().Enqueue(this, new System.Action(CompletePlayback));
	}
	private void CompletePlayback() {
		Options.Complete();
	}
}
public sealed class PowerOfTwoScale : InterpolationTable {
	protected override BigFloat Evaluate(double value) {
		// The scale is 2^(value+1), so 0 gives 2, 1 gives 4 and -1 gives 1.
		return BigFloat.FromDouble(MathHelpers.Pow(2d, value + 1d));
	}
}
