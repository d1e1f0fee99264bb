using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// An image page's view: its picture scaled uniformly and centred, as ZoomedImageBehavior.SetPointer
/// maps the pointer into it.
/// </summary>
public sealed class UniformStretchPanel : Border
{
    public UniformStretchPanel(ZoomedImageBehavior owner)
    {
        Background = Brushes.Black;
        base.Child = new ScaledImage { Stretch = Stretch.Uniform };
    }

    public new ScaledImage Child => (ScaledImage)base.Child;
}
