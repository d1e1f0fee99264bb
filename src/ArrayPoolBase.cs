/*
 * Lazily creates one shared pool per element type on the first GetShared call, while CreateDefault
 * and Create build further ArrayPool<T> instances that are kept apart from it.
 */
using System.Runtime.CompilerServices;
using System.Threading;

internal abstract class ArrayPoolBase<T>
{
	private static ArrayPoolBase<T> shared;

	public abstract T[] Rent(int minimumLength);

	public abstract void Return(T[] array, bool clearArray);

	static ArrayPoolBase() {
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ArrayPoolBase<T> GetShared() {
		// This is the fast path: once a pool has been published, it is returned without reaching
		// the creation step.
		ArrayPoolBase<T> pool = Volatile.Read(ref shared);
		if (pool == null) {
			pool = EnsureSharedCreated();
		}
		return pool;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static ArrayPoolBase<T> EnsureSharedCreated() {
		// First callers that race may each build a pool, but only the first one stored is kept,
		// and every caller returns that stored pool.
		Interlocked.CompareExchange(ref shared, CreateDefault(), null);
		return shared;
	}

	public static ArrayPoolBase<T> CreateDefault() {
		return new ArrayPool<T>();
	}

	public static ArrayPoolBase<T> Create(int maxArrayLength, int maxArraysPerBucket) {
		return new ArrayPool<T>(maxArrayLength, maxArraysPerBucket);
	}
}
