using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// An object released asynchronously; AsyncExtensions.DisposeObjectAsync hands it the token.
/// </summary>
public abstract class AsyncWorker
{
    public abstract Task DisposeAsync(CancellationToken cancel);
}
