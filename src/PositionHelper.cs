/// <summary>
/// Tags of SequenceSlice positions: the high bits of the start and end tags tell the kind of
/// object (segment 0/0, array 0/1, manager 1/0, string 1/1); the low 31 bits are the index.
/// </summary>
internal static class PositionHelper
{
    public static int SegmentStart(int index)
    {
        return index;
    }

    public static int SegmentEnd(int index)
    {
        return index;
    }

    public static int ArrayStart(int index)
    {
        return index;
    }

    public static int ArrayEnd(int index)
    {
        return index | int.MinValue;
    }

    public static int ManagerStart(int index)
    {
        return index | int.MinValue;
    }

    public static int ManagerEnd(int index)
    {
        return index;
    }

    public static int StringStart(int index)
    {
        return index | int.MinValue;
    }

    public static int StringEnd(int index)
    {
        return index | int.MinValue;
    }
}
