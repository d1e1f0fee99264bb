/*
 * Turns a vector's X and Y into a Size's width and height.
 */
using System.Windows;

public static class SizeExtensions
{
    public static Size ToSize(this Vector2 vector) => new Size(vector.X, vector.Y);
}
