/*
 * Makes the dabs that brushes stamp, and holds the colour of the selection mask: a mask pixel is
 * the selection colour at the pixel's alpha (premultiplied), so an unselected pixel is all zero.
 */
using System;

namespace Gallatia.Brushes
{
    public static class BrushStore
    {
        public const int SELECTION_COLOR_ZERO_ALPHA = 0x00000000;
        private const int SELECTION_COLOR = 0x3399FF;

        public static int SelectionPixel(int alpha)
        {
            int r = ((SELECTION_COLOR >> 16) & 0xFF) * alpha / 255;
            int g = ((SELECTION_COLOR >> 8) & 0xFF) * alpha / 255;
            int b = (SELECTION_COLOR & 0xFF) * alpha / 255;
            return (alpha << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>
        /// A radial dab: full alpha at the centre falling to none at the edge, or a full disc when
        /// hardEdge is set.
        /// </summary>
        public static PaintBrushFace GetSelectionBrush(BrushFaceType type, int width, int height, bool hardEdge)
        {
            PaintBrushFace face = new PaintBrushFace() { Width = width, Height = height, Alpha = new byte[width * height] };
            double rx = width * 0.5;
            double ry = height * 0.5;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double dx = (x + 0.5 - rx) / rx;
                    double dy = (y + 0.5 - ry) / ry;
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    double alpha = d >= 1.0 ? 0.0 : (hardEdge ? 1.0 : Math.Min(1.0, 2.0 * (1.0 - d)));
                    face.Alpha[y * width + x] = (byte)(alpha * 255);
                }
            }
            return face;
        }
    }
}
