using System.Windows;
using System.Windows.Input;

public sealed class BusyCursorHost : DocumentSession {
    private Cursor _defaultCursor;

    private Cursor _busyCursor;

    public override void ApplyPreset(DocumentSession.CursorKind kind) {
        // OverrideCursor applies to the whole application; every kind except Busy selects the
        // default cursor.
        Mouse.OverrideCursor = (kind == DocumentSession.CursorKind.Busy ? _busyCursor : _defaultCursor);
    }

    public override Vector2 GetViewportSize() {
        object content = Shell.MainWindow.Instance.Content;
        // Content that is not a FrameworkElement, including null, yields a zero size.
        if (content is FrameworkElement) {
            FrameworkElement element = (FrameworkElement)content;
            return new Vector2 {
                X = element.ActualWidth,
                Y = element.ActualHeight
            };
        }
        return new Vector2();
    }

    protected override ActionSequence CreateActionSequence() {
        return new ExceptionReportingFactory();
    }

    public override SourceBase CreateSource() {
        return new ZoomedImageBehavior();
    }
}
