/// <summary>
/// A hint colour: alpha, red, green and blue bytes.
/// </summary>
public struct HexColor2
{
    public byte Alpha;
    public byte Red;
    public byte Green;
    public byte Blue;

    public HexColor2(System.Drawing.Color color)
    {
        Alpha = color.A;
        Red = color.R;
        Green = color.G;
        Blue = color.B;
    }
}
