/*
 * Disposes any object: an AsyncWorker is awaited through its cancellable DisposeAsync, and
 * anything else is disposed through IDisposable.Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;

public static class AsyncExtensions
{
	public static async Task DisposeObjectAsync(this object obj, CancellationToken cancel)
	{
		// A null or non-disposable object falls through to a no-op.
		if (obj is AsyncWorker)
		{
			await ((AsyncWorker)obj).DisposeAsync(cancel);
		}
		else
		{
			(obj as IDisposable)?.Dispose();
		}
	}

	public static async Task DisposeObjectAsync(this object obj)
	{
		await AsyncExtensions.DisposeObjectAsync(obj, CancellationToken.None);
	}
}
