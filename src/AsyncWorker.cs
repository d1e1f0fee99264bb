using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// An object released asynchronously; AsyncExtensions.RunCancellableAsync hands it the token.
/// </summary>
public abstract class AsyncWorker
{
    public abstract Task DisposeAsync(CancellationToken cancel);
}
