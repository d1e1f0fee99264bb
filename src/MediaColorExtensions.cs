/*
 * Converts a HexColor2 into a WPF Color by copying its alpha, red, green and blue channels.
 */
using System.Windows.Media;

public static class MediaColorExtensions
{
    public static Color ToMediaColor(this HexColor2 color)
    {
        return new Color { A = color.Alpha, R = color.Red, G = color.Green, B = color.Blue };
    }
}
