using System;
using System.Windows;




public static class AppExtensions
{
    /// <summary>
    /// Shows the window and keeps the application running until the returned scope is disposed.
    /// </summary>
    /// <param name="application"></param>
    /// <returns></returns>
    public static IDisposable ShowMainWindow(this Application application, Window window)
    {
        // The application keeps running when windows close, for as long as the scope is alive.
        application.ShutdownMode = ShutdownMode.OnExplicitShutdown;

        window.Show();
        return new WindowScope(application, window);
    }

    /// <summary>
    /// Gets the application's base directory.
    /// </summary>
    /// <returns></returns>
    public static string GetBaseDirectory()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }


    private sealed class WindowScope : IDisposable
    {
        private readonly Application application;
        private readonly Window window;

        public WindowScope(Application application, Window window)
        {
            this.application = application;
            this.window = window;
        }

        public void Dispose()
        {
            // The mode is set back to OnMainWindowClose rather than to its earlier value. This
            // happens before Close, so closing the main window ends the app.
            this.application.ShutdownMode = ShutdownMode.OnMainWindowClose;
            this.window.Close();
        }
    }
}
