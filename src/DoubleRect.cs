using System;
using System.Globalization;

/// <summary>
/// A rectangle: First is its top-left corner, Second its width and height.
/// </summary>
public sealed class DoubleRect
{
    public Vector2 First = new Vector2();
    public Vector2 Second = new Vector2();

    /// <summary>
    /// Edges count as inside.
    /// </summary>
    public bool Contains(Vector2 point)
    {
        return point.X >= First.X && point.X <= First.X + Second.X
            && point.Y >= First.Y && point.Y <= First.Y + Second.Y;
    }

    /// <summary>
    /// Reads "x,y,width,height" in the given culture's number format.
    /// </summary>
    public static DoubleRect Parse(string text, IFormatProvider provider)
    {
        string[] parts = text.Split(',');
        if (parts.Length != 4)
        {
            throw new FormatException(text);
        }
        DoubleRect rect = new DoubleRect();
        rect.First.X = double.Parse(parts[0], NumberStyles.Float, provider);
        rect.First.Y = double.Parse(parts[1], NumberStyles.Float, provider);
        rect.Second.X = double.Parse(parts[2], NumberStyles.Float, provider);
        rect.Second.Y = double.Parse(parts[3], NumberStyles.Float, provider);
        return rect;
    }
}
