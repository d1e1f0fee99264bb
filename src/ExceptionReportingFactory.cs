using System;

public sealed class ExceptionReportingFactory : ActionSequence
{
    public ExceptionReportingFactory()
    {
        OperationQueue queue = OperationQueue.GetInstance();
        // Errors the queue reports are only printed to the console, with no newline.
        queue.ErrorHandler += ex => Console.Write(ex);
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
