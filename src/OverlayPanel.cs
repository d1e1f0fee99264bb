public sealed class OverlayPanel : System.Windows.Controls.Panel, ISurfaceHandler {
	public readonly ScaledImage Tile1 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage Tile2 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage Tile3 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage Tile4 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage Tile5 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage Tile6 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage Tile7 = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly System.Windows.Shapes.Rectangle FadeOverlay = new System.Windows.Shapes.Rectangle() { IsHitTestVisible = false };
	public OverlayPanel() {
		// Child order sets z-order. FadeOverlay draws above Tile1 but below Tiles 2 to 7.
		Children.Add(Tile1);
		Children.Add(FadeOverlay);
		Children.Add(Tile2);
		Children.Add(Tile3);
		Children.Add(Tile4);
		Children.Add(Tile5);
		Children.Add(Tile6);
		Children.Add(Tile7);
		Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
	}
	protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize) {
		// Regions are recomputed from the size given to each layout pass before any tile is sized.
		BoundaryCalculator.Parameters parameters = DocumentSession.Current.Metrics.parameters;
		parameters.Base = new Vector2 { X = availableSize.Width, Y = availableSize.Height };
		DocumentSession.Current.Metrics.Compute();
		// The tile-to-region pairing must match the pairing in ArrangeOverride.
		Tile1.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.result.Second));
		Tile2.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.leftTopSlot.Second));
		Tile3.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.rightTopSlot.Second));
		Tile4.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.leftBottomSlot.Second));
		Tile5.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.rightBottomSlot.Second));
		Tile6.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.leftMiddleSlot.Second));
		Tile7.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.rightMiddleSlot.Second));
		return availableSize;
	}
	protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize) {
		BoundaryCalculator.Parameters parameters = DocumentSession.Current.Metrics.parameters;
		parameters.Base = new Vector2 { X = finalSize.Width, Y = finalSize.Height };
		DocumentSession.Current.Metrics.Compute();
		Tile1.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.result));
		Tile2.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.leftTopSlot));
		Tile3.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.rightTopSlot));
		Tile4.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.leftBottomSlot));
		Tile5.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.rightBottomSlot));
		Tile6.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.leftMiddleSlot));
		Tile7.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.rightMiddleSlot));
		// The overlay is only measured here. Handle sets its position.
		FadeOverlay.Measure(finalSize);
		return finalSize;
	}
	/// <summary>
	/// Places the overlay over the navigator's projected region and fades it from fully opaque to
	/// transparent over the given duration. A new call replaces a running fade.
	/// </summary>
	public void Handle(TileNavigator navigator, int durationMilliseconds, HexColor2 color) {
		DoubleRect bounds = DocumentSession.Current.Metrics.Project(navigator);
		FadeOverlay.Arrange(RectExtensions.GetBounds(bounds));
		FadeOverlay.Fill = new System.Windows.Media.SolidColorBrush(MediaColorExtensions.ToMediaColor(color));
		// When the fade ends, opacity holds at 0, so the overlay stays invisible until the next
		// call.
		FadeOverlay.BeginAnimation(System.Windows.UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(1d, 0d, System.TimeSpan.FromMilliseconds(durationMilliseconds)));
	}
}
