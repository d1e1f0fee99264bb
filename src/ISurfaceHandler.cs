/// <summary>
/// Shows a board's hint: the cell flashes the colour, fading out over the duration.
/// </summary>
public interface ISurfaceHandler
{
    void Handle(TileNavigator navigator, int durationMilliseconds, HexColor2 color);
}
