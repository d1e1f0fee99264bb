/*
 * Opens files for asynchronous writing and plugs the stream into the AsyncStreamBase hooks. Every
 * opener routes to the four-argument OpenWriteAsync, which yields through TaskRunner's queue and
 * checks cancellation before it creates the FileStream. Writes and flushes go through the wrapper
 * with a 9300 timeout attached.
 */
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
        // Seek runs synchronously only after the yield, and the value returned is the new
        // position, so offset 10 from Begin gives 10.
        await TaskRunner.QueueYield;
        wrapper.Seek(offset, origin);
        return wrapper.Position;
    }

    /// <summary>
    /// Temporary files use FileMode.Create, so an existing file is replaced; the next overload uses
    /// Open, which needs the file to exist, and OpenWriteAsyncDefault uses CreateNew, which fails
    /// if it does.
    /// </summary>
    public static Task<AsyncFileStream> OpenWriteAsync(string path, bool temporary, CancellationToken cancel) =>
        OpenWriteAsync(path, FileMode.Create, temporary, cancel);

    public static Task<AsyncFileStream> OpenWriteAsync(string path, CancellationToken cancel) =>
        OpenWriteAsync(path, FileMode.Open, false, cancel);

    public static Task<AsyncFileStream> OpenWriteAsyncDefault(string path, CancellationToken cancel) =>
        OpenWriteAsync(path, FileMode.CreateNew, false, cancel);

    /// <summary>
    /// Yields through the queue, then opens the file for writing; a temporary file is deleted when
    /// it is closed. Failures surface as IOException.
    /// </summary>
    public static async Task<AsyncFileStream> OpenWriteAsync(string path, FileMode mode, bool temporary, CancellationToken cancel)
    {
        await TaskRunner.QueueYield;
        cancel.ThrowIfCancellationRequested();
        try
        {
            var options = FileOptions.Asynchronous | (temporary ? FileOptions.DeleteOnClose : FileOptions.None);
            return new AsyncFileStream(new FileStream(path, mode, FileAccess.Write, FileShare.Read, 95232, options));
        }
        catch (IOException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Other failures, such as an invalid path argument, are rethrown as an IOException
            // with an empty message and the original exception inside.
            throw new IOException(string.Empty, ex);
        }
    }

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
        // The caller's thread id is captured before the first await, so the last synchronous Flush
        // runs back on that thread after the base flush ends.
        var threadId = Thread.CurrentThread.ManagedThreadId;
        await base.FlushAsync2(cancel).AwaitWithoutContext2();
        Func<Task> flushOnThread = async () =>
        {
            await TaskRunner.GetSameThreadAwaiter(threadId);
            cancel.ThrowIfCancellationRequested();
            wrapper.Flush();
        };
        await flushOnThread().WithTimeout2<IOException>(9300, cancel).AwaitWithoutContext2();
    }
}
