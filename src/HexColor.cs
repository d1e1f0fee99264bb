using System;
using System.Globalization;

/// <summary>
/// Color helper class.
/// </summary>
public static class HexColor
{
	/// <summary>
	/// Converts Color to HTML-like RGB hex string.
	/// </summary>
	public static string ToHex(this System.Drawing.Color c)
	{
		// Alpha is dropped and no '#' is added, so a round trip through ParseHex loses the alpha.
		return ByteMath.ToHex(c.R) + ByteMath.ToHex(c.G) + ByteMath.ToHex(c.B);
	}

	/// <summary>
	/// Converts HTML-like string color value to Color.
	/// </summary>
	/// <param name="hex">Hex color value, like "#FFFFCC" or "FFFFCC" or "FFFFCCCC".</param>
	/// <exception cref="FormatException">The parameter cannot be parsed as a color value.</exception>
	public static System.Drawing.Color ParseHex(string hex)
	{
		// A null hex throws NullReferenceException here. Only one leading '#' is removed.
		if(hex.StartsWith("#")) hex = hex.Substring(1);
		int offs=0;
		// After the '#', six digits mean opaque RRGGBB. Eight put alpha first, so the color digits
		// start at offset 2.
		if(hex.Length == 6) {
			//RRGGBB
		} else if(hex.Length == 8) {
			//AARRGGBB
			offs = 2;
		} else throw new FormatException();

		try {
			int A;
			// Digits may be upper or lower case and take no 0x prefix. A non-hex digit throws
			// FormatException straight from byte.Parse.
			if(hex.Length == 8) A = byte.Parse(hex.Substring(0, 2), NumberStyles.AllowHexSpecifier); else A = 255;
			int R = byte.Parse(hex.Substring(offs + 0, 2), NumberStyles.AllowHexSpecifier);
			int G = byte.Parse(hex.Substring(offs + 2, 2), NumberStyles.AllowHexSpecifier);
			int B = byte.Parse(hex.Substring(offs + 4, 2), NumberStyles.AllowHexSpecifier);
			return System.Drawing.Color.FromArgb(A, R, G, B);
		}
		catch(OverflowException e) { throw new FormatException(string.Empty, e); }
	}

	/// <summary>
	/// Makes color darker or lighter.
	/// </summary>
	/// <param name="color"></param>
	/// <param name="amount">We divide the red, green and blue components by this number.</param>
	/// <returns>More darker or lighter color.</returns>
	public static System.Drawing.Color ScaleBrightness(this System.Drawing.Color color, float amount)
	{
		// R, G and B are divided and truncated, and alpha is kept: R = 255 with amount 3 gives 85.
		// Amounts above 1 darken, and below 1 lighten up to 255.
		return System.Drawing.Color.FromArgb(color.A, (byte)Math.Min(255f, color.R / amount), (byte)Math.Min(255f, color.G / amount), (byte)Math.Min(255f, color.B / amount));
	}

	/// <summary>
	/// Creates an opaque color from a hue sector, a position inside that sector, a saturation and a value.
	/// </summary>
	/// <param name="sector">Hue sector: 0 red-yellow, 1 yellow-green, 2 green-cyan, 3 cyan-blue, 4 blue-magenta, other values magenta-red.</param>
	/// <param name="fraction">Position inside the sector, 0 to 1.</param>
	/// <param name="saturation">Saturation, 0 to 1.</param>
	/// <param name="value">Value (brightness), 0 to 1.</param>
	public static System.Drawing.Color FromHsl(byte sector, float fraction, float saturation, float value)
	{
		float red, green, blue;
		switch(sector) {
			// value is the largest component and value * (1 - saturation) the smallest. The third
			// moves between them with fraction. Sector 0, fraction 0.5, saturation 1, value 1
			// gives 255, 128, 0, because Math.Round takes 127.5 to the even 128.
			case 0: red = value; blue = value * (1f - saturation); green = blue + saturation * fraction * value; break;
			case 1: green = value; blue = value * (1f - saturation); red = value - saturation * fraction * value; break;
			case 2: green = value; red = value * (1f - saturation); blue = red + saturation * fraction * value; break;
			case 3: blue = value; red = value * (1f - saturation); green = value - saturation * fraction * value; break;
			case 4: blue = value; green = value * (1f - saturation); red = green + saturation * fraction * value; break;
			default: red = value; green = value * (1f - saturation); blue = value - saturation * fraction * value; break;
		}

		return System.Drawing.Color.FromArgb(255, (byte)Math.Round(red * 255f), (byte)Math.Round(green * 255f), (byte)Math.Round(blue * 255f));
	}

	/// <summary>
	/// Creates an opaque gray color.
	/// </summary>
	public static System.Drawing.Color FromGray(byte gray)
	{
		return System.Drawing.Color.FromArgb(255, gray, gray, gray);
	}
}
