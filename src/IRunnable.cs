using System.Threading.Tasks;

/// <summary>
/// What the OperationQueue runs, one at a time: StartAsync and ProcessAsync when it becomes the
/// current one, StopAsync when another replaces it, FinishAsync when its work is released.
/// </summary>
public interface IRunnable
{
    Task StartAsync();
    Task ProcessAsync();
    Task StopAsync();
    Task FinishAsync();
}
