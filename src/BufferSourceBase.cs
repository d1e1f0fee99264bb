/*
 * Base for sources that hand out BufferCursor<T> views over themselves. Subclasses supply the
 * buffer, element access and disposal, and the protected helpers build cursors from a start index,
 * or from a start and a length.
 */
using System;
using System.Runtime.CompilerServices;

internal abstract class BufferSourceBase<T> : IResultProvider<T>, IDisposable, IItemProvider
{
	public abstract ArraySpan<T> CreateBuffer();

	public abstract PinnedBuffer Get(int index = 0);

	public abstract void Get();

	protected abstract void DisposeCore(bool disposing);

	public virtual BufferCursor<T> GetResults() {
		// A whole buffer is created here only to read its length, which becomes the cursor's
		// second argument.
		ArraySpan<T> buffer = CreateBuffer();
		return new BufferCursor<T>(this, buffer.Length());
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected BufferCursor<T> CursorFrom(int start) {
		return new BufferCursor<T>(this, start);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected BufferCursor<T> CursorRange(int start, int length) {
		return new BufferCursor<T>(this, start, length);
	}

	protected internal virtual bool TryGetSegment(out ArraySegment<T> segment) {
		// By default there is no backing segment, so this reports false with a default segment
		// unless a subclass overrides it.
		segment = default(ArraySegment<T>);
		return false;
	}

	void IDisposable.Dispose() {
		DisposeCore(true);
		GC.SuppressFinalize(this);
	}
}
