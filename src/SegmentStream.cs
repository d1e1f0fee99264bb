/*
 * Provides an async byte source built on ArraySegment reads, with a Stream adapter and an
 * APM-style result on top. Every read entry point, whether it takes an array, a count or a
 * segment, ends in ReadAsync2 or ReadSegmentCore. Count-based and exchange reads fill an array
 * rented from BucketArrayPool and hand back a segment over it. SeekAsync stores the position that
 * SeekCore reports, and reads never change it. ReadStreamAdapter exposes the reader as a
 * read-only, non-seekable Stream whose sync, Task and Begin/End reads all call ReadBufferAsync,
 * the last through AsyncReadResult.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public abstract partial class SegmentStream
{
  private long position;

  public async Task<int> ReadAsync2(ArraySegment<byte> segment, CancellationToken token)
  {
    return await ReadSegmentCore(segment, token).ConfigureAwait(false);
  }

  /// <summary>
  /// ReadChunkAsync, ReadChunkInternalAsync and ReadAsync2 lead back into this method, so a derived
  /// class must override this method or ReadChunkAsync to end the cycle. Only chunk.Count bytes are
  /// copied, and the rest of the segment keeps its old contents.
  /// </summary>
  protected virtual async Task<int> ReadSegmentCore(ArraySegment<byte> segment, CancellationToken token)
  {
    ArraySegment<byte> chunk = await ReadChunkAsync(segment.Count, token).ConfigureAwait(false);
    // For a 10-byte segment and a 4-byte chunk, bytes go to segment.Offset through
    // segment.Offset+3 and 4 is returned.
    Array.Copy(chunk.Array, chunk.Offset, segment.Array, segment.Offset, chunk.Count);
    return chunk.Count;
  }

  public virtual Task<ArraySegment<byte>> ReadChunkAsync(int count, CancellationToken token)
  {
    return ReadChunkInternalAsync(count, token);
  }

  public long GetPosition() => position;

  private void SetPosition(long value) => position = value;

  public async Task SeekAsync(long offset, SeekOrigin origin)
  {
    // The position changes only after SeekCore finishes; if SeekCore throws, the old position
    // stays.
    SetPosition(await SeekCore(offset, origin).ConfigureAwait(false));
  }

  /// <summary>
  /// By default this throws, so SeekAsync fails unless a derived class overrides it.
  /// </summary>
  protected virtual Task<long> SeekCore(long offset, SeekOrigin origin) => throw new IOException();

  public async Task<ArraySegment<byte>> ExchangeAsync(ArraySegment<byte> segment, CancellationToken token)
  {
    int count = segment.Count;
    // Only the segment's Count is used; its own array is neither read nor written. The rented
    // array may be longer than count, but the read is bounded to count, and the result wraps that
    // rented array.
    byte[] buffer = BucketArrayPool<byte>.Rent(count);
    int read = await ReadAsync2(new ArraySegment<byte>(buffer, 0, count), token).ConfigureAwait(false);
    return new ArraySegment<byte>(buffer, 0, read);
  }

  public Task<ArraySegment<byte>> ExchangeBytesAsync(byte[] buffer, CancellationToken token)
  {
    return ExchangeAsync(new ArraySegment<byte>(buffer, 0, buffer.Length), token);
  }

  public Task<int> ReadBufferAsync(byte[] buffer, int offset, int count, CancellationToken token)
  {
    return ReadAsync2(new ArraySegment<byte>(buffer, offset, count), token);
  }

  public Task<ArraySegment<byte>> ReadCountAsync(int count, CancellationToken token)
  {
    // The new array only supplies the length; the data comes back in a rented array, not in this
    // one.
    return ExchangeBytesAsync(new byte[count], token);
  }

  public virtual Task FlushAsync(CancellationToken token) => TaskExtensions.CompletedTrue;

  /// <summary>
  /// The returned Count is the number of bytes read, which is below the requested count near the
  /// end of the data.
  /// </summary>
  public async Task<ArraySegment<byte>> ReadChunkInternalAsync(int count, CancellationToken token)
  {
    // The segment is limited to count even when Rent hands back a longer array.
    ArraySegment<byte> chunk = new ArraySegment<byte>(BucketArrayPool<byte>.Rent(count), 0, count);
    int read = await ReadAsync2(chunk, token).ConfigureAwait(false);
    return new ArraySegment<byte>(chunk.Array, 0, read);
  }

  public async Task ReadIntoAsync(ArraySegment<byte> segment, CancellationToken token)
  {
    await ReadSegmentCore(segment, token).ConfigureAwait(false);
  }

  public async Task<byte> ReadByteAsync(CancellationToken token)
  {
    ArraySegment<byte> single = new ArraySegment<byte>(new byte[1]);
    // ReadIntoAsync drops the byte count, so a read that yields nothing leaves the byte at 0.
    await TaskExtensions.AwaitWithoutContext2(ReadIntoAsync(single, token));
    return single.Array[0];
  }

  public virtual Stream AsStream() => new SegmentStream.ReadStreamAdapter(this);

  public async Task ReadRemainingAsync(CancellationToken token)
  {
    byte[] buffer = new byte[81920];
    // The loop ends on the first read that returns zero bytes. Each pass reads up to 81920 bytes
    // into a freshly rented array and discards them, because the local buffer only sets the size.
    while ((await ExchangeBytesAsync(buffer, token).ConfigureAwait(false)).Count > 0)
    {
    }
  }

  private sealed partial class ReadStreamAdapter : Stream
  {
    private readonly SegmentStream owner;

    public ReadStreamAdapter(SegmentStream owner) => this.owner = owner;

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => false;

    protected override void Dispose(bool disposing) => base.Dispose(disposing);

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      // Blocks the calling thread until the async read completes, with no cancellation.
      return owner.ReadBufferAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    }

    public override Task<int> ReadAsync(
      byte[] buffer,
      int offset,
      int count,
      CancellationToken cancellationToken)
    {
      return owner.ReadBufferAsync(buffer, offset, count, cancellationToken);
    }

    public override IAsyncResult BeginRead(
      byte[] buffer,
      int offset,
      int count,
      AsyncCallback callback,
      object state)
    {
      // new CancellationToken() equals CancellationToken.None, so Begin/End reads cannot be
      // cancelled.
      return new SegmentStream.ReadStreamAdapter.AsyncReadResult(state, callback, owner.ReadBufferAsync(buffer, offset, count, new CancellationToken()));
    }

    /// <summary>
    /// Casts without checking, so an IAsyncResult from any other source throws
    /// InvalidCastException.
    /// </summary>
    public override int EndRead(IAsyncResult asyncResult) => ((SegmentStream.ReadStreamAdapter.AsyncReadResult) asyncResult).Finish();

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    public override void Flush() { }

    internal sealed partial class AsyncReadResult : IAsyncResult
    {
      private readonly object state;
      private readonly Task<int> task;
      /// <summary>
      /// Holds the read's failure only when it is an IOException; any other exception leaves it
      /// null.
      /// </summary>
      private System.IO.IOException error;
      /// <summary>
      /// Starts signaled when the task had already finished; otherwise RunAsync sets it after the
      /// callback returns.
      /// </summary>
      public readonly ManualResetEvent waitHandle;
      private readonly bool completedSynchronously;
      private bool isCompleted;

      public AsyncReadResult(object state, AsyncCallback callback, Task<int> task)
      {
        SegmentStream.ReadStreamAdapter.AsyncReadResult.ReadCallbackState callbackState = new SegmentStream.ReadStreamAdapter.AsyncReadResult.ReadCallbackState();
        callbackState.Callback = callback;
        callbackState.Owner = this;
        this.task = task;
        this.state = state;
        // When the read has already finished, the result is marked complete and the callback runs
        // at once on the caller's thread. Otherwise RunAsync is started without being awaited and
        // finishes the same steps later.
        completedSynchronously = this.task.IsCompleted;
        waitHandle = new ManualResetEvent(completedSynchronously);
        if (completedSynchronously)
        {
          Finish(true);
          callback?.Invoke(this);
        }
        else
        {
          callbackState.RunAsync();
        }
      }

      public object AsyncState => state;

      public WaitHandle AsyncWaitHandle => waitHandle;

      public bool CompletedSynchronously => completedSynchronously;

      public bool IsCompleted => isCompleted;

      private void Finish(bool completed) => isCompleted = completed;

      /// <summary>
      /// Blocks until the read is done and gives its byte count or rethrows its own exception.
      /// </summary>
      public int Finish() => task.GetAwaiter().GetResult();

      internal sealed partial class ReadCallbackState
      {
        public SegmentStream.ReadStreamAdapter.AsyncReadResult Owner;
        public AsyncCallback Callback;

        /// <summary>
        /// Like WriteAsyncResult: any fault stays in the task for EndRead, an IOException is also
        /// stored, the callback runs, then the event is set.
        /// </summary>
        internal async Task RunAsync()
        {
          try
          {
            await Owner.task.ConfigureAwait(false);
          }
          catch (Exception failure)
          {
            Owner.error = failure as System.IO.IOException;
          }
          // IsCompleted is already true when the callback runs, and a waiter on the event wakes
          // only after the callback has returned.
          Owner.Finish(true);
          Callback?.Invoke(Owner);
          Owner.waitHandle.Set();
        }
      }
    }
  }
}
