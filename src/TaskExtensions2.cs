/*
 * Runs a preparation step before calling ExecuteAsync on an IAsyncRunnable. The async overloads
 * await the preparation first; the Action overload calls prepare synchronously, so its exception
 * reaches the caller directly rather than through a task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public static class TaskExtensions2
{
    public static async Task RunAsync(this IAsyncRunnable runnable, CancellationToken token, Func<Task> prepare)
    {
        await prepare();
        await runnable.ExecuteAsync(token);
    }

    public static async Task RunAsync(this IAsyncRunnable runnable, Func<Task> prepare)
    {
        await prepare();
        await runnable.ExecuteAsync(default(CancellationToken));
    }

    public static Task RunAsync(this IAsyncRunnable runnable, CancellationToken token, Action prepare)
    {
        prepare();
        return runnable.ExecuteAsync(token);
    }
}
