/// <summary>
/// The base of clip steps (VideoPlayerView), made by ActionSequence.CreateFormatter.
/// </summary>
public abstract class ILogWriter : Worker
{
}
