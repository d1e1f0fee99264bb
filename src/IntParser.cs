/*
 * Parses base-10 integer text in the invariant culture.
 */
using System;
using System.Globalization;




public static class IntParser
{
    public static int ParseInt(string value, int radix)
    {
        NumberStyles style;
        if (radix == 10) {
            style = NumberStyles.Integer;
        }
        else
            throw new NotImplementedException();

        try { return Int32.Parse(value, style, CultureInfo.InvariantCulture); }
        catch (OverflowException exception) {
            // An out-of-range value such as "3000000000" surfaces as FormatException with an empty
            // message, keeping the OverflowException as its inner exception.
            throw new FormatException(string.Empty, exception);
        }
    }
}
