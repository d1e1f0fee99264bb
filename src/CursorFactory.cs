using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;



public static class CursorFactory
{
    private const int CursorHeaderLength = 22;

    /// <summary>
    /// The header always declares a 32x32 image. The bytes in data follow it unchanged.
    /// </summary>
    public static Cursor CreateCursor(byte[] data, double hotSpotX, double hotSpotY)
    {
        var length = data.Length;
        using (var stream = new MemoryStream(CursorHeaderLength + length))
        {
            // Header
            stream.Write(BitConverter.GetBytes((short)0), 0, 2);      // Reserved = 0
            // In the icon file format, type 2 means cursor, and the two hot-spot fields replace
            // the planes and bit-count fields.
            stream.Write(BitConverter.GetBytes((short)2), 0, 2);     // Type = 2
            stream.Write(BitConverter.GetBytes((short)1), 0, 2);       // Count = 1
            
            // Entry
            stream.WriteByte(32);                                     // Width = 32 pixels
            stream.WriteByte(32);                                     // Height = 32 pixels
            stream.WriteByte(0);                                      // ColorCount = Zero
            stream.WriteByte(0);                                      // Zero              
            // Casting to short drops the fractional part of the hot spot.
            stream.Write(BitConverter.GetBytes((short)hotSpotX), 0, 2);     // Cursor HotSpot Location across the width
            stream.Write(BitConverter.GetBytes((short)hotSpotY), 0, 2);     // Cursor HotSpot Location across the height
            stream.Write(BitConverter.GetBytes(length), 0, 4);            // Cursor Data Bytes
            // 22 = the 6-byte file header + the one 16-byte directory entry.
            stream.Write(BitConverter.GetBytes(CursorHeaderLength), 0, 4);            // Cursor Data Offset
            
            // Image
            stream.Write(data, 0, length);                 // The data
            // Cursor reads from the current position, so the stream must be rewound after writing.
            stream.Seek(0, SeekOrigin.Begin);                        // Used to repoint the stream back to the beginning
            return new Cursor(stream);
        }
    }
}
