using System;
using System.Threading.Tasks;

/// <summary>
/// An image page (a menu): Names()[0] names its picture, PicturePointer is the pointer in the picture's
/// normalised co-ordinates, and a tap goes to ClickHandler with the tapped point.
/// </summary>
public abstract class SourceBase : Worker
{
    public Vector2 PicturePointer = new Vector2();
    public Func<Vector2, Task> ClickHandler;

    /// <summary>
    /// Releases the page, so that its next entry loads the picture that Names() names now.
    /// </summary>
    public void ApplyNames()
    {
        Release();
    }
}
