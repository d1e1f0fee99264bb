/*
 * Lets code move onto a WPF Dispatcher's thread. Awaiting a Dispatcher directly resumes on its
 * thread. The Invoke helpers queue work with BeginInvoke and return a Task, which a
 * TaskCompletionSource completes with the work's result or exception. Each helper returns at once,
 * and its task finishes only after the dispatcher runs the queued delegate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

public static class DispatcherExtensions
{
    /// <summary>
    /// The compiler calls OnCompleted only after IsCompleted returned false.
    /// </summary>
    public struct DispatcherAwaiter : INotifyCompletion
    {
        private readonly Dispatcher _dispatcher;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DispatcherAwaiter(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Already on the dispatcher's thread, await goes on without queueing.
        /// </summary>
        public bool IsCompleted => _dispatcher.CheckAccess();

        /// <summary>
        /// There is no value to return, because switching threads produces no result.
        /// </summary>
        public void GetResult()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action continuation)
        {
            // Access is checked again so a continuation already on the dispatcher thread runs
            // inline instead of being queued.
            if (_dispatcher.CheckAccess())
                continuation();
            else
                _dispatcher.BeginInvoke(continuation);
        }
    }

    /// <summary>
    /// Returns an awaiter that continues on the dispatcher's thread.
    /// </summary>
    public static DispatcherAwaiter GetAwaiter(this Dispatcher dispatcher)
    {
        // This extension method is what makes "await dispatcher" compile.
        return new DispatcherAwaiter(dispatcher);
    }

    public static Task<T> InvokeAsyncTask<T>(this Dispatcher dispatcher, Func<Task<T>> func)
    {
        var result = new TaskCompletionSource<T>();

        // The async lambda becomes an async void Action, so exceptions are caught inside and
        // routed into the task instead of escaping to the dispatcher.
        dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    // ConfigureAwait(true) keeps the lambda's remainder on the dispatcher's
                    // context after func's task completes.
                    result.TrySetResult(await func().ConfigureAwait(true));
                }
                catch (Exception exception)
                {
                    result.TrySetException(exception);
                }
            })
        );

        return result.Task;
    }

    public static Task<T> InvokeAsync<T>(this Dispatcher dispatcher, Func<T> func)
    {
        var result = new TaskCompletionSource<T>();

        dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    result.TrySetResult(func());
                }
                catch (Exception exception)
                {
                    result.TrySetException(exception);
                }
            })
        );

        return result.Task;
    }

    public static Task InvokeAsyncTask(this Dispatcher dispatcher, Func<Task> func)
    {
        var result = new TaskCompletionSource<bool>();

        dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    // Success is signalled only after the awaited task finishes without throwing.
                    await TaskExtensions.AwaitWithoutContext2(func());
                    result.TrySetResult(true);
                }
                catch (Exception exception)
                {
                    result.TrySetException(exception);
                }
            })
        );

        return result.Task;
    }

    public static Task InvokeAsyncAction(this Dispatcher dispatcher, Action action)
    {
        var result = new TaskCompletionSource<bool>();

        dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The action runs synchronously on the dispatcher thread, so the task
                    // completes only after it returns.
                    action();
                    result.TrySetResult(true);
                }
                catch (Exception exception)
                {
                    result.TrySetException(exception);
                }
            })
        );

        return result.Task;
    }
}
