/*
 * Smooths an image by mean shift. Each pixel repeatedly moves to the average position and colour
 * of nearby pixels whose colour is close to its current mean, and the final mean colour is written
 * back. Colours are first converted into a float buffer of luma and two chroma values, allocated
 * once in the constructor. Because of that buffer, no pixel reads a value already overwritten in
 * the same run.
 */
using System.Windows;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public class MeanShift
    {
        /// <summary>
        /// Passed unchanged to every progress callback.
        /// </summary>
        private ProgressData _progressData;
        private float[] pixelsf;

        public MeanShift(int width, int height)
        {
            _progressData = new ProgressData { PhaseCompleted = true };
            // Four floats per pixel, of which the first three are used; Filter's width and height
            // must not exceed those given here.
            pixelsf = new float[width * height * 4];
        }

        public void Filter(int[] pixels, int width, int height, int spatialRadius, float colorDistance, ProgressHandler progress)
        {
            int spatialRadiusSquared = spatialRadius * spatialRadius;
            // Colour distances are compared squared against (colorDistance + 1) squared, so
            // colorDistance 0 still accepts neighbours within 1.
            float colorDistanceSquared = (colorDistance + 1) * (colorDistance + 1);

            int i, pixelCount = pixels.Length;

            for (i = 0; i < pixelCount; i++)
            {
                int pixel = pixels[i];
                int sr = (pixel >> 16) & 0xFF;
                int sg = (pixel >> 8) & 0xFF;
                int sb = pixel & 0xFF;

                pixelsf[i << 2] = 0.299f * sr + 0.587f * sg + 0.114f * sb;
                pixelsf[(i << 2) + 1] = 0.5957f * sr - 0.2744f * sg - 0.3212f * sb;
                pixelsf[(i << 2) + 2] = 0.2114f * sr - 0.5226f * sg + 0.3111f * sb;
            }

            float d = 0;
            int numIters = 0;

            for (int y = 0; y < height; y++)
            {
                // Checked every 8 rows; a true return stops the filter and leaves the rows not yet
                // reached unchanged.
                if (progress != null && (y & 7) == 0 && progress(null, (y * 100) / height, _progressData))
                    return;

                for (int x = 0; x < width; x++)
                {
                    int hx = x;
                    int hy = y;

                    int index = (y * width + x) << 2;
                    float cy = pixelsf[index];
                    float cu = pixelsf[index + 1];
                    float cv = pixelsf[index + 2];

                    numIters = 0;

                    do
                    {
                        float previousCy = cy;
                        float previousCu = cu;
                        float previousCv = cv;

                        int px = hx;
                        int py = hy;

                        float sumy = 0;
                        float sumu = 0;
                        float sumv = 0;

                        float sumPosX = 0;
                        float sumPosY = 0;
                        int count = 0;

                        // Neighbours lie in a disc of spatialRadius around the current centre,
                        // clipped to the image. On the first round the centre pixel matches its
                        // own colour, so count is at least 1.
                        for (int dyc = -spatialRadius; dyc <= spatialRadius; dyc++)
                        {
                            int ypc = hy + dyc;
                            if (ypc < 0 || ypc >= height)
                                continue;

                            for (int dxc = -spatialRadius; dxc <= spatialRadius; dxc++)
                            {
                                int xpc = hx + dxc;
                                if (xpc < 0 || xpc >= width)
                                    continue;

                                if ((dyc * dyc) + (dxc * dxc) > spatialRadiusSquared)
                                    continue;

                                int index2 = (ypc * width + xpc) << 2;
                                float y2 = pixelsf[index2];
                                float u2 = pixelsf[index2 + 1];
                                float v2 = pixelsf[index2 + 2];

                                float dyuv = cy - y2;
                                float duuv = cu - u2;
                                float dvuv = cv - v2;
                                if (dyuv * dyuv + duuv * duuv + dvuv * dvuv > colorDistanceSquared)
                                    continue;
                                sumy += y2;
                                sumu += u2;
                                sumv += v2;

                                sumPosX += 0 + xpc;
                                sumPosY += 0 + ypc;

                                count++;
                            }
                        }

                        float factor = 1 / (float)count;
                        cy = (sumy * factor);
                        cu = (sumu * factor);
                        cv = (sumv * factor);

                        // The centre moves to the rounded mean position. Iteration stops once the
                        // squared change in position plus colour is at most 3, or after 100
                        // rounds.
                        hx = (int)(((sumPosX * factor)) + 0.5);
                        hy = (int)(((sumPosY * factor)) + 0.5);
                        int dxh = hx - px;
                        int dyh = hy - py;
                        float dcy = cy - previousCy;
                        float dcu = cu - previousCu;
                        float dcv = cv - previousCv;
                        d = (dxh * dxh + dyh * dyh + dcy * dcy + dcu * dcu + dcv * dcv);

                        numIters++;
                    } while (d > 3f && numIters < 100);
                    // Converts the mean luma and chroma back to red, green and blue, rounded and kept
                    // in 0..255, with alpha set to 0xff.
                    int r = (int)(cy + 0.9563f * cu + 0.621f * cv + 0.5f);
                    int g = (int)(cy - 0.2721f * cu - 0.6473f * cv + 0.5f);
                    int b = (int)(cy - 1.107f * cu + 1.7046f * cv + 0.5f);
                    if (r < 0) r = 0; else if (r > 255) r = 255;
                    if (g < 0) g = 0; else if (g > 255) g = 255;
                    if (b < 0) b = 0; else if (b > 255) b = 255;
                    pixels[index >> 2] = unchecked((int)0xff000000) | r << 16 | g << 8 | b;
                }
            }
        }
    }
}
