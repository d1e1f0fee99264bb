using System;
using System.Threading.Tasks;

/// <summary>
/// A step the queue runs (a menu page, a board, a clip). It is loaded when it first becomes the
/// current one and keeps its state until it is released (FinishAsync), so leaving it for the pause
/// menu and resuming keeps it as it was. Entering hands its View to the session's ShowView.
/// </summary>
public abstract class Worker : IRunnable
{
    private string[] names;
    private bool loaded;
    public ActionSequence Sequence;
    public DocumentSession Context;
    public Vector2 Pointer = new Vector2();
    public Action PointerMoved;

    public void Names(string[] names)
    {
        this.names = names;
    }

    public string[] Names()
    {
        return names;
    }

    protected abstract Task LoadAsync();

    protected abstract void ClearReferences();

    protected abstract object View { get; }

    /// <summary>
    /// Keeps the last pointer position in the view and lets PointerMoved set the cursor.
    /// </summary>
    public virtual void SetPointer(Vector2 position)
    {
        Pointer = position;
        PointerMoved?.Invoke();
    }

    /// <summary>
    /// Loads the step unless it is loaded; the cursor is busy meanwhile.
    /// </summary>
    public async Task StartAsync()
    {
        if (loaded)
        {
            return;
        }
        Context.ApplyPreset(DocumentSession.CursorKind.Busy);
        await LoadAsync();
        loaded = true;
        Context.UpdatePointer();
    }

    public virtual Task ProcessAsync()
    {
        Context.ShowView?.Invoke(View);
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        return Task.CompletedTask;
    }

    public Task FinishAsync()
    {
        Release();
        return Task.CompletedTask;
    }

    internal void Release()
    {
        if (loaded)
        {
            loaded = false;
            ClearReferences();
        }
    }
}
