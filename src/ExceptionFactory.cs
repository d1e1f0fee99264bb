/*
 * Produces NotImplementedException instances for callers to throw.
 */
using System;

static class ExceptionFactory
{
	// 异常处理
	internal static Exception CreateNotImplemented()
	{
		return new NotImplementedException();
	}
	/// <summary>
	/// The text is used as the exception message.
	/// </summary>
	internal static Exception CreateNotImplemented(string format)
	{
		return new NotImplementedException(format);
	}
	internal static Exception CreateDefaultNotImplemented(string format)
	{
		return new NotImplementedException();
	}
}
