/// <summary>
/// How a page is opened: played at once, continued (Act), or from the music entry.
/// </summary>
public enum PlayMode
{
    Play,
    Act,
    Music
}
