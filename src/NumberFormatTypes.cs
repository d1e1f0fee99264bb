/// <summary>
/// A read position in a text: what is left from it can be measured and its first char peeked.
/// </summary>
public readonly struct CharCursor
{
    private readonly string text;
    private readonly int position;

    public CharCursor(string text, int position)
    {
        this.text = text;
        this.position = position;
    }

    public int Length()
    {
        return text == null ? 0 : text.Length - position;
    }

    /// <summary>
    /// '\0' when nothing is left.
    /// </summary>
    public char FirstOrDefault()
    {
        return Length() > 0 ? text[position] : '\0';
    }
}

/// <summary>
/// Case of the hex digits NumberFormat.WriteHexDigits writes: Lower sets the ASCII lower-case
/// bit of both letters.
/// </summary>
public enum HeaderFlags : uint
{
    Upper = 0,
    Lower = 0x2020
}
