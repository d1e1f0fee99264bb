/*
 * Lets code await a SynchronizationContext and run delegates on it as Tasks. Each Post helper
 * completes a TaskCompletionSource with the delegate's result or its exception, so failures reach
 * whoever awaits the returned Task instead of escaping on the context's thread. The awaiter
 * resumes inline when already on the context and otherwise posts the continuation.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public static class SynchronizationContextExtensions
{
    // Gets an awaiter used to await this SynchronizationContext
    public static SynchronizationContextAwaiter GetAwaiter(this SynchronizationContext @this)
    {
        return new SynchronizationContextAwaiter(@this);
    }

    // Provides an action that binds to this SynchronizationContext
    public static Action<Action> ToPostAction(this SynchronizationContext context)
    {
        // With no context, the action goes to the thread pool through Task.Run instead of being
        // posted.
        if (context == null) return action => Task.Run(action);
        return action => context.Post(_ => action(), null);
    }

    public static Task<R> PostAsync<R>(this SynchronizationContext @this, Func<Task<R>> func)
    {
        var tcs = new TaskCompletionSource<R>();
        // The async lambda becomes an async void callback, and the try around the await catches
        // both a synchronous throw from func and a fault of the task it returns.
        @this.Post(async _ =>
        {
            try { tcs.TrySetResult(await func()); }
            catch (Exception exc) { tcs.TrySetException(exc); }
        }, null);
        return tcs.Task;
    }

    public static Task<R> PostFunc<R>(this SynchronizationContext @this, Func<R> func)
    {
        var tcs = new TaskCompletionSource<R>();
        @this.Post(_ =>
        {
            try { tcs.TrySetResult(func()); }
            catch (Exception exc) { tcs.TrySetException(exc); }
        }, null);
        return tcs.Task;
    }

    // Schedules the delegate on this SynchronizationContext and returns a Task which tracks it.
    public static Task PostAsync(this SynchronizationContext @this, Func<Task> func)
    {
        var tcs = new TaskCompletionSource<bool>();
        @this.Post(async _ =>
        {
            // The result is set only after the awaited task finishes, so the returned Task tracks
            // the whole asynchronous work, not just its start.
            try { await func(); tcs.TrySetResult(true); }
            catch (Exception exc) { tcs.TrySetException(exc); }
        }, null);
        return tcs.Task;
    }

    // Schedules the delegate on this SynchronizationContext and returns a Task which tracks it.
    public static Task PostAction<I1, I2>(this SynchronizationContext @this, Action<I1, I2> action, I1 arg1, I2 arg2)
    {
        var tcs = new TaskCompletionSource<bool>();
        @this.Post(_ =>
        {
            try { action(arg1, arg2); tcs.TrySetResult(true); }
            catch (Exception exc) { tcs.TrySetException(exc); }
        }, null);
        return tcs.Task;
    }

    // Schedules the delegate on this SynchronizationContext and returns a Task which tracks it.
    public static Task PostAction(this SynchronizationContext @this, Action action)
    {
        var tcs = new TaskCompletionSource<bool>();
        @this.Post(_ =>
        {
            try { action(); tcs.TrySetResult(true); }
            catch (Exception exc) { tcs.TrySetException(exc); }
        }, null);
        return tcs.Task;
    }

    public struct SynchronizationContextAwaiter : INotifyCompletion
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SynchronizationContextAwaiter(SynchronizationContext context)
        {
            this.context = context;
        }

        public bool IsOnContext() { return SynchronizationContext.Current == context; }

        /// <summary>
        /// When the current context already is the target, await does not suspend, and the code
        /// after it continues on the same thread.
        /// </summary>
        public bool IsCompleted => IsOnContext();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetResult() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OnCompleted(Action continuation)
        {
            // The check is repeated here, so a continuation registered while on the context runs
            // at once instead of being posted.
            if (IsOnContext()) continuation();
            else context.Post(_ => continuation(), false);
        }

        private readonly SynchronizationContext context;
    }
}
