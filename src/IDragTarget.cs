using System;
using System.Drawing;
using System.Threading.Tasks;

/// <summary>
/// A picture that other pictures can be dropped on: a board piece or a tile.
/// </summary>
public interface IDragTarget : IDisposable
{
    /// <summary>Width and height.</summary>
    Point GetSize();

    /// <summary>Draws the shape with its top-left corner at the position.</summary>
    Task DropAsync(IDragTarget shape, Point position);

    /// <summary>The picture itself (a System.Drawing.Bitmap).</summary>
    object GetContent();
}
