using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A piece of asynchronous work that TaskExtensions2.RunAsync starts after its prepare step.
/// </summary>
public interface IAsyncRunnable
{
    Task ExecuteAsync(CancellationToken token);
}
