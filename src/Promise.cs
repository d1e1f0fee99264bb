/*
 * Implements a one-shot completion signal that carries an optional exception, using a
 * ManualResetEvent both as the signal and as the lock guarding the callback list and the stored
 * error. Start wraps an action in a WorkItem and queues it on the thread pool; the work item runs
 * the action at the requested priority and completes the promise with any exception it threw.
 * WhenAll builds an AllPromise that attaches a link callback to each input and completes once
 * every input has finished, carrying the first error recorded. Wait blocks on the event and
 * rethrows a stored error, while ContinueWith either queues a callback or runs it at once if the
 * promise has already completed.
 */
using System;
using System.Threading;

public partial class Promise
{
    /// <summary>
    /// Completed with no error by the static constructor, so Wait on it returns true at once.
    /// </summary>
    public static readonly Promise CompletedPromise;
    private Exception error;
    private ManualResetEvent completedEvent = new ManualResetEvent(false);
    /// <summary>
    /// Complete sets this list to null after draining it; ContinueWith only adds to it while the
    /// event is still unset.
    /// </summary>
    private ResizableList<Action<Exception>> callbacks = new ResizableList<Action<Exception>>();
    public Promise()
    {
        return;
    }
    static Promise()
    {
        var newTask = new Promise();
        newTask.Complete(null);
        CompletedPromise = newTask;
        return;
    }
    public bool IsCompleted()
    {
        // Because Wait rethrows a stored error, this throws for a failed promise instead of
        // returning true.
        return Wait(0);
    }
    public static void RunAll(Action[] actions)
    {
        RunAll(new Segment<Action>(actions));
        return;
    }
    public static void RunAll(Segment<Action> actions)
    {
        // Counts the actions after the first one, since the first runs on the calling thread. For
        // example, with 3 actions, actions 1 and 2 are queued at the caller's priority, action 0
        // runs inline, and then both queued actions are awaited. With a single action, count is 0
        // and that action simply runs inline.
        int count = actions.Length - 1;
        if (count > 0)
        {
            var tasks = new Promise[count];
            int i = 0;
            while (true)
            {
                tasks[i] = Start(Thread.CurrentThread.Priority, actions.GetAt(i + 1));
                i++;
                if (i >= count) break;
            }
            actions.GetAt(0).Invoke();
            // Rethrows the first error from the queued actions, but only after action 0 has
            // returned; if action 0 throws, the queued actions are not waited for.
            WhenAll(tasks).Wait(Timeout.Infinite);
            return;
        }
        actions.GetAt(0).Invoke();
    }
    public static Promise StartAll<T>(ThreadPriority priority, Segment<T> items, Func<T, Action> factory)
    {
        var tasks = new Promise[items.Length];
        for (int num = 0; num < items.Length; num++)
        {
            tasks[num] = Start(priority, factory.Invoke(items.GetAt(num)));
        }
        return WhenAll(tasks);
    }
    public static Promise StartAll(ThreadPriority priority, Action[] actions)
    {
        Promise[] tasks = new Promise[actions.Length];
        for (int num = 0; num < actions.Length; num++)
        {
            tasks[num] = Start(priority, actions[num]);
        }
        return WhenAll(tasks);
    }
    public static Promise Start(ThreadPriority priority, Action action)
    {
        var newTask = new WorkItem();
        newTask.priority = priority;
        newTask.action = action;
        newTask.promise = new Promise();
        // The pool thread later calls WorkItem.Run, which completes the returned promise.
        ThreadPool.QueueUserWorkItem(new WaitCallback(newTask.Run));
        return newTask.promise;
    }
    public void Complete(Exception exception)
    {
        ManualResetEvent completedEvent = this.completedEvent;
        bool lockTaken = false;
        try
        {
            // Holding this lock while draining the list means a concurrent ContinueWith either
            // adds its callback before the drain or sees the event set and runs the callback
            // itself.
            Monitor.Enter(completedEvent, ref lockTaken);
            if (callbacks != null)
            {
                int num = -1;
                int count = callbacks.Length;
                while ((num = num + 1) < count)
                {
                    // Callbacks run on the completing thread, under the lock, and before the error
                    // is stored and the event is set.
                    callbacks.GetAt(num).Invoke(exception);
                }
                callbacks = null;
            }
            error = exception;
            this.completedEvent.Set();
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(completedEvent);
            }
        }
    }
    public static Promise WhenAll(Promise[] promises)
    {
        return WhenAll(new Segment<Promise>(promises));
    }
    public static Promise WhenAll(Segment<Promise> promises)
    {
        return new AllPromise(promises);
    }
    public Promise ContinueWith(Action<Exception> callback)
    {
        ManualResetEvent completedEvent = this.completedEvent;
        bool lockTaken = false;
        Exception exception;
        try
        {
            Monitor.Enter(completedEvent, ref lockTaken);
            // The event is only set inside Complete under this same lock, so an unset event means
            // the callback list has not been drained yet.
            if (!completedEvent.WaitOne(0))
            {
                this.callbacks.Add(callback);
                return this;
            }
            exception = this.error;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(completedEvent);
            }
        }
        // Runs outside the lock on the caller's thread; the return value is this promise, not a
        // new one.
        callback(exception);
        return this;
    }
    public bool Wait(int timeout)
    {
        // A timeout returns false without throwing; a timeout of 0 just polls.
        if (!this.completedEvent.WaitOne(timeout))
        {
            return false;
        }
        ManualResetEvent completedEvent = this.completedEvent;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(completedEvent, ref lockTaken);
            var exception = this.error;
            if (exception != null)
            {
                // The stored error is rethrown on every Wait after a failure.
                ExceptionExtensions.Rethrow(exception);
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(completedEvent);
            }
        }
        return true;
    }

    private sealed partial class AllPromise : Promise
    {
        private PromiseLink[] links;
        private int count;
        private Exception firstError;
        private int remaining;

        static AllPromise()
        {
            BucketArrayPool<PromiseLink>.Trim(1024ul);
            return;
        }
        public AllPromise(Segment<Promise> tasks)
        {
            this.count = tasks.Length;
            // With no inputs, the promise completes immediately with no error.
            if (this.count <= 0)
            {
                base.Complete(null);
                return;
            }
            // This is set before any ContinueWith because an input that has already completed runs
            // its link at once. For example, with two finished inputs, remaining goes 2 to 1 to 0,
            // and the owner completes inside this constructor.
            this.remaining = this.count;
            this.links = BucketArrayPool<PromiseLink>.Rent(this.count);
            int num = -1;
            while ((num = num + 1) < this.count)
            {
                Promise item = tasks.GetAt(num);
                PromiseLink link = new PromiseLink(this, item);
                this.links[num] = link;
                item.ContinueWith(new Action<Exception>(link.OnCompleted));
            }
        }
        internal readonly partial struct PromiseLink
        {
            private readonly Promise promise;
            private readonly AllPromise owner;
            public PromiseLink(AllPromise owner, Promise promise)
            {
                this.owner = owner;
                this.promise = promise;
            }
            /// <summary>
            /// Keeps the first error; the last promise to finish completes the owner with it.
            /// </summary>
            public void OnCompleted(Exception exception)
            {
                if (exception != null)
                {
                    // Only the first non-null error among concurrent completions is kept.
                    Interlocked.CompareExchange(ref owner.firstError, exception, null);
                }
                // Only the decrement that reaches zero completes the owner, so the owner completes
                // once.
                if (Interlocked.Decrement(ref owner.remaining) == 0)
                {
                    owner.Complete(owner.firstError);
                }
            }
        }
    }

    private sealed partial class WorkItem
    {
        public ThreadPriority priority;
        public Action action;
        public Promise promise;
        /// <summary>
        /// Runs the action at the given priority and completes promise with its exception, if any.
        /// </summary>
        public void Run(object state)
        {
            Thread thread = Thread.CurrentThread;
            ThreadPriority previous = thread.Priority;
            Exception error = null;
            try
            {
                // The priority is restored in finally, so later work on this pool thread does not
                // inherit it.
                thread.Priority = priority;
                action();
            }
            catch (Exception exception)
            {
                error = exception;
            }
            finally
            {
                thread.Priority = previous;
            }
            // Called after the priority is restored, so callbacks run at the thread's original
            // priority.
            promise.Complete(error);
        }
    }
}
