/*
 * Runs work on the thread pool and returns a Task that the pool thread completes, and supplies
 * awaiters that control where an await resumes. Each RunOnThreadPool overload packs its delegate,
 * its arguments and a TaskCompletionSource into a small state object and queues that object's
 * RunWork. RunWork runs the delegate and moves its result or exception into the completion source.
 * The three awaiters always report not completed, so every await goes through OnCompleted, which
 * either runs the continuation inline or queues it to the pool. The static constructor sets the
 * pool maximums before any of this runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public static partial class TaskRunner
{
  /// <summary>
  /// Awaiting this resumes on a pool thread, and runs inline when the code is already on one.
  /// </summary>
  public static readonly InlineYieldAwaiter InlineYield = default;
  /// <summary>
  /// Awaiting this always queues the continuation, even when the code is already on a pool thread.
  /// </summary>
  public static readonly QueueYieldAwaiter QueueYield = default;
  static TaskRunner()
  {
    // Runs on first use of TaskRunner and raises both pool maximums to int.MaxValue.
    ConfigureThreadPool(false);
  }
  /// <summary>
  /// A maximum below 1000 for either worker or completion-port threads counts as capped.
  /// </summary>
  public static bool IsThreadPoolCapped()
  {
    ThreadPool.GetMaxThreads(out var workerThreads, out var completionPortThreads);
    // True when either pool maximum is below 1000.
    return workerThreads < 1000 || completionPortThreads < 1000;
  }
  /// <summary>
  /// Worker and completion-port maximums always get the same value. Example: with
  /// limitToProcessors, 8 processors give 8 of each, and 1 processor gives 2.
  /// </summary>
  private static void ConfigureThreadPool(bool limitToProcessors)
  {
    // Keeps at least 2 threads even on a single processor.
    var maxThreads = limitToProcessors ? Math.Max(2, Environment.ProcessorCount) : int.MaxValue;
    ThreadPool.SetMaxThreads(maxThreads, maxThreads);
  }
  /// <summary>
  /// The returned awaiter never resumes inline on the thread whose managed id is threadId.
  /// </summary>
  public static SameThreadAwaiter GetSameThreadAwaiter(int threadId)
  {
    return new SameThreadAwaiter(threadId);
  }
  /// <summary>
  /// Work is called on the pool thread, and the returned task finishes only when the Task that Work
  /// returns finishes.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task RunOnThreadPool(Func<Task> work)
  {
    // The task returned here is completed from the pool thread. Task-less overloads use bool with
    // a dummy false result.
    var state = new VoidFuncRunState();
    state.Work = work;
    state.Completion = new TaskCompletionSource<bool>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  /// <summary>
  /// The returned task takes the result or the fault of the Task that Work returns, not just the
  /// outcome of the call itself.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task<R> RunOnThreadPool<R>(Func<Task<R>> work)
  {
    var state = new ResultRunState<R>();
    state.Work = work;
    state.Completion = new TaskCompletionSource<R>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  /// <summary>
  /// Work runs synchronously on the pool thread, so the task completes as soon as Work returns or
  /// throws; argument travels in the state object.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task RunOnThreadPool<P1>(Action<P1> work, P1 argument)
  {
    var state = new ArgActionRunState<P1>();
    state.Work = work;
    state.argument = argument;
    state.Completion = new TaskCompletionSource<bool>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  /// <summary>
  /// Combines the argument passing of the Action&lt;P1&gt; overload with the awaited result of the
  /// Func&lt;Task&lt;R&gt;&gt; overload.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task<R> RunOnThreadPool<P, R>(Func<P, Task<R>> work, P argument)
  {
    var state = new ArgFuncRunState<P, R>();
    state.Work = work;
    state.argument = argument;
    state.Completion = new TaskCompletionSource<R>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  /// <summary>
  /// Unlike RunOnThreadPool&lt;R&gt;, Work returns a plain value and runs synchronously, so its
  /// return value becomes the task's result.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task<R> RunOnThreadPool2<R>(Func<R> work)
  {
    var state = new FuncRunState<R>();
    state.Work = work;
    state.Completion = new TaskCompletionSource<R>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  /// <summary>
  /// Both arguments are stored in fields and passed to Work in order on the pool thread.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task RunOnThreadPool<P1, P2>(Action<P1, P2> work, P1 argument1, P2 argument2)
  {
    var state = new ArgsActionRunState<P1, P2>();
    state.Work = work;
    state.argument1 = argument1;
    state.argument2 = argument2;
    state.Completion = new TaskCompletionSource<bool>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static Task RunOnThreadPool(Action work)
  {
    var state = new ActionRunState();
    state.Work = work;
    state.Completion = new TaskCompletionSource<bool>();
    ThreadPool.QueueUserWorkItem(state.RunWork);
    return state.Completion.Task;
  }
  /// <summary>
  /// Each RunOnThreadPool call creates its own instance, so separate runs share no state.
  /// </summary>
  private sealed class VoidFuncRunState
  {
    public Func<Task> Work;
    public TaskCompletionSource<bool> Completion;
    /// <summary>
    /// Because this is async void, every fault must be caught here and moved into Completion.
    /// Otherwise it would not reach the caller's task. TrySet does not throw if the task is already
    /// completed.
    /// </summary>
    internal async void RunWork(object state)
    {
      try
      {
        // The catch below receives both a synchronous throw from Work() and a fault of the Task it
        // returns.
        await Work();
        Completion.TrySetResult(false);
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
  public partial struct InlineYieldAwaiter : INotifyCompletion
  {
    /// <summary>
    /// Always false, so every await reaches OnCompleted.
    /// </summary>
    public bool IsCompleted
    {
      get { return false; }
    }
    /// <summary>
    /// Returning this lets the struct itself be the target of an await.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InlineYieldAwaiter GetAwaiter()
    {
      return this;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void GetResult()
    {
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnCompleted(Action continuation)
    {
      // The holder turns the continuation into a method that fits WaitCallback; RunCallback
      // ignores its state argument.
      var holder = new CallbackHolder();
      holder.Callback = continuation;
      // Already on a pool thread, the continuation runs inline with no extra hop. From any other
      // thread, such as the UI thread, it is queued.
      if (Thread.CurrentThread.IsThreadPoolThread)
      {
        holder.Callback();
        return;
      }
      ThreadPool.QueueUserWorkItem(holder.RunCallback, false);
    }
    internal sealed partial class CallbackHolder
    {
      public Action Callback;
      internal void RunCallback(object state)
      {
        Callback();
      }
    }
  }
  /// <summary>
  /// Follows the VoidFuncRunState pattern, but the awaited value of Work becomes the task's result.
  /// </summary>
  private sealed class ResultRunState<TResult>
  {
    public TaskCompletionSource<TResult> Completion;
    public Func<Task<TResult>> Work;
    internal async void RunWork(object state)
    {
      try
      {
        Completion.TrySetResult(await Work());
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
  public partial struct SameThreadAwaiter : INotifyCompletion
  {
    /// <summary>
    /// Managed thread id on which the continuation is never run inline.
    /// </summary>
    private int threadId;
    public SameThreadAwaiter(int threadId)
    {
      this.threadId = threadId;
    }
    public bool IsCompleted
    {
      get { return false; }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SameThreadAwaiter GetAwaiter()
    {
      return this;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void GetResult()
    {
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnCompleted(Action continuation)
    {
      var holder = new ThreadCallbackHolder();
      holder.Callback = continuation;
      // Runs inline only on a pool thread other than threadId. On threadId or a non-pool thread it
      // is queued instead.
      if (Thread.CurrentThread.IsThreadPoolThread)
      {
        if (Thread.CurrentThread.ManagedThreadId != threadId)
        {
          holder.Callback();
          return;
        }
      }
      ThreadPool.QueueUserWorkItem(holder.RunCallback, false);
    }
    internal sealed partial class ThreadCallbackHolder
    {
      public Action Callback;
      internal void RunCallback(object state)
      {
        Callback();
      }
    }
  }
  /// <summary>
  /// Synchronous counterpart that calls Work with the stored argument; nothing is awaited, so
  /// RunWork is an ordinary void method.
  /// </summary>
  private sealed class ArgActionRunState<TArg>
  {
    public Action<TArg> Work;
    public TArg argument;
    public TaskCompletionSource<bool> Completion;
    internal void RunWork(object state)
    {
      try
      {
        Work(argument);
        Completion.TrySetResult(false);
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
  public partial struct QueueYieldAwaiter : INotifyCompletion
  {
    /// <summary>
    /// Always false, like the other awaiters, so the queueing in OnCompleted is never bypassed.
    /// </summary>
    public bool IsCompleted
    {
      get { return false; }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public QueueYieldAwaiter GetAwaiter()
    {
      return this;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void GetResult()
    {
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void OnCompleted(Action continuation)
    {
      var holder = new QueueCallbackHolder();
      holder.Callback = continuation;
      // Queues even when already on a pool thread, so every await gives up the current thread.
      ThreadPool.QueueUserWorkItem(holder.RunCallback, false);
    }
    internal sealed partial class QueueCallbackHolder
    {
      public Action Callback;
      internal void RunCallback(object state)
      {
        Callback();
      }
    }
  }
  private sealed class FuncRunState<TResult>
  {
    public TaskCompletionSource<TResult> Completion;
    public Func<TResult> Work;
    /// <summary>
    /// Runs Work synchronously. Its return value, or any exception it throws, completes the task.
    /// </summary>
    internal void RunWork(object state)
    {
      try
      {
        Completion.TrySetResult(Work());
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
  /// <summary>
  /// Async state for RunOnThreadPool&lt;P, R&gt;; Work is called with argument once, on the pool
  /// thread.
  /// </summary>
  private sealed class ArgFuncRunState<TArg, TResult>
  {
    public TaskCompletionSource<TResult> Completion;
    public Func<TArg, Task<TResult>> Work;
    public TArg argument;
    internal async void RunWork(object state)
    {
      try
      {
        Completion.TrySetResult(await Work(argument));
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
  /// <summary>
  /// Synchronous state for the two-argument Action overload.
  /// </summary>
  private sealed class ArgsActionRunState<TArg1, TArg2>
  {
    public Action<TArg1, TArg2> Work;
    public TArg1 argument1;
    public TArg2 argument2;
    public TaskCompletionSource<bool> Completion;
    internal void RunWork(object state)
    {
      try
      {
        Work(argument1, argument2);
        Completion.TrySetResult(false);
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
  private sealed partial class ActionRunState
  {
    /// <summary>
    /// State for RunOnThreadPool(Action); TrySetResult(false) only marks completion.
    /// </summary>
    public Action Work;
    public TaskCompletionSource<bool> Completion;
    internal void RunWork(object state)
    {
      try
      {
        Work();
        Completion.TrySetResult(false);
      }
      catch (Exception exception)
      {
        Completion.TrySetException(exception);
      }
    }
  }
}
