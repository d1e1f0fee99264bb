/*
 * A double-valued X/Y pair used both as a point and as a size, with ratio, copy, add, scale and
 * aspect-fit helpers.
 */
using System;

public sealed class Vector2 : Coordinate<double>, IMergeable<Vector2>, ICloneable
{
    public double Ratio()
    {
        // Follows IEEE double rules, so a zero Y gives infinity, or NaN when X is also zero.
        return X / Y;
    }
    /// <summary>
    /// The argument is ignored and a copy of this vector is returned, which lets Clone pass null.
    /// </summary>
    public Vector2 Merge(IMergeable<Vector2> original)
    {
        Vector2 copy = new Vector2();

        copy.X = X;
        copy.Y = Y;

        return copy;
    }
    public static Vector2 operator+(Vector2 point1, Vector2 point2)
    {
        Vector2 result = new Vector2();

        result.X = point1.X + point2.X;
        result.Y = point1.Y + point2.Y;

        return result;
    }
    public static Vector2 operator*(Vector2 point, double factor)
    {
        Vector2 result = new Vector2();

        result.X = factor * point.X;
        result.Y = factor * point.Y;

        return result;
    }
    /// <summary>
    /// Changes this vector in place, unlike operator*, which returns a new one.
    /// </summary>
    public void Scale(double factor)
    {
        X *= factor;
        Y *= factor;
    }
    public object Clone()
    {
        return Merge(null);
    }
    /// <summary>
    /// Fits the largest box with aspect's ratio into this size, centred on the spare axis. Only
    /// one coordinate of First is set. E.g. 200×100 with ratio 1 gives Second 100×100, First.X 50.
    /// </summary>
    public DoubleRect Split(Vector2 aspect)
    {
        DoubleRect result = new DoubleRect();

        double ratio = aspect.Ratio();

        if (Ratio() > ratio)
        {
            result.Second.Y = Y;
            result.Second.X = Y * ratio;
            result.First.X = (X - result.Second.X) / 2;
        }
        else
        {
            result.Second.X = X;
            result.Second.Y = X / ratio;
            result.First.Y = (Y - result.Second.Y) / 2;
        }

        return result;
    }
}
