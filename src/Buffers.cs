/// <summary>
/// Base of the growable buffers; holds the options that say what emptying a buffer does with its
/// storage.
/// </summary>
public abstract class Buffers
{
    /// <summary>
    /// Release drops the storage; Clear keeps it and zeroes the live slots.
    /// </summary>
    public enum BufferOptions
    {
        Release,
        Clear
    }
}
