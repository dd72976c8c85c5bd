using System;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class PixelUtils
    {
        public const int Overlay = 14;

        /// <summary>
        /// Combines rgb1 onto rgb2 with the blend op, then composites by rgb1's alpha. Only Overlay is implemented.
        /// </summary>
        public static int CombinePixels(int rgb1, int rgb2, int op)
        {
            if (op != Overlay)
            {
                throw new NotSupportedException();
            }
            int a1 = (rgb1 >> 24) & 255, a2 = (rgb2 >> 24) & 255;
            int result = 0;
            for (int shift = 0; shift < 24; shift += 8)
            {
                int c1 = (rgb1 >> shift) & 255;
                int c2 = (rgb2 >> shift) & 255;
                int screen = 255 - (255 - c1) * (255 - c2) / 255;
                int multiply = c1 * c2 / 255;
                int c = (screen * c1 + multiply * (255 - c1)) / 255;
                result |= (c * a1 + c2 * (255 - a1) * a2 / 255) / 255 << shift;
            }
            return (a1 + (255 - a1) * a2 / 255) << 24 | result;
        }
    }
}
