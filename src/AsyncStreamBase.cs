/*
 * Gives subclasses a write-only stream core that passes data to WriteCoreAsync and tracks a byte
 * position and whether there is unflushed data. Data comes in two ways. WriteSegmentAsync and its
 * wrappers pass it on directly. GetWriteBufferAsync hands out an array that is held in _buffer and
 * passed to WriteCoreAsync before the next write, the next buffer request or the next flush.
 * FlushBufferAsync sends that pending array and then calls FlushUnderlyingAsync. StreamAdapter
 * exposes the object as a write-only Stream, and WriteAsyncResult maps task-based writes onto the
 * Begin/End pattern.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public abstract partial class AsyncStreamBase
{
    /// <summary>
    /// Array last handed out by GetWriteBufferAsync, whose whole length has still to go to
    /// WriteCoreAsync; null when nothing is pending.
    /// </summary>
    private byte[] _buffer;
    /// <summary>
    /// Counts accepted bytes, including a handed-out buffer from the moment it is handed out;
    /// SeekAsync replaces it with the result of SeekCore.
    /// </summary>
    long _position;
    /// <summary>
    /// Set by a write that carries data or by handing out a buffer, so FlushBufferAsync returns at
    /// once after a flush with no new writes.
    /// </summary>
    bool _writtenWithoutFlushed;

    /// <summary>
    /// Called last by FlushBufferAsync, after any pending buffer has gone through WriteCoreAsync.
    /// </summary>
    protected abstract Task FlushUnderlyingAsync(CancellationToken cancellation);
    /// <summary>
    /// Shared by every WriteByteAsync call, so a one-byte write allocates no array.
    /// </summary>
    readonly byte[] _singleByteBuffer = new byte[1];

    protected AsyncStreamBase()
    {}

    public async Task SeekAsync(long position, SeekOrigin seekOrigin)
    {
        // The position changes only after SeekCore completes; the base SeekCore throws
        // IOException, so seeking works only in a subclass that overrides it.
        SetPosition(await SeekCore(position, seekOrigin).ConfigureAwait(false));
    }

    protected virtual Task<long> SeekCore(long position, SeekOrigin seekOrigin)
    {
        throw new IOException();
    }

    public async Task FlushBufferAsync(CancellationToken cancellation)
    {
        // Skips both the buffer write and FlushUnderlyingAsync when nothing was written since the
        // last flush.
        if (!_writtenWithoutFlushed)
        {
            return;
        }

        // Cleared before the awaits, so a write made while this flush is in progress sets it again
        // and the next flush is not skipped.
        _writtenWithoutFlushed = false;

        if (_buffer != null)
        {
            // The whole pending array goes out. Its length is the minimumSize asked for in
            // GetWriteBufferAsync.
            await WriteCoreAsync(new ArraySegment<byte>(_buffer, 0, _buffer.Length), cancellation).ConfigureAwait(false);
            _buffer = null;
        }

        await FlushUnderlyingAsync(cancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Hands the caller an array of exactly minimumSize bytes to fill in place; the bytes reach
    /// WriteCoreAsync only when a later write, buffer request or flush sends the whole array.
    /// </summary>
    protected virtual async Task<ArraySegment<byte>> GetWriteBufferAsync(int minimumSize, CancellationToken cancellation)
    {
        if (_buffer != null)
        {
            // Only one pending buffer is tracked, so the previous one is sent before it is
            // replaced.
            await WriteCoreAsync(new ArraySegment<byte>(_buffer, 0, _buffer.Length), cancellation).ConfigureAwait(false);
        }

        _buffer = new byte[minimumSize];
        _writtenWithoutFlushed = true;
        // The position counts the whole buffer before the caller fills it; e.g. position 100 with
        // minimumSize 16 becomes 116, and all 16 bytes are sent later.
        _position += minimumSize;

        return new ArraySegment<byte>(_buffer, 0, minimumSize);
    }

    /// <summary>
    /// The base version discards the bytes; subclasses override it to pass them on.
    /// </summary>
    protected virtual Task WriteCoreAsync(ArraySegment<byte> buffer, CancellationToken cancellation)
    {
        return TaskExtensions.CompletedTrue;
    }

    public long GetPosition()
    {
        return _position;
    }

    private void SetPosition(long value)
    {
        _position = value;
    }

    public async Task WriteSegmentAsync(ArraySegment<byte> buffer, CancellationToken cancellation)
    {
        // The pending handed-out buffer goes first so the bytes keep their order.
        if (_buffer != null)
        {
            await WriteCoreAsync(new ArraySegment<byte>(_buffer, 0, _buffer.Length), cancellation).ConfigureAwait(false);
            _buffer = null;
        }

        var count = buffer.Count;

        // An empty segment leaves the flag and the position unchanged and skips WriteCoreAsync,
        // though any pending buffer has already been sent above.
        if (count > 0)
        {
            _writtenWithoutFlushed = true;
            _position += count;

            await WriteCoreAsync(buffer, cancellation);
        }
    }

    public Task WriteAsync2(byte[] buffer, int offset, int count, CancellationToken cancellation)
    {
        return WriteSegmentAsync(new ArraySegment<byte>(buffer, offset, count), cancellation);
    }

    public Task WriteAsync3(byte[] buffer, CancellationToken cancellation)
    {
        return WriteAsync2(buffer, 0, buffer.Length, cancellation);
    }

    public Task WriteByteAsync(byte data, CancellationToken cancellation)
    {
        _singleByteBuffer[0] = data;

        return WriteAsync2(_singleByteBuffer, 0, 1, cancellation);
    }

    public virtual Stream CreateStream()
    {
        return new StreamAdapter(this);
    }

    public virtual Task FlushAsync2(CancellationToken cancellation)
    {
        return FlushBufferAsync(cancellation);
    }

    /// <summary>
    /// Write-only Stream view: reads, seeking, Length and setting Position throw
    /// NotSupportedException, and reading Position returns the channel's byte count.
    /// </summary>
    private sealed class StreamAdapter : Stream
    {
        private readonly AsyncStreamBase _channel;

        public StreamAdapter(AsyncStreamBase channel)
        {
            _channel = channel;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override Task FlushAsync(CancellationToken cancellation)
        {
            return _channel.FlushBufferAsync(cancellation);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellation)
        {
            return _channel.WriteAsync2(buffer, offset, count, cancellation);
        }

        public override void Flush()
        {
            // Synchronous members run the async paths through TaskExtensions.Join with no
            // cancellation.
            TaskExtensions.Join(_channel.FlushBufferAsync(CancellationToken.None));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { return _channel.GetPosition(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback,
            object state)
        {
            // The write starts at once; WriteAsyncResult watches the task and runs the callback
            // when it ends.
            return new WriteAsyncResult(state, callback, _channel.WriteAsync2(buffer, offset, count, CancellationToken.None));
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            ((WriteAsyncResult)asyncResult).Finish();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            TaskExtensions.Join(_channel.WriteAsync2(buffer, offset, count, CancellationToken.None));
        }
    }

    internal sealed partial class WriteAsyncResult : IAsyncResult
    {
        private readonly object asyncState;
        private readonly Task task;
        private IOException exception;
        public readonly ManualResetEvent completionEvent;
        private readonly bool completedSynchronously;
        /// <summary>
        /// Set by Finish(bool) before the callback runs, so IsCompleted is already true inside the
        /// callback.
        /// </summary>
        private bool completed;

        public WriteAsyncResult(object state, AsyncCallback callback, Task task)
        {
            this.task = task;
            asyncState = state;
            // A task that is already done counts as synchronous: the event starts signalled and
            // the callback runs on the calling thread before the constructor returns.
            completedSynchronously = this.task.IsCompleted;
            completionEvent = new ManualResetEvent(completedSynchronously);

            if (completedSynchronously)
            {
                Finish(true);
                callback?.Invoke(this);
            }
            else
            {
                // Local async function that is started and not awaited; it catches the task's
                // exception itself, so the fault is not left in Await's own task.
                async Task Await()
                {
                    try
                    {
                        await this.task.ConfigureAwait(false);
                    }
                    catch (Exception failure)
                    {
                        // The fault is kept in the task for EndWrite instead of escaping from
                        // Await; an IOException is also stored here.
                        exception = failure as IOException;
                    }

                    Finish(true);

                    callback?.Invoke(this);

                    // Set after the callback returns, so a waiter on AsyncWaitHandle wakes only
                    // after the callback has run.
                    completionEvent.Set();
                }

                Await();
            }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return completionEvent; }
        }

        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        private void Finish(bool isCompleted)
        {
            completed = isCompleted;
        }

        /// <summary>
        /// Blocks until the write is done and rethrows its own exception. It does not wait on the
        /// event, which is set only after the callback that usually calls EndWrite.
        /// </summary>
        public void Finish()
        {
            task.GetAwaiter().GetResult();
        }
    }
}
