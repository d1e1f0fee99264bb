/*
 * Hands out buffers rented from the shared array pool, one new buffer per GetSlot call, with no
 * limit on the number of slots. Each PooledBuffer returns its array to the pool on Dispose, after
 * which GetResults throws ObjectDisposedException.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class PooledBufferManager<T0>: SlotCache<T0> {
   [SpecialName]
   public sealed override int SlotCount() {
      return int.MaxValue;
   }

   public sealed override IResultProvider<T0> GetSlot(int size = -1) {
      if (size == -1) {
         // The default length spans about 4095 bytes, rounded up; for an 8-byte T0 that is 1 + 511
         // = 512 elements.
         size = 1 + 4095 / Unsafe.SizeOf<T0>();
      } else if (size < 0) {
         ThrowHelper.ThrowArgumentOutOfRange(SpanFieldKind.minimumBufferSize);
      }
      return new PooledBuffer(size);
   }

   /// <summary>
   /// Nothing to release here; each slot owns its array and returns it on its own Dispose.
   /// </summary>
   protected sealed override void Release(bool disposing) {
   }

   private sealed class PooledBuffer: IResultProvider<T0>, IDisposable {
      private T0[] array;

      public PooledBuffer(int size) {
         array = ArrayPoolBase<T0>.GetShared().Rent(size);
      }

      [SpecialName]
      public BufferCursor<T0> GetResults() {
         T0[] current = array;
         if (current == null) {
            ThrowHelper.ThrowObjectDisposed();
         }
         return new BufferCursor<T0>(current);
      }

      public void Dispose() {
         T0[] current = array;
         if (current != null) {
            // Clearing the field before returning the array makes a second Dispose do nothing.
            array = null;
            ArrayPoolBase<T0>.GetShared().Return(current, false);
         }
      }
   }
}
