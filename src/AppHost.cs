/*
 * Keeps the single application object reachable from any thread and loads application resources on
 * its UI dispatcher. The constructor publishes the instance through a static completion source, so
 * GetInstance blocks, and GetInstanceAsync waits, until construction has run.
 * GetResourceStreamAsync awaits the dispatcher before calling Application.GetResourceStream, so
 * the lookup runs on the dispatcher's thread and its failures fault the returned task.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

public class AppHost: Application {
   private static readonly TaskCompletionSource<AppHost> instanceSource = new TaskCompletionSource<AppHost>();
   private readonly Dispatcher dispatcher;
   public AppHost() {
      dispatcher = Dispatcher;
      // SetResult throws if the source is already completed, so constructing a second AppHost
      // fails here.
      instanceSource.SetResult(this);
   }

   public static AppHost GetInstance() {
      // Task.Result blocks the calling thread until an AppHost has been constructed.
      return instanceSource.Task.Result;
   }

   [AsyncStateMachine(typeof(ResourceStreamStateMachine))]
   public Task<Stream> GetResourceStreamAsync(Uri uri) {
      ResourceStreamStateMachine machine = default(ResourceStreamStateMachine);
      machine.builder = AsyncTaskMethodBuilder<Stream>.Create();
      machine.owner = this;
      machine.uri = uri;
      machine.state = -1;
      machine.builder.Start<ResourceStreamStateMachine>(ref machine);
      return machine.builder.Task;
   }

   public Dispatcher GetDispatcher() {
      return dispatcher;
   }

   public static Task<AppHost> GetInstanceAsync() {
      return instanceSource.Task;
   }

   [StructLayout(LayoutKind.Auto)]
   private struct ResourceStreamStateMachine: IAsyncStateMachine {
      public int state;
      public AsyncTaskMethodBuilder<Stream> builder;
      public AppHost owner;
      public Uri uri;
      private DispatcherExtensions.DispatcherAwaiter awaiter;
      void IAsyncStateMachine.MoveNext() {
         DispatcherExtensions.DispatcherAwaiter dispatcherAwaiter;
         AppHost host = owner;
         Stream result;
         try {
            if (state != 0) {
               // When the dispatcher awaiter is not complete, the machine saves it, sets state 0
               // and returns; the builder calls MoveNext again later, which takes the else branch
               // and continues on the dispatcher.
               dispatcherAwaiter = DispatcherExtensions.GetAwaiter(host.dispatcher);
               if (!dispatcherAwaiter.IsCompleted) {
                  state = 0;
                  awaiter = dispatcherAwaiter;
                  builder.AwaitOnCompleted<DispatcherExtensions.DispatcherAwaiter, ResourceStreamStateMachine>(ref dispatcherAwaiter, ref this);
                  return;
               }
            } else {
               dispatcherAwaiter = awaiter;
               awaiter = default(DispatcherExtensions.DispatcherAwaiter);
               state = -1;
            }
            dispatcherAwaiter.GetResult();
            // Any exception from the lookup is caught below and stored on the task rather than
            // thrown to the caller.
            result = Application.GetResourceStream(uri).Stream;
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
