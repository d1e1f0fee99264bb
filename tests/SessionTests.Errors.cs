/*
 * Checks that once an ExceptionReportingFactory has been constructed, an exception thrown by a
 * queued job is written to Console.Out, which is captured here and restored even if the await
 * throws.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

public partial class SessionTests
{
    [Fact]
    public async Task ExceptionReportingFactory_PrintsQueueErrorsOnTheConsole()
    {
        var console = Console.Out;
        var text = new StringWriter();
        Inline();
        new ExceptionReportingFactory();
        Console.SetOut(text);
        try
        {
            await Queue.Enqueue(Queue.Current, () => throw new InvalidDataException("broken"));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("broken", text.ToString());
    }
}
