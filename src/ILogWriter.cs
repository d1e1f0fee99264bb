/// <summary>
/// The base of clip steps (VideoPlayerView), made by ActionSequence.CreateClip.
/// </summary>
public abstract class ILogWriter : Worker
{
}
