/// <summary>
/// Ranks an item against a key: above zero when the item lies past the key.
/// </summary>
public interface IRanker<C>
{
    int Rank(C key);
}
