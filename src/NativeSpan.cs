public partial struct NativeSpan<T> : IIndexedBuffer<T> where T : unmanaged {
	/// <summary>
	/// The range is half-open: End points one past the last element, and every length is derived
	/// from the byte distance End minus Start.
	/// </summary>
	public unsafe T* Start;
	public unsafe T* End;
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public unsafe NativeSpan(T* start, T* end) {
		Start = start;
		End = end;
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public unsafe NativeSpan(T* start, int length) {
		Start = start;
		End = start + length;
	}
	/// <summary>
	/// Walks the elements from Start to End with foreach.
	/// </summary>
	public unsafe struct PointerRange {
		private T* current;
		private readonly T* end;
		public PointerRange(in NativeSpan<T> span) {
			// current starts one element before Start, so the first MoveNext lands on Start. With
			// Start equal to End, the first call returns false.
			current = span.Start - 1;
			end = span.End;
		}
		public bool MoveNext() {
			return ++current < end;
		}
		public T Current {
			get {
				return *current;
			}
		}
	}
	/// <summary>
	/// The element count comes from the destination, not from this span, so this span must hold at
	/// least that many elements. That count is returned.
	/// </summary>
	public unsafe int CopyTo(in NativeSpan<T> destination) {
		int length = destination.Length();
		MemoryUtil.CopyMemory(destination.Start, Start, length * TypeInfo<T>.Size);
		return length;
	}
	public PointerRange GetEnumerator() {
		return new PointerRange(in this);
	}
	public unsafe ArraySpan<T> AsSpan() {
		return new ArraySpan<T>((void*)Start, Length());
	}
	/// <summary>
	/// The byte is copied into all eight bytes of a ulong so that whole words are XORed, and then
	/// the tail is done byte by byte. For example, 21 bytes are done as 2 words and 5 bytes.
	/// </summary>
	public unsafe void XorFill(byte value) {
		byte* patternBytes;
		ulong* words = (ulong*)Start;
		byte* bytes;
		long wordCount = ByteLength() >> 3;
		if (wordCount > 0L) {
			ulong* wordsEnd;
			ulong pattern;
			patternBytes = (byte*)(&pattern);
			for (int i = 0; i < 8; i++) {
				patternBytes[i] = value;
			}
			wordsEnd = (ulong*)((nint)Start + (nint)(wordCount * 8L));
			do {
				*words ^= pattern;
				words++;
			} while (words < wordsEnd);
		}
		bytes = (byte*)words;
		while (bytes < End) {
			*bytes = (byte)(*bytes ^ value);
			bytes++;
		}
	}
	public unsafe void FillRandom() {
		uint* words;
		byte* bytes;
		XorShiftRandom random = ThreadStaticHolder<XorShiftRandom>.GetInstance();
		byte* randomBytes;
		// Each whole 4-byte word takes one NextRaw value. A tail of 1 to 3 bytes takes the leading
		// bytes of one more value, so 10 bytes use three draws.
		uint* wordsEnd = (uint*)((nint)Start + (nint)((ByteLength() >> 2) * 4L));
		words = (uint*)Start;
		while (words < wordsEnd) {
			*words++ = random.NextRaw();
		}
		bytes = (byte*)words;
		if (bytes < End) {
			uint last = random.NextRaw();
			randomBytes = (byte*)(&last);
			do {
				*bytes++ = *randomBytes++;
			} while (bytes < End);
		}
	}
	/// <summary>
	/// Only the byte lengths must match, so spans of different element types compare as raw bytes.
	/// The bytes are compared eight at a time while at least eight remain before End, then one at a
	/// time.
	/// </summary>
	public unsafe bool ContentEquals<V>(in NativeSpan<V> other) where V : unmanaged {
		if (ByteLength() != other.ByteLength()) {
			return false;
		}
		ulong* left = (ulong*)Start;
		ulong* right = (ulong*)other.Start;
		byte* leftBytes, rightBytes;
		while ((byte*)End - (byte*)left >= 8) {
			if (*left++ != *right++) {
				return false;
			}
		}
		leftBytes = (byte*)left;
		rightBytes = (byte*)right;
		while (leftBytes < End) {
			if (*leftBytes++ != *rightBytes++) {
				return false;
			}
		}
		return true;
	}
	public readonly int Length() {
		return (int)LongLength();
	}
	/// <summary>
	/// Integer division drops a partial element: 10 bytes of 4-byte elements give 2.
	/// </summary>
	public readonly long LongLength() {
		return ByteLength() / TypeInfo<T>.Size;
	}
	public readonly unsafe long ByteLength() {
		return (long)((ulong)End - (ulong)Start);
	}
	public unsafe void SetByteLength(long byteLength) {
		End = (T*)(nuint)((long)(ulong)Start + byteLength);
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public unsafe NativeSpan<V> Cast<V>() where V : unmanaged {
		// Three 4-byte elements are 12 bytes, so a 2-byte V gives 6 elements and an 8-byte V gives
		// 1, with the leftover 4 bytes dropped.
		int count = Length() * TypeInfo<T>.Size / TypeInfo<V>.Size;
		return new NativeSpan<V>((V*)Start, count);
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public unsafe NativeSpan<byte> AsBytes() {
		return new NativeSpan<byte>((byte*)Start, (byte*)End);
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public unsafe NativeSpan<ushort> AsUInt16Span() {
		ushort* start = (ushort*)Start;
		// The byte length is rounded down to an even number, so 7 bytes give 3 ushorts.
		return new NativeSpan<ushort>(start, (ushort*)((nint)start + (nint)((ByteLength() >> 1) * 2L)));
	}
	public unsafe NativeSpan<char> AsCharSpan() {
		char* start = (char*)Start;
		return new NativeSpan<char>(start, (char*)((nint)start + (nint)((ByteLength() >> 1) * 2L)));
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public readonly unsafe void CopyToPointer(T* destination) {
		long byteLength = ByteLength();
		System.Buffer.MemoryCopy(Start, destination, byteLength, byteLength);
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public readonly unsafe void CopyFrom(NativeSpan<T> source) {
		MemoryUtil.CopyMemory(Start, source.Start, MathHelpers.Min(ByteLength(), source.ByteLength()));
	}
	/// <summary>
	/// Flips rows vertically. Source rows are read from Start upward, while target rows are written
	/// starting at the target's last row and moving back toward its start. The row count comes from
	/// the target: with 12 target elements and rowLength 4 there are 3 rows, and source row 0 lands
	/// in target row 2.
	/// </summary>
	public unsafe void CopyStrided(NativeSpan<T> target, int rowLength) {
		int rowBytes = rowLength * TypeInfo<T>.Size;
		long stride = rowBytes;
		long lastRowOffset = rowBytes * (target.Length() / rowLength - 1);
		long sourceAddress = (long)Start;
		long sourceEnd = sourceAddress + lastRowOffset;
		long targetAddress = (long)target.Start + lastRowOffset;
		while (sourceAddress <= sourceEnd) {
			System.Buffer.MemoryCopy((void*)sourceAddress, (void*)targetAddress, stride, stride);
			sourceAddress += stride;
			targetAddress -= stride;
		}
	}
	public void Release() {
	}
}
