using System;
using System.Threading.Tasks;

/// <summary>
/// Runs the game's work one job at a time, in the order it was queued: switching the current
/// IRunnable (EnqueueValue) and callbacks of the current one (Enqueue). Every exception of a job
/// goes to ErrorHandler and the next job still runs.
/// </summary>
public sealed class OperationQueue
{
    private static readonly OperationQueue instance = new OperationQueue();
    private readonly object gate = new object();
    private Task tail = Task.CompletedTask;
    public Action<Exception> ErrorHandler;

    /// <summary>
    /// The current IRunnable.
    /// </summary>
    public IRunnable Current { get; private set; }

    public static OperationQueue GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Stops the current IRunnable, makes value the current one, then starts and enters it.
    /// </summary>
    public Task EnqueueValue(IRunnable value)
    {
        return Post(async () =>
        {
            if (Current != null)
            {
                await Current.StopAsync();
            }
            Current = value;
            await value.StartAsync();
            await value.ProcessAsync();
        });
    }

    /// <summary>
    /// Runs the callback in turn, unless owner is no longer the current one by then.
    /// </summary>
    public Task Enqueue(object owner, Func<Task> callback)
    {
        return Post(() => owner == Current ? callback() : Task.CompletedTask);
    }

    public Task Enqueue(object owner, Action callback)
    {
        return Enqueue(owner, () =>
        {
            callback();
            return Task.CompletedTask;
        });
    }

    private Task Post(Func<Task> job)
    {
        var done = new TaskCompletionSource<bool>();
        Task previous;
        lock (gate)
        {
            previous = tail;
            tail = done.Task;
        }
        RunAsync(previous, job, done);
        return done.Task;
    }

    private async Task RunAsync(Task previous, Func<Task> job, TaskCompletionSource<bool> done)
    {
        await previous;
        try
        {
            await job();
        }
        catch (Exception exception)
        {
            ErrorHandler?.Invoke(exception);
        }
        finally
        {
            done.SetResult(true);
        }
    }
}
