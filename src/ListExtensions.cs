/// <summary>
/// Builds a new SortedKeySet that holds, in enumeration order, the value Merge(null) returns for
/// each source item.
/// </summary>
public static class ListExtensions
{
    public static SortedKeySet<Ty> DeepCopy<Ty>(SortedKeySet<Ty> source) where Ty : IMergeable<Ty>
    {
        var list = new SortedKeySet<Ty>();
        foreach (var item in source) {
            list.Add(item.Merge(null)); 
        }
        return list;
    }
}
