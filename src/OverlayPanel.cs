/// <summary>
/// Lays out a board image, six side images and a fill rectangle on a black background, and flashes
/// a colored fade over one tile region. Both layout passes write the size they are given into the
/// current session's Metrics parameters and recompute Metrics. Each pass then takes every image's
/// size or bounds from its matching region, so layout always follows the session's Metrics.
/// FadeOverlay gets its bounds, color and animation from Handle, which projects a navigator through
/// the same Metrics.
/// </summary>
public sealed class OverlayPanel : System.Windows.Controls.Panel, ISurfaceHandler {
	public readonly ScaledImage BoardImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage LeftTopImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage RightTopImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage LeftBottomImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage RightBottomImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage LeftMiddleImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	public readonly ScaledImage RightMiddleImage = new ScaledImage() { Stretch = System.Windows.Media.Stretch.Fill };
	/// <summary>
	/// With IsHitTestVisible false, the overlay takes no mouse input meant for the board image
	/// beneath it.
	/// </summary>
	public readonly System.Windows.Shapes.Rectangle FadeOverlay = new System.Windows.Shapes.Rectangle() { IsHitTestVisible = false };
	public OverlayPanel() {
		// Child order sets z-order. FadeOverlay draws above BoardImage but below the slot images.
		Children.Add(BoardImage);
		Children.Add(FadeOverlay);
		Children.Add(LeftTopImage);
		Children.Add(RightTopImage);
		Children.Add(LeftBottomImage);
		Children.Add(RightBottomImage);
		Children.Add(LeftMiddleImage);
		Children.Add(RightMiddleImage);
		Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
	}
	protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize) {
		BoundaryCalculator.Parameters parameters = DocumentSession.Current.Metrics.parameters;
		parameters.Base = new Vector2 { X = availableSize.Width, Y = availableSize.Height };
		DocumentSession.Current.Metrics.Compute();
		// The image-to-region pairing must match the pairing in ArrangeOverride.
		BoardImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.result.Second));
		LeftTopImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.leftTopSlot.Second));
		RightTopImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.rightTopSlot.Second));
		LeftBottomImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.leftBottomSlot.Second));
		RightBottomImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.rightBottomSlot.Second));
		LeftMiddleImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.leftMiddleSlot.Second));
		RightMiddleImage.Measure(SizeExtensions.ToSize(DocumentSession.Current.Metrics.rightMiddleSlot.Second));
		// Returning availableSize claims all the space offered, rather than the children's desired
		// sizes.
		return availableSize;
	}
	protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize) {
		BoundaryCalculator.Parameters parameters = DocumentSession.Current.Metrics.parameters;
		parameters.Base = new Vector2 { X = finalSize.Width, Y = finalSize.Height };
		DocumentSession.Current.Metrics.Compute();
		BoardImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.result));
		LeftTopImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.leftTopSlot));
		RightTopImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.rightTopSlot));
		LeftBottomImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.leftBottomSlot));
		RightBottomImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.rightBottomSlot));
		LeftMiddleImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.leftMiddleSlot));
		RightMiddleImage.Arrange(RectExtensions.GetBounds(DocumentSession.Current.Metrics.rightMiddleSlot));
		// The overlay is only measured here; Handle is where it is arranged.
		FadeOverlay.Measure(finalSize);
		return finalSize;
	}
	/// <summary>
	/// Projects the navigator's region through Metrics, places the overlay there, fills it with the
	/// given color and animates its opacity from 1 to 0 over the given milliseconds. A new call
	/// restarts the fade from 1 with the new region and color.
	/// </summary>
	public void Handle(TileNavigator navigator, int durationMilliseconds, HexColor2 color) {
		DoubleRect bounds = DocumentSession.Current.Metrics.Project(navigator);
		FadeOverlay.Arrange(RectExtensions.GetBounds(bounds));
		FadeOverlay.Fill = new System.Windows.Media.SolidColorBrush(MediaColorExtensions.ToMediaColor(color));
		FadeOverlay.BeginAnimation(System.Windows.UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(1d, 0d, System.TimeSpan.FromMilliseconds(durationMilliseconds)));
	}
}
