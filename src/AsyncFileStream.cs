using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

// File stream wrapper with async operations
public sealed partial class AsyncFileStream : AsyncStreamBase
{
    private readonly StreamWrapper<IOException> wrapper;

    private AsyncFileStream(Stream stream)
    {
        wrapper = new StreamWrapper<IOException>(stream);
    }

    public override Stream CreateStream() => wrapper;

    protected override async Task<long> SeekCore(long offset, SeekOrigin origin)
    {
        await TaskRunner.QueueYield;
        wrapper.Seek(offset, origin);
        return wrapper.Position;
    }

    public static Task<AsyncFileStream> OpenWriteAsync(string path, bool temporary, CancellationToken cancel) =>
        OpenWriteAsync(path, FileMode.Create, temporary, cancel);

    public static Task<AsyncFileStream> OpenWriteAsync(string path, CancellationToken cancel) =>
        OpenWriteAsync(path, FileMode.Open, false, cancel);

    public static Task<AsyncFileStream> OpenWriteAsyncDefault(string path, CancellationToken cancel) =>
        OpenWriteAsync(path, FileMode.CreateNew, false, cancel);

    protected override Task WriteCoreAsync(ArraySegment<byte> buffer, CancellationToken cancel)
    {
        return wrapper.WriteAsync(buffer.Array, buffer.Offset, buffer.Count, cancel).
            WithTimeout2<IOException>(9300, cancel);
    }

    protected override Task FlushUnderlyingAsync(CancellationToken cancel)
    {
        return wrapper.FlushAsync(cancel).WithTimeout2<IOException>(9300, cancel);
    }

    public override async Task FlushAsync2(CancellationToken cancel = default)
    {
        var threadId = Thread.CurrentThread.ManagedThreadId;
        await base.FlushAsync2(cancel).AwaitWithoutContext2();
        Func<Task> disposeOnThread = async () =>
        {
            await TaskRunner.GetSameThreadAwaiter(threadId);
            cancel.ThrowIfCancellationRequested();
            wrapper.Dispose();
        };
        await disposeOnThread().WithTimeout2<IOException>(9300, cancel).AwaitWithoutContext2();
    }
}
