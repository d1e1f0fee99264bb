/*
 * Mixes two hash codes by rotate, add and XOR, and holds a random seed picked once per run.
 */
using System;

internal static class HashHelper
{
    public static readonly int InstanceHash = Guid.NewGuid().GetHashCode();

    public static int CombineHash(int h1, int h2)
    {
        unchecked
        {
            var rol5 = ((uint)h1 << 5) | ((uint)h1 >> 27);
            return ((int)rol5 + h1) ^ h2;
        }
    }
}
