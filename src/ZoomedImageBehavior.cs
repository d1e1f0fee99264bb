using System;
using System.Threading.Tasks;
using System.Windows.Input;

public sealed partial class ZoomedImageBehavior : SourceBase
{
	private sealed partial class MouseUpContext
	{
		public MouseButtonEventArgs Args;

		public ZoomedImageBehavior Owner;

		/// <summary>
		/// Hands the tap to the page's handler at the picture point the pointer was mapped to.
		/// </summary>
		public Task HandleAsync()
		{
			return Owner.ClickHandler(Owner.PicturePointer);
		}
	}

	private UniformStretchPanel _panel;

	/// <summary>
	/// Maps the position into picture coordinates by removing the layout offset and then dividing by
	/// the scale. Example: position 300, offset 50, scale 2 gives 125.
	/// </summary>
	public override void SetPointer(Vector2 position)
	{
		if (_panel.Child.Source != null)
		{
			Vector2 root = DocumentSession.Current.GetViewportSize();
			Vector2 imageSize = new Vector2
			{
				X = _panel.Child.Source.Width,
				Y = _panel.Child.Source.Height
			};
			DoubleRect layout = root.Split(imageSize);
			PicturePointer.X = (position.X - layout.First.X) / layout.Second.X;
			PicturePointer.Y = (position.Y - layout.First.Y) / layout.Second.Y;
		}
		base.SetPointer(position);
	}

	protected override object View
	{
		get
		{
			return _panel;
		}
	}

	protected override void ClearReferences()
	{
		_panel = null;
	}

	protected override async Task LoadAsync()
	{
		_panel = new UniformStretchPanel(this);
		_panel.Child.PreviewMouseLeftButtonUp += OnImageMouseUp;
		ScaledImage image = _panel.Child;
		IDragTarget resource = await Context.FetchResource(FileSystemStringExtensions.CombinePath(StringResolver.ResolveString(-852701566), Names()[0] + StringResolver.ResolveString(-852701247)));
		image.Source = BitmapConversions.ToBitmapSource((System.Drawing.Bitmap)resource.GetContent());
	}

	/// <summary>
	/// The event args are captured in a context object so the handling can run later through the
	/// queue instead of inside the event.
	/// </summary>
	private void OnImageMouseUp(object sender, MouseButtonEventArgs e)
	{
		MouseUpContext context = new MouseUpContext();
		context.Owner = this;
		context.Args = e;
		OperationQueue.GetInstance().Enqueue(this, new Func<Task>(context.HandleAsync));
	}
}
