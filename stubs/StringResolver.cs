// Stand-in for the program's hidden-string lookup: the real texts are hidden, so this gives back
// the id itself as invariant text. Nothing is decoded; the shipped data is written in these tokens.
using System.Globalization;

internal static class StringResolver
{
    public static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
