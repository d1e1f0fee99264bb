/*
 * Checks two view-side helpers: the shipped clip.mp4 resolves from the program's folder to a
 * non-empty file URI, and GetBounds uses a DoubleRect's First as its corner and Second as its
 * size.
 */
using System;
using System.IO;
using Xunit;

public class ShellTests
{
    [Fact]
    public void ClipPageFindsTheShippedClipNextToTheProgram()
    {
        // VideoPlayerView's source: the step's file in the program's folder, as an absolute URI.
        Uri uri = UriFactory.ToAbsoluteUri(FileSystemStringExtensions.CombinePath(AppExtensions.GetBaseDirectory(), "clip.mp4"));
        Assert.True(uri.IsFile);
        Assert.True(new FileInfo(uri.LocalPath).Length > 0);
    }

    [Fact]
    public void BoardRectangleIsPlacedAtFirstWithSecondAsItsSize()
    {
        var area = new DoubleRect();
        area.First.X = 10;
        area.First.Y = 20;
        area.Second.X = 30;
        area.Second.Y = 40;
        System.Windows.Rect bounds = RectExtensions.GetBounds(area);
        // So right and bottom are 10 + 30 and 20 + 40.
        Assert.Equal(new[] { 10d, 20d, 40d, 60d }, new[] { bounds.Left, bounds.Top, bounds.Right, bounds.Bottom });
    }
}
