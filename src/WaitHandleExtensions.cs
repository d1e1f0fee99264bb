/*
 * Turns a WaitHandle into a Task: an already signaled handle returns at once, and otherwise a
 * one-shot, untimed thread-pool wait completes it.
 */
using System.Threading;
using System.Threading.Tasks;

public static class WaitHandleExtensions
{
    public static Task WhenSignaled(this WaitHandle handle)
    {
        if (handle.WaitOne(0)) return TaskExtensions.CompletedTrue;
        var tcs = new TaskCompletionSource<bool>();
        ThreadPool.RegisterWaitForSingleObject(handle,
            (s, _) => tcs.TrySetResult(true), true, Timeout.Infinite, true);
        return tcs.Task;
    }
}
