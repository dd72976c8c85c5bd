/*
 * Writes a picture as an uncompressed 32-bit TGA file (BGRA, first row at the top).
 */
using System.IO;
using Gallatia.Imaging;

namespace Gallatia.Utilities
{
    public static class TgaWriter
    {
        public static void Write(IBitmap bitmap, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            writer.Write((short)bitmap.Width);
            writer.Write((short)bitmap.Height);
            writer.Write((byte)32);
            writer.Write((byte)0x28);
            foreach (int pixel in bitmap.Pixels)
            {
                writer.Write(pixel);
            }
            writer.Flush();
        }
    }
}
