/// <summary>
/// An image that applies its own bitmap scaling mode to its visual at each render; the mode is
/// HighQuality until SetScalingMode changes it, and a change shows at the next render.
/// BitmapConversions wraps a locked GDI+ bitmap's pixels in a WPF BitmapSource.
/// </summary>
public sealed class ScaledImage : System.Windows.Controls.Image {
	private System.Windows.Media.BitmapScalingMode scalingMode = System.Windows.Media.BitmapScalingMode.HighQuality;
	protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
		VisualBitmapScalingMode = scalingMode;
		base.OnRender(drawingContext);
	}
	public System.Windows.Media.BitmapScalingMode GetScalingMode() {
		return scalingMode;
	}
	public void SetScalingMode(System.Windows.Media.BitmapScalingMode mode) {
		scalingMode = mode;
	}
}
public static class BitmapConversions {
	public static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(this System.Drawing.Bitmap bitmap) {
		System.Windows.Media.PixelFormat format;
		// Only 24-bit RGB and 32-bit ARGB map to WPF formats; any other format throws
		// NotSupportedException.
		switch (bitmap.PixelFormat) {
			case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
				format = System.Windows.Media.PixelFormats.Bgr24;
				break;
			case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
				format = System.Windows.Media.PixelFormats.Bgra32;
				break;
			default:
				throw new System.NotSupportedException();
		}
		System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
		try {
			return System.Windows.Media.Imaging.BitmapSource.Create(data.Width, data.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, format, null, data.Scan0, data.Stride * data.Height, data.Stride);
		} finally {
			bitmap.UnlockBits(data);
		}
	}
}
