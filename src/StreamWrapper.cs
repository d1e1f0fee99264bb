/*
 * Wraps another Stream and forwards every property, read, write, seek and flush to it unchanged,
 * keeping no state beyond the inner stream.
 */
using System;
using System.IO;

public sealed partial class StreamWrapper<TException> : Stream where TException : Exception, new()
{
	private Stream inner;

	public override bool CanRead
	{
		get
		{
			return inner.CanRead;
		}
	}

	public override bool CanSeek
	{
		get
		{
			return inner.CanSeek;
		}
	}

	public override bool CanWrite
	{
		get
		{
			return inner.CanWrite;
		}
	}

	public override long Length
	{
		get
		{
			return inner.Length;
		}
	}

	public override long Position
	{
		get
		{
			return inner.Position;
		}
		set
		{
			inner.Position = value;
		}
	}

	public override bool CanTimeout
	{
		get
		{
			return inner.CanTimeout;
		}
	}

	public override int ReadTimeout
	{
		get
		{
			return inner.ReadTimeout;
		}
		set
		{
			inner.ReadTimeout = value;
		}
	}

	public override int WriteTimeout
	{
		get
		{
			return inner.WriteTimeout;
		}
		set
		{
			inner.WriteTimeout = value;
		}
	}

	public StreamWrapper(Stream inner)
	{
		this.inner = inner;
	}

	public override void Flush()
	{
		inner.Flush();
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		return inner.Read(buffer, offset, count);
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		return inner.Seek(offset, origin);
	}

	public override void SetLength(long value)
	{
		inner.SetLength(value);
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		inner.Write(buffer, offset, count);
	}

	protected override void Dispose(bool disposing)
	{
		// The inner stream is disposed only on an explicit Dispose, not from a finalizer path. The
		// base Dispose then runs in both cases.
		if (disposing)
		{
			inner.Dispose();
		}
		base.Dispose(disposing);
	}
}
