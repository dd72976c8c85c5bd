/*
 * Small numeric helpers for pixel work: a fast square root, rounding and linear interpolation. It
 * also holds a one-dimensional resampler that maps a row or column of packed pixels through a
 * position table with area averaging, plus two bilinear colour interpolators. All methods are
 * static and keep no state. Pixels are packed as alpha, red, green, blue from the high byte to the
 * low.
 */
using System.Windows;
using System;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public class ImageMath
    {
        #region Methods

        /// <summary>
        /// The line on u.bits gives a first estimate of 1/sqrt(z), and one Newton step on u.f
        /// refines it; multiplying by z then gives sqrt(z). Zero is returned directly.
        /// </summary>
        public static float SqrtFast(float z)
        {
            if (z == 0)
            {
                return 0;
            }
            FloatIntUnion u;
            u.bits = 0;
            float xhalf = 0.5f * z;
            u.f = z;
            u.bits = 0x5f375a86 - (u.bits >> 1);
            u.f = u.f * (1.5f - xhalf * u.f * u.f);
            return u.f * z;
        }

        /// <summary>
        /// Round a floating-point value to an integer value.
        /// </summary>
        /// <param name="value">Value we want to round.</param>
        /// <returns>Returns the rounded value.</returns>
        public static int RobustRound(double value)
        {
            // A fractional part above the floor of at least 0.5 bumps the result up, so 2.5 gives 3,
            // 2.49 gives 2 and -2.7 gives -3.
            int floor = (int)Math.Floor(value);
            double frac = value - floor;
            return (frac >= 0.5) ? (floor + 1) : (floor);
        }

        /// <summary>
        /// Round a floating-point value to an integer value.
        /// </summary>
        /// <param name="value">Value we want to round.</param>
        /// <returns>Returns the rounded value.</returns>
        public static int RobustRound(float value)
        {
            int floor = (int)Math.Floor(value);
            double frac = value - floor;
            return (frac >= 0.5) ? (floor + 1) : (floor);
        }

        /// <summary>
        /// Truncates the blended value, so t 0.5 between 10 and 15 gives 12.5, returned as 12.
        /// </summary>
        public static int Lerp(float t, int a, int b)
        {
            return (int)(a + t * (b - a));
        }

        public static float Lerp(float t, float a, float b)
        {
            return a + t * (b - a);
        }

        /// <summary>
        /// Resamples one line of packed pixels from source into dest, starting at offset and
        /// stepping by stride. outv maps source sample positions to output positions and must be
        /// non-decreasing. Each output pixel averages the source span that maps onto it, weighted
        /// by overlap. The first two samples are always read, so the line needs at least two.
        /// </summary>
        public static void Resample(int[] source, int[] dest, int length, int offset, int stride, float[] outv)
        {
            int i;
            int j;
            float b;
            float mult;
            float mult2;
            int r;
            int g;
            int b1;
            int a;
            int r2;
            int g2;
            int b2;
            int a2;
            float rt;
            float gt;
            float bt;
            float at;
            float[] inv;
            int offsetSource = offset;
            int offsetDest = offset;
            int widthSource = source.Length;

            // inv inverts outv: inv[j] is the fractional source position of output position j,
            // found by locating the outv interval containing j, interpolating inside it, and
            // capping at length − 1. The trailing entry inv[length] is the end of the source
            // line, where the last output pixel ends; inv[length + 1] keeps inv[i + 1] defined after it.
            inv = new float[length + 2];

            i = 0;
            j = 0;

            while (j < length)
            {
                while (outv[i + 1] < j)
                    i++;
                
                inv[j] = i + (j - outv[i]) / (outv[i + 1] - outv[i]);

                if (inv[j] > length - 1)
                    inv[j] = length - 1;

                j++;
            }

            inv[length] = length;
            inv[length + 1] = length - 1;

            // b is the unused fraction of the current source sample, mult2 the source span still
            // owed to the current output pixel, and mult that pixel's whole span. With outv[k] = k
            // every span is 1, so each output equals its source pixel.
            b = 1;
            mult2 = inv[1];
            mult = mult2;

            rt = 0;
            bt = 0;
            gt = 0;
            at = 0;

            int c = source[offsetSource];

            a = 0xFF & (c >> 24);
            r = 0xFF & (c >> 16);
            g = 0xFF & (c >> 8);
            b1 = c & 0xFF;
            offsetSource += stride;

            c = source[offsetSource];
            a2 = 0xFF & (c >> 24);
            r2 = 0xFF & (c >> 16);
            g2 = 0xFF & (c >> 8);
            b2 = c & 0xFF;
            offsetSource += stride;

            i = 1;

            while (i <= length)
            {
                float ta = b * a + (1 - b) * a2;
                float tr = b * r + (1 - b) * r2;
                float tg = b * g + (1 - b) * g2;
                float tb = b * b1 + (1 - b) * b2;
                
                // If the rest of the current sample fits in the output pixel, all of it is
                // accumulated and the next sample is loaded. Past the end of source, the last
                // value read is repeated.
                if (b < mult2)
                {
                    rt += tr * b;
                    gt += tg * b;
                    bt += tb * b;
                    at += ta * b;

                    mult2 -= b;
                    b = 1;

                    r = r2;
                    g = g2;
                    b1 = b2;
                    a = a2;

                    if (offsetSource < widthSource)
                    {
                        c = source[offsetSource];
                    }

                    a2 = (0xFF & (c >> 24));
                    r2 = (0xFF & (c >> 16));
                    g2 = (0xFF & (c >> 8));
                    b2 = (0xFF & (c));
                    offsetSource += stride;
                }
                else
                {
                    // Otherwise the output pixel takes its remaining share, is averaged over its
                    // span, clamped to 255 per channel and stored. The leftover of the current
                    // sample carries into the next output pixel.
                    rt += tr * mult2;
                    gt += tg * mult2;
                    bt += tb * mult2;
                    at += ta * mult2;

                    dest[offsetDest] = (
                        ((int)Math.Min((at / mult), 255f)) << 24 |
                        ((int)Math.Min((rt / mult), 255f)) << 16 |
                        ((int)Math.Min((gt / mult), 255f)) << 8 |
                        ((int)Math.Min((bt / mult), 255f)));

                    offsetDest += stride;

                    rt = 0;
                    gt = 0;
                    bt = 0;
                    at = 0;

                    b -= mult2;
                    mult2 = inv[i + 1] - inv[i];
                    mult = mult2;

                    i++;
                }
            }
        }

        /// <summary>
        /// Samples at a fractional position by blending red, green and blue of the four nearest
        /// pixels; alpha is always 0xff. Coordinates are clamped into the image. The next column
        /// and the next row each fall back to the same pixel at the last column or row.
        /// Example: red 100 at x = 1 and 200 at x = 2 give 125 at x = 1.25.
        /// </summary>
        public static int GetPixelBilinear(int[] pixels, int width, int height, float x, float y)
        {
            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;
            if (x >= width)
                x = width - 1;
            if (y >= height)
                y = height - 1;
            int xx = (int)x;
            int yy = (int)y;
            float xw = x - xx;
            float yw = y - yy;
            int nextX = xx + 1;
            int nextY = yy + 1;
            if (nextY >= height)
                nextY = yy;
            if (nextX >= width)
                nextX = xx;


            int c = pixels[yy * width + xx];
            int m = pixels[yy * width + nextX];

            int p = pixels[nextY * width + xx];
            int p2 = pixels[nextY * width + nextX];

            float alpha = ((byte)(c >> 16)) + xw * (((byte)(m >> 16)) - ((byte)(c >> 16)));
            float beta = ((byte)(p >> 16)) + xw * (((byte)(p2 >> 16)) - ((byte)(p >> 16)));
            byte r = (byte)(alpha + yw * (beta - alpha));
            alpha = ((byte)(c >> 8)) + xw * (((byte)(m >> 8)) - ((byte)(c >> 8)));
            beta = ((byte)(p >> 8)) + xw * (((byte)(p2 >> 8)) - ((byte)(p >> 8)));
            byte g = (byte)(alpha + yw * (beta - alpha));
            alpha = ((byte)c) + xw * (((byte)m) - ((byte)c));
            beta = ((byte)p) + xw * (((byte)p2) - ((byte)p));
            byte b = (byte)(alpha + yw * (beta - alpha));

            return unchecked((int)0xff000000) | r << 16 | g << 8 | b;
        }

        /// <summary>
        /// Performs bilinear interpolation on a set of 4 colors.
        /// </summary>
        /// <param name="x">The x weight.</param>
        /// <param name="y">The y weight.</param>
        /// <param name="nw">The color of the northwest pixel.</param>
        /// <param name="ne">The color of the northeast pixel.</param>
        /// <param name="sw">The color of the southwest pixel.</param>
        /// <param name="se">The color of the southeast pixel.</param>
        /// <returns>The interpolated color.</returns>
        public static int BilinearInterpolate(float x, float y, int nw, int ne, int sw, int se)
        {
            // x and y weight toward ne/se and sw/se respectively, and alpha is blended like the
            // colours. For example, x = 0.5 and y = 0 give the truncated channel-wise mean of nw
            // and ne.
            float xm1;
            float ym1;
            float a;
            float b;

            // extract the red, green, blue, and alpha values from each pixel

            int alphanw = (nw >> 24) & 0xff;
            int rednw = (nw >> 16) & 0xff;
            int greennw = (nw >> 8) & 0xff;
            int bluenw = nw & 0xff;

            int alphane = (ne >> 24) & 0xff;
            int redne = (ne >> 16) & 0xff;
            int greenne = (ne >> 8) & 0xff;
            int bluene = ne & 0xff;

            int alphasw = (sw >> 24) & 0xff;
            int redsw = (sw >> 16) & 0xff;
            int greensw = (sw >> 8) & 0xff;
            int bluesw = sw & 0xff;

            int alphase = (se >> 24) & 0xff;
            int redse = (se >> 16) & 0xff;
            int greense = (se >> 8) & 0xff;
            int bluese = se & 0xff;

            // calculate the inverse weights

            xm1 = (1 - x);
            ym1 = (1 - y);

            // calculate the interpolated alpha, red,green,blue plane values...

            // alpha

            a = xm1 * alphanw + x * alphane;
            b = xm1 * alphasw + x * alphase;
            int alpha = (int)(ym1 * a + y * b);

            // red

            a = xm1 * rednw + x * redne;
            b = xm1 * redsw + x * redse;
            int red = (int)(ym1 * a + y * b);

            // green

            a = xm1 * greennw + x * greenne;
            b = xm1 * greensw + x * greense;
            int green = (int)(ym1 * a + y * b);

            // blue

            a = xm1 * bluenw + x * bluene;
            b = xm1 * bluesw + x * bluese;
            int blue = (int)(ym1 * a + y * b);

            // return the interpolated color...

            return (alpha << 24 | red << 16 | green << 8 | blue);
        }
        #endregion Methods
    }
}
