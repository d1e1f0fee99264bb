using System;
using System.Windows.Input;

/// <summary>
/// The start: the application, its window, the session and the full-screen key; the session is
/// queued once the application runs, so the router menu appears.
/// </summary>
internal static class Start
{
    [STAThread]
    private static void Main()
    {
        AppHost application = new AppHost();
        BusyCursorHost session = new BusyCursorHost();
        Shell.MainWindow window = new Shell.MainWindow(session);
        new WindowController(window).BindKey(Key.F11, ModifierKeys.None);
        application.ShowMainWindow(window);
        application.GetDispatcher().InvokeAsyncAction(() => OperationQueue.GetInstance().EnqueueValue(session));
        application.Run();
    }
}
