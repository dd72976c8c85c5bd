/*
 * A brush's dab: its size and the alpha of each of its pixels, row by row.
 */
namespace Gallatia.Brushes
{
    public class PaintBrushFace
    {
        public int Width;
        public int Height;
        public byte[] Alpha;
    }
}
