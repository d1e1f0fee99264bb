/*
 * Thin pass-throughs to Math.Pow and Math.Min with no added checks.
 */
using System;

internal static class MathHelpers
{
    public static double Pow(double x, double y)
    {
        return Math.Pow(x, y);
    }

    public static long Min(long a, long b)
    {
        return Math.Min(a, b);
    }
}
