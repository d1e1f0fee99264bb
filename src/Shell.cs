using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Shell
{
    /// <summary>
    /// The program's one window: its content is the current worker's view, and pointer moves over
    /// it reach the session and, through UpdatePointer, the current page.
    /// </summary>
    public sealed class MainWindow : Window
    {
        public static MainWindow Instance;

        private readonly DocumentSession session;

        public MainWindow(DocumentSession session)
        {
            Instance = this;
            this.session = session;
            Background = Brushes.Black;
            session.ShowView = view => Content = view;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Content is IInputElement content)
            {
                Point point = e.GetPosition(content);
                session.Pointer = new Vector2 { X = point.X, Y = point.Y };
                session.UpdatePointer();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }
    }
}
