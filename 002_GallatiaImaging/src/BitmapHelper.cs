/*
 * Scales one bitmap's pixels into another of any size by nearest neighbour: each target pixel
 * copies the source pixel its position maps to, rounded down, with no blending.
 */
namespace Gallatia.Imaging
{
    public static class BitmapHelper
    {
        public static void ResizeNearestNeighbour(IBitmap source, IBitmap target)
        {
            int sw = source.Width;
            int sh = source.Height;
            int tw = target.Width;
            int th = target.Height;
            int[] src = source.Pixels;
            int[] dst = target.Pixels;

            for (int y = 0; y < th; y++)
            {
                // The source row is y*sh/th rounded down, so with sh=100 and th=50 target row 10
                // reads source row 20.
                int srcRow = (y * sh / th) * sw;
                int dstRow = y * tw;
                for (int x = 0; x < tw; x++)
                {
                    dst[dstRow + x] = src[srcRow + x * sw / tw];
                }
            }
        }
    }
}
