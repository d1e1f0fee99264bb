/*
 * Writes each exception passed to the OperationQueue instance's ErrorHandler to the console, and
 * creates ImageViewPage boards and VideoPlayerView clips.
 */
using System;

public sealed class ExceptionReportingFactory : ActionSequence
{
    public ExceptionReportingFactory()
    {
        OperationQueue.GetInstance().ErrorHandler += ex => Console.Write(ex);
    }

    public override Board CreateBoard()
    {
        return new ImageViewPage();
    }

    protected override ILogWriter CreateClip()
    {
        return new VideoPlayerView();
    }
}
