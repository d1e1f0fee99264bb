/*
 * Wraps a FileStream in a segment stream whose open, seek and flush each run after awaiting
 * TaskRunner.QueueYield, so the file call does not run inline in the caller when that yield is not
 * already complete. Each of these is an explicit async state machine: it saves the awaiter, sets
 * state 0 and returns if the yield is pending, and on resumption resets state to -1, runs the file
 * call and completes the builder with the result or the exception. Reads go straight to the inner
 * wrapper's ReadAsync with no yield. Flush is additionally passed through
 * TaskExtensions.WithTimeout2.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class AsyncFileStream2: SegmentStream {
   /// <summary>
   /// Every operation goes through this wrapper around the FileStream, and AsStream hands it out
   /// directly.
   /// </summary>
   private readonly StreamWrapper<IOException> inner;
   private AsyncFileStream2(Stream stream) {
      inner = new StreamWrapper<IOException>(stream);
   }

   public override Stream AsStream() {
      return inner;
   }

   public long GetLength() {
      return inner.Length;
   }

   /// <summary>
   /// Opens the file for reading; a missing file faults the task with FileNotFoundException.
   /// </summary>
   public static Task<AsyncFileStream2> OpenReadAsync(string path, CancellationToken cancellationToken) {
      // The arguments are copied into an OpenState object because the state machine reads them
      // through its owner reference after it resumes.
      OpenState openState = new OpenState();
      openState.filePath = path;
      openState.cancellationToken = cancellationToken;
      return openState.OpenAsync();
   }

   /// <summary>
   /// Forwards the segment's array, offset and count unchanged, without the yield that seek and
   /// flush perform first.
   /// </summary>
   protected override Task<int> ReadSegmentCore(ArraySegment<byte> segment, CancellationToken token) {
      return inner.ReadAsync(segment.Array, segment.Offset, segment.Count, token);
   }

   [AsyncStateMachine(typeof(SeekStateMachine))]
   protected override Task<long> SeekCore(long position, SeekOrigin origin) {
      // State -1 means not yet started or currently running; Start runs MoveNext synchronously up
      // to the first await that is not complete.
      SeekStateMachine machine = default(SeekStateMachine);
      machine.builder = AsyncTaskMethodBuilder<long>.Create();
      machine.owner = this;
      machine.position = position;
      machine.origin = origin;
      machine.state = -1;
      machine.builder.Start<SeekStateMachine>(ref machine);
      return machine.builder.Task;
   }

   public override Task FlushAsync(CancellationToken cancellationToken = default(CancellationToken)) {
      FlushState flushState = new FlushState();
      flushState.cancellationToken = cancellationToken;
      flushState.stream = this;
      // Returns the task produced by WithTimeout2, which receives the flush task, 9300 and the
      // same token, rather than the flush task itself.
      return TaskExtensions.WithTimeout2<IOException>(flushState.FlushStreamAsync(), 9300, flushState.cancellationToken);
   }

   /// <summary>
   /// Holds the open arguments so the state machine, a struct the builder may copy, reaches them
   /// through one shared reference.
   /// </summary>
   private sealed class OpenState {
      public CancellationToken cancellationToken;
      public string filePath;

      [AsyncStateMachine(typeof(OpenStateMachine))]
      public Task<AsyncFileStream2> OpenAsync() {
         OpenStateMachine machine = default(OpenStateMachine);
         machine.builder = AsyncTaskMethodBuilder<AsyncFileStream2>.Create();
         machine.owner = this;
         machine.state = -1;
         machine.builder.Start<OpenStateMachine>(ref machine);
         return machine.builder.Task;
      }

      [StructLayout(LayoutKind.Auto)]
      internal struct OpenStateMachine: IAsyncStateMachine {
         public int state;
         public AsyncTaskMethodBuilder<AsyncFileStream2> builder;
         public OpenState owner;
         private TaskRunner.QueueYieldAwaiter awaiter;
         void IAsyncStateMachine.MoveNext() {
            OpenState openState = owner;
            AsyncFileStream2 result;
            try {
               TaskRunner.QueueYieldAwaiter yieldAwaiter;
               if (state != 0) {
                  yieldAwaiter = TaskRunner.QueueYield.GetAwaiter();
                  if (!yieldAwaiter.IsCompleted) {
                     state = 0;
                     awaiter = yieldAwaiter;
                     builder.AwaitOnCompleted<TaskRunner.QueueYieldAwaiter, OpenStateMachine>(ref yieldAwaiter, ref this);
                     return;
                  }
               } else {
                  yieldAwaiter = awaiter;
                  awaiter = default(TaskRunner.QueueYieldAwaiter);
                  state = -1;
               }
               yieldAwaiter.GetResult();
               // Cancellation is checked only after the yield, so a token cancelled during the
               // yield still stops the open; the OperationCanceledException passed to SetException
               // leaves the task cancelled.
               openState.cancellationToken.ThrowIfCancellationRequested();
               try {
                  // Opens read-only with FileShare.ReadWrite so other handles may read and write
                  // the file meanwhile, a 95232-byte buffer, and FileOptions.Asynchronous so
                  // ReadAsync performs asynchronous I/O.
                  result = new AsyncFileStream2(new FileStream(openState.filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 95232, FileOptions.Asynchronous));
               } catch (IOException) {
                  // IOException, including FileNotFoundException, is rethrown unchanged; any other
                  // failure, such as UnauthorizedAccessException or ArgumentException for a bad
                  // path, is wrapped in an IOException with the original as its inner exception.
                  throw;
               } catch (Exception ex) {
                  throw new IOException(StringResolver.ResolveString(-852704971), ex);
               }
            } catch (Exception exception) {
               // State -2 marks the machine finished; the exception faults the returned task
               // instead of escaping MoveNext.
               state = -2;
               builder.SetException(exception);
               return;
            }
            state = -2;
            builder.SetResult(result);
         }

         [DebuggerHidden]
         void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            builder.SetStateMachine(stateMachine);
         }
      }
   }

   private sealed partial class FlushState {
      public CancellationToken cancellationToken;
      public AsyncFileStream2 stream;

      [AsyncStateMachine(typeof(FlushStateMachine))]
      public Task FlushStreamAsync() {
         FlushStateMachine machine = default(FlushStateMachine);
         machine.builder = AsyncTaskMethodBuilder.Create();
         machine.owner = this;
         machine.state = -1;
         machine.builder.Start<FlushStateMachine>(ref machine);
         return machine.builder.Task;
      }

      [StructLayout(LayoutKind.Auto)]
      internal struct FlushStateMachine: IAsyncStateMachine {
         public int state;
         public AsyncTaskMethodBuilder builder;
         public FlushState owner;
         private TaskRunner.QueueYieldAwaiter awaiter;
         void IAsyncStateMachine.MoveNext() {
            FlushState flushState = owner;
            try {
               TaskRunner.QueueYieldAwaiter yieldAwaiter;
               if (state != 0) {
                  yieldAwaiter = TaskRunner.QueueYield.GetAwaiter();
                  if (!yieldAwaiter.IsCompleted) {
                     state = 0;
                     awaiter = yieldAwaiter;
                     builder.AwaitOnCompleted<TaskRunner.QueueYieldAwaiter, FlushStateMachine>(ref yieldAwaiter, ref this);
                     return;
                  }
               } else {
                  yieldAwaiter = awaiter;
                  awaiter = default(TaskRunner.QueueYieldAwaiter);
                  state = -1;
               }
               yieldAwaiter.GetResult();
               // A cancelled token faults the task before the inner stream is flushed.
               flushState.cancellationToken.ThrowIfCancellationRequested();
               // The flush itself is a synchronous call on the wrapper, made after the yield and
               // the cancellation check.
               flushState.stream.inner.Flush();
            } catch (Exception exception) {
               state = -2;
               builder.SetException(exception);
               return;
            }
            state = -2;
            builder.SetResult();
         }

         [DebuggerHidden]
         void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
            builder.SetStateMachine(stateMachine);
         }
      }
   }

   [StructLayout(LayoutKind.Auto)]
   private struct SeekStateMachine: IAsyncStateMachine {
      public int state;
      public AsyncTaskMethodBuilder<long> builder;
      public AsyncFileStream2 owner;
      public long position;
      public SeekOrigin origin;
      private TaskRunner.QueueYieldAwaiter awaiter;
      void IAsyncStateMachine.MoveNext() {
         AsyncFileStream2 fileStream = owner;
         long result;
         try {
            TaskRunner.QueueYieldAwaiter yieldAwaiter;
            if (state != 0) {
               yieldAwaiter = TaskRunner.QueueYield.GetAwaiter();
               if (!yieldAwaiter.IsCompleted) {
                  state = 0;
                  awaiter = yieldAwaiter;
                  builder.AwaitOnCompleted<TaskRunner.QueueYieldAwaiter, SeekStateMachine>(ref yieldAwaiter, ref this);
                  return;
               }
            } else {
               yieldAwaiter = awaiter;
               awaiter = default(TaskRunner.QueueYieldAwaiter);
               state = -1;
            }
            yieldAwaiter.GetResult();
            // The value Seek returns is not used; the result is read back from Position after the
            // seek.
            fileStream.inner.Seek(position, origin);
            result = fileStream.inner.Position;
         } catch (Exception exception) {
            state = -2;
            builder.SetException(exception);
            return;
         }
         state = -2;
         builder.SetResult(result);
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
         builder.SetStateMachine(stateMachine);
      }
   }
}
