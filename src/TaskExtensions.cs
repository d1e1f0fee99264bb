/*
 * Helpers for waiting on, combining and building tasks. Two awaitable structs wrap a task. When
 * the task is still running, they attach the await continuation through InlineTaskScheduler, so it
 * runs on whichever thread finishes the task instead of being posted to a captured context. Join
 * and Join2 block and throw the task's own exception rather than an AggregateException, and
 * WaitAndRethrow hands the first inner exception to ExceptionExtensions.Rethrow. WithCancellation
 * and WithTimeout2 end the wait without stopping the task. AwaitEachTask and RunAll wait for every
 * task before throwing for the first failed task in list order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public static class TaskExtensions
{
    /// <summary>
    /// Shared, already-completed task with result true, so callers can return it without allocating
    /// a new task each time.
    /// </summary>
    public static readonly Task<bool> CompletedTrue = Task.FromResult(true);

    public static void WaitAndRethrow(this Task task)
    {
        try
        {
            // Wait wraps any failure, including cancellation, in an AggregateException, and only
            // its first inner exception is passed on below, so any further inner exceptions are
            // dropped.
            task.Wait();
        }
        catch (AggregateException e)
        {
            ExceptionExtensions.Rethrow(e.InnerException);
        }
    }

    /// <summary>
    /// Awaitable for a plain Task whose awaiter resumes inline on the completing thread; GetResult
    /// throws the task's exception directly, not wrapped in an AggregateException.
    /// </summary>
    public struct TaskAwaitable
    {
        private TaskAwaiter2 awaiter;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public TaskAwaitable(Task task) => awaiter = new TaskAwaiter2(task);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public TaskAwaiter2 GetAwaiter() => awaiter;

        public struct TaskAwaiter2 : System.Runtime.CompilerServices.INotifyCompletion
        {
            private Task task;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public TaskAwaiter2(Task task) => this.task = task;

            public bool IsCompleted => task.IsCompleted;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void GetResult() => task.GetAwaiter().GetResult();

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void OnCompleted(Action continuation)
            {
                // Runs the continuation at once if the task has already finished; otherwise it is
                // attached with InlineTaskScheduler, so it runs synchronously on the thread that
                // completes the task, with no synchronization context involved.
                if (task.IsCompleted)
                    continuation();
                else
                    task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.None, InlineTaskScheduler.Instance);
            }
        }
    }

    /// <summary>
    /// Same scheme as TaskAwaitable but for Task&lt;T&gt;, so the await yields the task's result.
    /// </summary>
    public struct TaskAwaitable2<T>
    {
        private TaskAwaiter2 awaiter;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public TaskAwaitable2(Task<T> task) => awaiter = new TaskAwaiter2(task);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public TaskAwaiter2 GetAwaiter() => awaiter;

        public struct TaskAwaiter2 : System.Runtime.CompilerServices.INotifyCompletion
        {
            private Task<T> task;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public TaskAwaiter2(Task<T> task) => this.task = task;

            public bool IsCompleted => task.IsCompleted;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public T GetResult() => task.GetAwaiter().GetResult();

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void OnCompleted(Action continuation)
            {
                // The cast below selects the non-generic Task.ContinueWith overload, matching the
                // plain-task awaiter.
                if (task.IsCompleted)
                    continuation();
                else
                    ((Task)task).ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.None, InlineTaskScheduler.Instance);
            }
        }
    }

    /// <summary>
    /// With ConfigureAwait(false), code after the await is not posted back to the caller's
    /// synchronization context and may resume on a thread-pool thread.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static System.Runtime.CompilerServices.ConfiguredTaskAwaitable AwaitWithoutContext2(this Task task) => task.ConfigureAwait(false);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static System.Runtime.CompilerServices.ConfiguredTaskAwaitable<R> AwaitWithoutContext<R>(this Task<R> task) => task.ConfigureAwait(false);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static TaskAwaitable ToAwaitable(this Task task) => new TaskAwaitable(task);

    /// <summary>
    /// For a Task&lt;T&gt; this overload beats ToAwaitable(Task), so the await gives the task's
    /// result. Use Join2 to block.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static TaskAwaitable2<R> ToAwaitable<R>(this Task<R> task) => new TaskAwaitable2<R>(task);

    /// <summary>
    /// Awaits the tasks one after another in list order; the first faulted or canceled task throws
    /// and later tasks are not awaited. A lazy sequence only creates each task as the loop reaches
    /// it.
    /// </summary>
    public static async Task AwaitEach(this IEnumerable<Task> list) { foreach (Task t in list) await t.AwaitWithoutContext2(); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static Task WithCancellation(this Task task, CancellationToken cancel)
    {
        // A token that can never be canceled adds nothing, so the original task is returned
        // unchanged.
        if (!cancel.CanBeCanceled)
            return task;

        var cancelTask = new TaskCompletionSource<bool>();

        void onCancel() => cancelTask.TrySetResult(true);

        // If the token is already canceled, Register runs onCancel at once, so the returned task
        // completes immediately.
        CancellationTokenRegistration register = cancel.Register(onCancel, false);
        // WhenAny never faults: the result succeeds when the task finishes, even faulted or
        // canceled, or when the token fires, so callers must inspect the original task for its
        // outcome. The task itself keeps running.
        Task any = Task.WhenAny(task, cancelTask.Task);
        // Releases the token registration once either side wins, so a long-lived token stops
        // holding the callback; ExecuteSynchronously runs this on the completing thread.
        any.ContinueWith(_ => register.Dispose(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        return any;
    }

    /// <summary>
    /// The task's own outcome, or a new TException when it is not done within ms milliseconds. The
    /// token cancels the wait, not the task.
    /// </summary>
    public static async Task WithTimeout2<TException>(this Task task, int ms, CancellationToken cancel) where TException : Exception, new()
    {
        // An already finished task skips the timer, and its outcome is awaited directly.
        if (!task.IsCompleted)
        {
            using (var timer = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                // The delay uses the linked token, so canceling the caller's token ends the delay
                // early and it wins the race. Example: with ms = 500 and a task that finishes at
                // 200 ms, WhenAny returns the task and the delay is canceled below. An ms of -1
                // waits without limit.
                if (await Task.WhenAny(task, Task.Delay(ms, timer.Token)).ConfigureAwait(false) != task)
                {
                    // Separates caller cancellation, which throws OperationCanceledException, from
                    // a real timeout, which throws TException.
                    cancel.ThrowIfCancellationRequested();
                    throw new TException();
                }
                // Stops the pending delay so its timer does not linger after the task has won.
                timer.Cancel();
            }
        }
        // Passes on the task's own result, exception or cancellation.
        await task.ConfigureAwait(false);
    }

    /// <summary>
    /// Waits for all tasks, then rethrows by awaiting each in array order, so the first faulted or
    /// canceled task in the array decides the exception.
    /// </summary>
    public static async Task AwaitEachTask(Task[] array)
    {
        bool failed = false;

        try { await Task.WhenAll(array).AwaitWithoutContext2(); }
        catch (Exception) { failed = true; }

        // Every task is done after WhenAll, so these awaits finish at once until the first failing
        // one throws.
        if (failed)
            for (int i = 0; i < array.Length; i++)
                await array[i];
    }

    /// <summary>
    /// Starts every task from its factory before waiting, so one factory throwing synchronously
    /// does not keep the rest from starting.
    /// </summary>
    public static async Task RunAll(Func<Task>[] array)
    {
        var tasks = new List<Task>();
        Exception error = null;

        for (int i = 0; i < array.Length; i++)
        {
            // A synchronous throw is held back rather than propagated; if several factories throw,
            // only the last exception is kept.
            try { tasks.Add(array[i]()); }
            catch (Exception e) { error = e; }
        }

        bool failed = false;

        try { await Task.WhenAll(tasks).AwaitWithoutContext2(); }
        catch (Exception) { failed = true; }

        // A failing task throws here and takes precedence over any held factory error, which is
        // rethrown below only when every started task succeeded.
        if (failed)
            for (int i = 0; i < tasks.Count; i++)
                await tasks[i];

        if (error != null)
            ExceptionExtensions.Rethrow(error);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static Task<bool> FromException(Exception e)
    {
        // Builds an already-faulted task; awaiting it throws e.
        var task = new TaskCompletionSource<bool>();
        task.SetException(e);
        return task.Task;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static Task<_T> FromException2<_T>(Exception e)
    {
        var task = new TaskCompletionSource<_T>();
        task.SetException(e);
        return task.Task;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static Task<_T> ToCompletedTask<_T>(_T v) => Task.FromResult(v);

    /// <summary>
    /// Blocks until the task finishes and throws its exception unwrapped, unlike Task.Wait, which
    /// wraps it in an AggregateException.
    /// </summary>
    public static void Join(this Task task) => task.GetAwaiter().GetResult();

    public static T Join2<T>(this Task<T> task) => task.GetAwaiter().GetResult();

    /// <summary>
    /// Scheduler that runs each task straight away on the thread that queues it, keeping no queue;
    /// the awaiters use it to run continuations inline.
    /// </summary>
    private sealed class InlineTaskScheduler : TaskScheduler
    {
        static InlineTaskScheduler() => Instance = new InlineTaskScheduler();
        public static readonly InlineTaskScheduler Instance;
        /// <summary>
        /// Always empty, since QueueTask runs tasks immediately instead of storing them.
        /// </summary>
        private readonly Task[] scheduled = new Task[0];
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] protected override IEnumerable<Task> GetScheduledTasks() => scheduled;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] protected override void QueueTask(Task task) => TryExecuteTask(task);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { TryExecuteTask(task); return true; }
    }
}
