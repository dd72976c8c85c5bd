/*
 * Computes a Sobel edge strength for each pixel of a gray image stored in the low byte of each
 * int, and ORs it into bits 8–15 of the same array. The pass reads only low bytes and writes only
 * bits 8 and up, so working in place does not change the inputs of later neighbours.
 */
namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class EdgeDetect
    {
        /// <summary>
        /// 3 by 3 kernels in row-major order: kx weighs right minus left, and ky weighs the row
        /// above minus the row below.
        /// </summary>
        private static int[] kx = new int[] { -1, 0, 1, -2, 0, 2, -1, 0, 1 };
        private static int[] ky = new int[] { 1, 2, 1, 0, 0, 0, -1, -2, -1 };

        public static void QuadSobelSingleChannelToGreen(int[] gray, int width, int height)
        {
            int cursor = 0;
            int radiusY = 1;
            int radiusX = 1;
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                {
                    int totalGx = 0;
                    int totalGy = 0;
                    int totalNGx = 0;
                    int totalNGy = 0;

                    for (int i = -radiusY; i <= radiusY; i++)
                    {
                        int y = row + i;
                        int factorY;

                        // Rows or columns outside the image fall back to the centre pixel's row or
                        // column, which for radius 1 repeats the edge.
                        if (0 <= y && y < height)
                            factorY = y * width;
                        else
                            factorY = row * width;

                        int kernelRowCenter = 3 * (i + radiusY) + radiusX;

                        for (int j = -radiusX; j <= radiusX; j++)
                        {
                            int vx = kx[kernelRowCenter + j];
                            if (vx != 0)
                            {
                                int x = col + j;

                                if (0 > x || x >= width)
                                    x = col;

                                int val = gray[factorY + x] & 0xff;
                                int val2 = vx * val;
                                totalGx += val2;
                                totalNGx -= val2;
                            }
                            int vy = ky[kernelRowCenter + j];
                            if (vy != 0)
                            {
                                int x = col + j;

                                if (0 > x || x >= width)
                                    x = col;

                                int val = gray[factorY + x] & 0xff;
                                int val2 = vy * val;
                                totalGy += val2;
                                totalNGy -= val2;
                            }
                        }
                    }

                    // Clamping each sign separately makes totalGx + totalNGx equal min(|Gx|, 255).
                    // A step from 0 to 255 across a column gives Gx 1020, so the sum reaches 255.
                    if (totalGx < 0) totalGx = 0; if (totalGx > 255) totalGx = 255;
                    if (totalGy < 0) totalGy = 0; if (totalGy > 255) totalGy = 255;
                    if (totalNGx < 0) totalNGx = 0; if (totalNGx > 255) totalNGx = 255;
                    if (totalNGy < 0) totalNGy = 0; if (totalNGy > 255) totalNGy = 255;
                    var value = totalGx + totalGy + totalNGx + totalNGy;
                    if (value < 0) value = 0;
                    if (value > 255) value = 255;

                    // The OR assumes bits 8–15 start at zero; otherwise old and new values mix.
                    gray[cursor++] |= value << 8;
                }
        }
    }
}
