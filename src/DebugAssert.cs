/*
 * Calls to Assert compile in only when DEBUG or UNITY_ASSERTIONS is defined.
 */
using System.Diagnostics;

public static class DebugAssert
{
    [Conditional("UNITY_ASSERTIONS")]
    [Conditional("DEBUG")]
    public static void Assert(bool condition)
    {
    }
}
