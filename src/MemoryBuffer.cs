using Sys = global::System;

public partial struct MemoryBuffer<T0>: IIndexedBuffer<T0>, IDataHolder<TypedBuffer<T0>>, IMergeable<TypedBuffer<T0>>, Sys.ICloneable, Sys.IDisposable where T0: unmanaged {
   public ByteBuffer buffer;
   public int offset;
   public int end;

   public MemoryBuffer(int count) {
      // Size acts as the per-element byte width throughout. For example, count 4 with Size 8
      // allocates 32 bytes.
      buffer = ByteBuffer.Allocate<T0>(count * TypeInfo<T0>.Size);
      offset = 0;
      end = count;
   }

   /// <summary>
   /// Allocates capacity but leaves Length at 0. The bool only selects this overload.
   /// </summary>
   private MemoryBuffer(int count, bool empty) {
      buffer = ByteBuffer.Allocate<T0>(count * TypeInfo<T0>.Size);
      offset = 0;
      end = 0;
   }

   private MemoryBuffer(int offset, ByteBuffer buffer, int end) {
      this.buffer = buffer;
      this.offset = offset;
      this.end = end;
   }

   public MemoryBuffer<T0>.Enumerator GetEnumerator() {
      return new MemoryBuffer<T0>.Enumerator(in this);
   }

   public bool ContentEquals<V>(MemoryBuffer<V> other) where V: unmanaged {
      bool result;
      using (PinnedHolder<TypedBuffer<T0>> pinned = new PinnedHolder<TypedBuffer<T0>>(this)) {
         using (PinnedHolder<TypedBuffer<V>> otherPinned = new PinnedHolder<TypedBuffer<V>>(other)) {
            result = BufferComparer.BytesEqual<T0, V>(pinned.Value, otherPinned.Value);
         }
      }
      return result;
   }

   public bool ContentEquals(NativeSpan<T0> span) {
      bool result;
      using (PinnedHolder<TypedBuffer<T0>> pinned = new PinnedHolder<TypedBuffer<T0>>(this)) {
         result = BufferComparer.SpanEqual<T0>(pinned.Value, span);
      }
      return result;
   }

   public static MemoryBuffer<T0> Create(int count) {
      return new MemoryBuffer<T0>(count, true);
   }

   public static MemoryBuffer<T0> Wrap(int offset, ByteBuffer buffer, int end) {
      return new MemoryBuffer<T0>(offset, buffer, end);
   }

   public int GetCapacity() {
      if (buffer == null) {
         return 0;
      }
      // Capacity from offset to the end of the buffer, not Length. For example, 64 bytes with
      // Size 4 and offset 2 gives 14.
      return buffer.Length() / TypeInfo<T0>.Size - offset;
   }

   [Sys.Runtime.CompilerServices.SpecialName]
   public int Length() {
      return end - offset;
   }

   /// <summary>
   /// Element index of the live slice, read from its bytes; the array bounds are the only check.
   /// </summary>
   public T0 GetAt(int index) {
      return Sys.Runtime.CompilerServices.Unsafe.ReadUnaligned<T0>(ref buffer.GetData()[(offset + index) * TypeInfo<T0>.Size]);
   }

   public void SetAt(int index, T0 value) {
      Sys.Runtime.CompilerServices.Unsafe.WriteUnaligned<T0>(ref buffer.GetData()[(offset + index) * TypeInfo<T0>.Size], value);
   }

   public TypedBuffer<T0> GetData() {
      if (buffer == null) {
         return default(TypedBuffer<T0>);
      }
      return TypedBuffer<T0>.Wrap(buffer.GetData(), offset, end - offset);
   }

   public void SetData(TypedBuffer<T0> data) {
      buffer?.SetData(data.Data);
   }

   public MemoryBuffer<byte> AsBytes() {
      // Shares the same ByteBuffer and rescales the element indices to bytes. For example, offset
      // 3 and end 5 with Size 4 become 12 and 20.
      return new MemoryBuffer<byte>(offset * TypeInfo<T0>.Size, buffer, end * TypeInfo<T0>.Size);
   }

   /// <summary>
   /// other is ignored. Copies the Length elements into a new TypedBuffer, and returns default when
   /// Length is zero or less.
   /// </summary>
   public TypedBuffer<T0> Merge(IMergeable<TypedBuffer<T0>> other) {
      int length = Length();
      if (length <= 0) {
         return default(TypedBuffer<T0>);
      }
      TypedBuffer<T0> result = new TypedBuffer<T0>(length);
      PinnedHolder<TypedBuffer<T0>> pinned = new PinnedHolder<TypedBuffer<T0>>(this);
      try {
         Sys.Array.Copy(pinned.Value.Data, offset * TypeInfo<T0>.Size, result.Data, 0, length * TypeInfo<T0>.Size);
      } finally {
         pinned.Dispose();
      }
      return result;
   }

   /// <summary>
   /// Returns a TypedBuffer copy rather than a MemoryBuffer.
   /// </summary>
   public object Clone() {
      return Merge(null);
   }

   /// <summary>
   /// Struct copies, Wrap and AsBytes share one ByteBuffer, so disposing any of them disposes the
   /// storage for all.
   /// </summary>
   public void Dispose() {
      buffer?.Dispose();
   }

   /// <summary>
   /// Read Current while HasCurrent holds, then call MoveNext, as with Segment's enumerator.
   /// </summary>
   public struct Enumerator {
      private readonly MemoryBuffer<T0> source;
      private int index;

      public Enumerator(in MemoryBuffer<T0> source) {
         this.source = source;
         index = 0;
      }

      public bool HasCurrent => index < source.Length();

      public T0 Current => source.GetAt(index);

      public void MoveNext() {
         if (HasCurrent) {
            index++;
         }
      }
   }
}
