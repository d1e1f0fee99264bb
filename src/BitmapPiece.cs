using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading.Tasks;

/// <summary>
/// An IDragTarget over a 32-bit ARGB System.Drawing.Bitmap.
/// </summary>
public sealed class BitmapPiece : IDragTarget
{
    private readonly Bitmap bitmap;

    /// <summary>A blank (transparent) picture of the given width and height.</summary>
    public BitmapPiece(Point size)
    {
        bitmap = new Bitmap(size.X, size.Y, PixelFormat.Format32bppArgb);
    }

    /// <summary>Loads a picture file into a copy, so the file is not kept open.</summary>
    public static BitmapPiece Load(string path)
    {
        using (var image = Image.FromFile(path))
        {
            var piece = new BitmapPiece(new Point(image.Width, image.Height));
            piece.Draw(image, Point.Empty);
            return piece;
        }
    }

    public Point GetSize()
    {
        return new Point(bitmap.Width, bitmap.Height);
    }

    public Task DropAsync(IDragTarget shape, Point position)
    {
        Draw((Bitmap)shape.GetContent(), position);
        return Task.CompletedTask;
    }

    public object GetContent()
    {
        return bitmap;
    }

    public void Dispose()
    {
        bitmap.Dispose();
    }

    private void Draw(Image image, Point position)
    {
        using (var graphics = Graphics.FromImage(bitmap))
        {
            // The shape replaces what lies under it, transparent pixels included, at its own
            // pixel size whatever its resolution; the clip keeps the rest as it was.
            var area = new Rectangle(position.X, position.Y, image.Width, image.Height);
            graphics.SetClip(area);
            graphics.CompositingMode = CompositingMode.SourceCopy;
            graphics.DrawImage(image, area);
        }
    }
}
