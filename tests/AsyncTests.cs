/*
 * xUnit tests for the async I/O, stream, file-system, text, promise, task and awaiter helpers.
 * Each test instance gets its own temporary folder, created in the constructor and deleted with
 * its contents in Dispose. Awaits go through Within, so a stuck task fails the test instead of
 * hanging it. Recorder and MemorySegments are test doubles whose Gate task lets a test hold an I/O
 * call open, then release it or fault it to check the completion and error paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class AsyncTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps each test's files apart.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "async-" + Guid.NewGuid().ToString("N"));
    static readonly CancellationToken none = CancellationToken.None;

    public AsyncTests() => Directory.CreateDirectory(dir);

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>Fails the test when the task is not done within five seconds.</summary>
    static async Task<T> Within<T>(Task<T> task)
    {
        // If the five-second delay wins the race, Assert.Same fails; otherwise the second await
        // returns the result or rethrows the task's fault.
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
        return await task;
    }

    static async Task Within(Task task)
    {
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
        await task;
    }

    /// <summary>Records what reaches WriteCoreAsync; each write waits for Gate.</summary>
    sealed class Recorder : AsyncStreamBase
    {
        public readonly List<byte> Written = new List<byte>();
        public Task Gate = Task.FromResult(0);

        /// <summary>
        /// The lock guards Written because writes can finish on different threads.
        /// </summary>
        protected override async Task WriteCoreAsync(ArraySegment<byte> buffer, CancellationToken cancel)
        {
            await Gate;
            lock (Written) Written.AddRange(buffer);
        }

        protected override Task FlushUnderlyingAsync(CancellationToken cancel) => Task.FromResult(0);

        public Task<ArraySegment<byte>> Buffer(int size) => GetWriteBufferAsync(size, none);
    }

    /// <summary>Reads from a MemoryStream after Gate.</summary>
    sealed class MemorySegments : SegmentStream
    {
        readonly MemoryStream data;
        public Task Gate = Task.FromResult(0);

        public MemorySegments(params byte[] bytes) => data = new MemoryStream(bytes);

        /// <summary>
        /// Reads nothing until Gate completes; a faulted Gate makes the read fail with Gate's
        /// exception.
        /// </summary>
        protected override async Task<int> ReadSegmentCore(ArraySegment<byte> segment, CancellationToken token)
        {
            await Gate;
            return data.Read(segment.Array, segment.Offset, segment.Count);
        }
    }

    [Fact]
    public async Task WritesAFileAsynchronously()
    {
        string file = Path.Combine(dir, "w.bin");
        AsyncFileStream stream = await Within(AsyncFileStream.OpenWriteAsync(file, false, none));
        await Within(stream.WriteAsync3(new byte[] { 1, 2, 3 }, none));
        await Within(stream.WriteByteAsync(9, none));
        // Three bytes plus one byte give position 4 before any flush.
        Assert.Equal(4, stream.GetPosition());
        await Within(stream.FlushAsync2(none));
        await Within(stream.WriteByteAsync(8, none));
        await Within(stream.FlushAsync2(none));
        stream.CreateStream().Dispose();
        Assert.Equal(new byte[] { 1, 2, 3, 9, 8 }, File.ReadAllBytes(file));
        // A second open of the same file with the default options is expected to fail with an
        // IOException.
        await Assert.ThrowsAnyAsync<IOException>(() => Within(AsyncFileStream.OpenWriteAsyncDefault(file, none)));
    }

    [Fact]
    public async Task WriteStreamViewReachesWriteCoreInOrder()
    {
        var channel = new Recorder();
        Stream view = channel.CreateStream();
        view.Write(new byte[] { 1, 2 }, 0, 2);
        var called = new TaskCompletionSource<bool>();
        var gate = new TaskCompletionSource<bool>();
        channel.Gate = gate.Task;
        // Gate is still pending here, so the callback cannot run until gate is set on the next
        // line.
        view.BeginWrite(new byte[] { 3 }, 0, 1, ar =>
        {
            view.EndWrite(ar);
            called.SetResult(ar.IsCompleted);
        }, null);
        gate.SetResult(true);
        Assert.True(await Within(called.Task));
        Assert.Equal(new byte[] { 1, 2, 3 }, channel.Written);
        // Position counts both the synchronous write and the asynchronous one.
        Assert.Equal(3, view.Position);

        var failed = new TaskCompletionSource<Exception>();
        gate = new TaskCompletionSource<bool>();
        channel.Gate = gate.Task;
        // The fault reaches the caller through EndWrite, where Record.Exception captures it.
        view.BeginWrite(new byte[] { 4 }, 0, 1, ar => failed.SetResult(Record.Exception(() => view.EndWrite(ar))), null);
        gate.SetException(new InvalidOperationException());
        Assert.IsType<InvalidOperationException>(await Within(failed.Task));
        view.Dispose();
    }

    [Fact]
    public async Task BufferHandedOutIsWrittenByTheNextFlush()
    {
        var channel = new Recorder();
        // Bytes put into the handed-out buffer are expected in Written after FlushBufferAsync.
        ArraySegment<byte> buffer = await Within(channel.Buffer(2));
        buffer.Array[0] = 7;
        buffer.Array[1] = 8;
        await Within(channel.FlushBufferAsync(none));
        Assert.Equal(new byte[] { 7, 8 }, channel.Written);
    }

    [Fact]
    public async Task ReadsAFileAsynchronously()
    {
        string file = Path.Combine(dir, "r.bin");
        File.WriteAllBytes(file, new byte[] { 0x0A, 0x14, 0x1E, 0x28, 0x32 });
        AsyncFileStream2 stream = await Within(AsyncFileStream2.OpenReadAsync(file, none));
        Assert.Equal(5, stream.GetLength());
        ArraySegment<byte> first = await Within(stream.ReadCountAsync(3, none));
        Assert.Equal(new byte[] { 0x0A, 0x14, 0x1E }, first.ToArray());
        await Within(stream.SeekAsync(4, SeekOrigin.Begin));
        Assert.Equal(4, stream.GetPosition());
        Assert.Equal(0x32, await Within(stream.ReadByteAsync(none)));
        // At end of file, a chunk read returns an empty segment.
        Assert.Equal(0, (await Within(stream.ReadChunkAsync(4, none))).Count);
        await Within(stream.FlushAsync(none));
        await Within(stream.SeekAsync(0, SeekOrigin.Begin));
        Assert.Equal(0x0A, await Within(stream.ReadByteAsync(none)));
        stream.AsStream().Dispose();
        await Assert.ThrowsAsync<FileNotFoundException>(() => Within(AsyncFileStream2.OpenReadAsync(Path.Combine(dir, "missing"), none)));
    }

    [Fact]
    public async Task ReadStreamViewGivesTheBytesInOrder()
    {
        var segments = new MemorySegments(1, 2, 3, 4);
        Stream view = segments.AsStream();
        var buffer = new byte[4];
        // The synchronous read fills buffer[0..1]; BeginRead then fills buffer[2..3] once gate is
        // released.
        Assert.Equal(2, view.Read(buffer, 0, 2));
        var read = new TaskCompletionSource<int>();
        var gate = new TaskCompletionSource<bool>();
        segments.Gate = gate.Task;
        view.BeginRead(buffer, 2, 2, ar => read.SetResult(view.EndRead(ar)), null);
        gate.SetResult(true);
        Assert.Equal(2, await Within(read.Task));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer);

        var failed = new TaskCompletionSource<Exception>();
        gate = new TaskCompletionSource<bool>();
        segments.Gate = gate.Task;
        view.BeginRead(buffer, 0, 1, ar => failed.SetResult(Record.Exception(() => view.EndRead(ar))), null);
        gate.SetException(new InvalidOperationException());
        Assert.IsType<InvalidOperationException>(await Within(failed.Task));
        view.Dispose();
    }

    [Fact]
    public void StreamWrapperPassesCallsOnAndClosesTheInnerStream()
    {
        var inner = new MemoryStream();
        var wrapper = new StreamWrapper<IOException>(inner);
        wrapper.Write(new byte[] { 5, 6, 7 }, 0, 3);
        wrapper.Flush();
        // After SetLength(2) only 5 and 6 remain, so Read returns 2 and buffer[2] keeps its 0.
        wrapper.SetLength(2);
        Assert.Equal(0, wrapper.Seek(0, SeekOrigin.Begin));
        var buffer = new byte[3];
        Assert.Equal(2, wrapper.Read(buffer, 0, 3));
        Assert.Equal(new byte[] { 5, 6, 0 }, buffer);
        wrapper.Dispose();
        // Disposing the wrapper closes the inner stream, which then reports CanRead false.
        Assert.False(inner.CanRead);
    }

    [Fact]
    public async Task FileSystemHelpersSurfaceIOException()
    {
        string folder = Path.Combine(dir, "f");
        await Within(Path.Combine(folder, "sub").CreateDirectoryAsync(none));
        File.WriteAllBytes(Path.Combine(folder, "a.bin"), new byte[] { 4 });
        File.WriteAllBytes(Path.Combine(folder, "sub", "b.bin"), new byte[] { 5 });
        Assert.Equal(new byte[] { 4 }, Path.Combine(folder, "a.bin").ReadAllBytes<IOException>());
        // ClearDirectory removes the files and subfolders but keeps the folder itself.
        folder.ClearDirectory();
        Assert.True(Directory.Exists(folder));
        Assert.Empty(Directory.GetFileSystemEntries(folder));
        // A missing folder and a missing file both surface as IOException or a subclass of it.
        Assert.ThrowsAny<IOException>(() => Path.Combine(dir, "missing").GetFilePaths());
        Assert.ThrowsAny<IOException>(() => Path.Combine(dir, "missing").ReadAllBytes<IOException>());
    }

    [Fact]
    public void PathAndTextHelpers()
    {
        Assert.Equal("txt", "a.b.txt".GetExtension());
        Assert.Equal("a.b", "a.b.txt".RemoveExtension());
        // Chunks come in order and the last one holds what is left over: 10 characters in chunks
        // of 4 give 4, 4 and 2.
        Assert.Equal(new[] { "abcd", "efgh", "ij" }, "abcdefghij".ChunkString(4));
        Assert.Equal(3u, "banana".CountChar('a'));
        // Items are trimmed and empty ones dropped, so " a, ,b " yields a and b.
        Assert.Equal(new[] { "a", "b" }, " a, ,b ".SplitTrimmed(new[] { ',' }));
    }

    [Fact]
    public void PromisesRunAndJoin()
    {
        int count = 0;
        Action increment = () => Interlocked.Increment(ref count);
        // RunAll returns only after every action has run, so the count is already 3.
        Promise.RunAll(new[] { increment, increment, increment });
        Assert.Equal(3, count);
        Promise failing = Promise.Start(ThreadPriority.Normal, () => throw new InvalidOperationException());
        // The promise's exception is rethrown from Wait.
        Assert.Throws<InvalidOperationException>(() => failing.Wait(-1));
        Assert.True(Promise.WhenAll(new[] { Promise.CompletedPromise, Promise.CompletedPromise }).Wait(0));
    }

    [Fact]
    public void WhenAllCarriesTheFailure()
    {
        var pending = new Promise();
        Promise all = Promise.WhenAll(new[] { Promise.CompletedPromise, pending });
        // Wait(0) returns false while one input is still pending; completing that input with an
        // exception makes the joined promise rethrow it.
        Assert.False(all.Wait(0));
        pending.Complete(new InvalidDataException());
        Assert.Throws<InvalidDataException>(() => all.Wait(5000));
    }

    [Fact]
    public async Task TaskRunnerRunsOnThePool()
    {
        Assert.Equal(42, await Within(TaskRunner.RunOnThreadPool2(() => 42)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Within(TaskRunner.RunOnThreadPool(() => throw new InvalidOperationException())));
        // After QueueYield, the test continues on a pool thread.
        await TaskRunner.QueueYield;
        Assert.True(Thread.CurrentThread.IsThreadPoolThread);
    }

    [Fact]
    public async Task TaskHelpers()
    {
        var never = new TaskCompletionSource<bool>().Task;
        // A task that never completes produces the IOException type after 20 ms; a faulted task
        // keeps its own exception instead.
        await Assert.ThrowsAsync<IOException>(() => Within(never.WithTimeout2<IOException>(20, none)));
        await Within(Task.Delay(10).WithTimeout2<IOException>(5000, none));
        await Assert.ThrowsAsync<InvalidDataException>(() => Within(Fail(new InvalidDataException()).WithTimeout2<IOException>(5000, none)));
        Assert.Throws<InvalidDataException>(() => Fail(new InvalidDataException()).WaitAndRethrow());
        var cancel = new CancellationTokenSource();
        Task waiting = never.WithCancellation(cancel.Token);
        // Cancelling the token ends the wait, and awaiting it does not throw.
        cancel.Cancel();
        await Within(waiting);
        int ran = 0;
        // Each function runs exactly once.
        await Within(TaskExtensions.RunAll(new Func<Task>[] { () => Task.FromResult(ran++), () => Task.FromResult(ran++) }));
        Assert.Equal(2, ran);
    }

    /// <summary>
    /// Task.Yield moves the throw past the first await, so the exception is stored in the returned
    /// task rather than thrown by the call.
    /// </summary>
    static async Task Fail(Exception e)
    {
        await Task.Yield();
        throw e;
    }

    [Fact]
    public async Task FailuresSurfaceInArrayOrder()
    {
        var first = new TaskCompletionSource<bool>();
        var second = new TaskCompletionSource<bool>();
        // second faults first in time, yet first's ArgumentException is the one surfaced,
        // following array order.
        Task each = TaskExtensions.AwaitEachTask(new Task[] { Task.FromResult(1), first.Task, second.Task });
        second.SetException(new InvalidDataException());
        first.SetException(new ArgumentException());
        await Assert.ThrowsAsync<ArgumentException>(() => Within(each));
        Func<Task> throwing = () => throw new ArgumentException();
        // The expected exception here is the second function's InvalidDataException, not the
        // ArgumentException the first function throws synchronously.
        await Assert.ThrowsAsync<InvalidDataException>(() => Within(TaskExtensions.RunAll(new[] { throwing, () => Fail(new InvalidDataException()) })));
    }

    [Fact]
    public async Task WaitsEndWhenTokenIsCancelled()
    {
        var cancel = new CancellationTokenSource();
        // Cancelling before the 60-second timeout surfaces OperationCanceledException or a
        // subclass, not the IOException type.
        Task waiting = new TaskCompletionSource<bool>().Task.WithTimeout2<IOException>(60000, cancel.Token);
        cancel.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Within(waiting));
    }

    [Fact]
    public async Task AwaitersCanBeAwaited()
    {
        var later = new TaskCompletionSource<int>();
        Task<int> joined = Join(later.Task);
        later.SetResult(5);
        Assert.Equal(5, await Within(joined));
        await Within(Task.Run(async () => await Task.Delay(10).ToAwaitable()));
        var context = new SynchronizationContext();
        // Awaiting a SynchronizationContext resumes the method on a pool thread.
        await context;
        Assert.True(Thread.CurrentThread.IsThreadPoolThread);
    }

    static async Task<int> Join(Task<int> task) => await task.ToAwaitable();

    sealed class Runnable : IAsyncRunnable
    {
        /// <summary>
        /// RanAfterPrepare records whether Prepared was already true when ExecuteAsync started.
        /// </summary>
        public bool Prepared, RanAfterPrepare;
        public CancellationToken Token;

        public Task ExecuteAsync(CancellationToken token)
        {
            RanAfterPrepare = Prepared;
            Token = token;
            return Task.FromResult(0);
        }
    }

    sealed class Worker : AsyncWorker
    {
        public CancellationToken Token;

        public override Task DisposeAsync(CancellationToken cancel)
        {
            Token = cancel;
            return Task.FromResult(0);
        }
    }

    [Fact]
    public async Task RunnablesAndWorkers()
    {
        var runnable = new Runnable();
        var cancel = new CancellationTokenSource();
        // RunAsync is expected to finish the preparing function, including its yield, before
        // calling ExecuteAsync, and to pass on the same token.
        await Within(runnable.RunAsync(cancel.Token, async () => { await Task.Yield(); runnable.Prepared = true; }));
        Assert.True(runnable.RanAfterPrepare);
        Assert.Equal(cancel.Token, runnable.Token);
        var worker = new Worker();
        // DisposeObjectAsync passes the token on to DisposeAsync; for a plain stream, it disposes
        // the stream.
        await Within(worker.DisposeObjectAsync(cancel.Token));
        Assert.Equal(cancel.Token, worker.Token);
        var stream = new MemoryStream();
        await Within(stream.DisposeObjectAsync());
        Assert.False(stream.CanRead);
    }

    [Fact]
    public async Task ContextsAndWaitHandles()
    {
        Assert.Equal(7, await Within(new SynchronizationContext().PostFunc(() => 7)));
        // An event that is already set gives a completed task at once; an unset event's task
        // completes after Set.
        Assert.True(new ManualResetEvent(true).WhenSignaled().IsCompleted);
        var unset = new ManualResetEvent(false);
        Task signaled = unset.WhenSignaled();
        Assert.False(signaled.IsCompleted);
        unset.Set();
        await Within(signaled);
    }

    [Fact]
    public void ExceptionFactoriesKeepOrReplaceTheMessage()
    {
        // CreateNotImplemented keeps the given message, while CreateDefaultNotImplemented replaces
        // it.
        Assert.Equal("m", ExceptionFactory.CreateNotImplemented("m").Message);
        Assert.NotEqual("m", ExceptionFactory.CreateDefaultNotImplemented("m").Message);
    }
}
