using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

public sealed class BusyCursorHost : DocumentSession {
    private Cursor _defaultCursor = Cursors.Arrow;

    private Cursor _busyCursor = Cursors.Wait;

    public override void ApplyPreset(DocumentSession.CursorKind kind) {
        // OverrideCursor applies to the whole application; Busy selects the busy cursor, Hand the
        // hand over what can be tapped, and every other kind the default cursor.
        Mouse.OverrideCursor = (kind == DocumentSession.CursorKind.Busy ? _busyCursor : kind == DocumentSession.CursorKind.Hand ? Cursors.Hand : _defaultCursor);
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

    /// <summary>
    /// Loads a picture from the program's folder, the path relative to it.
    /// </summary>
    public override Task<IDragTarget> FetchResource(string path) {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        return Task.Run(() => (IDragTarget)BitmapPiece.Load(file));
    }

    /// <summary>
    /// Reads the shipped definition text, definition.txt in the program's folder.
    /// </summary>
    public override async Task<string> LoadDefinitionAsync() {
        using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "definition.txt"))) {
            return await reader.ReadToEndAsync();
        }
    }
}
