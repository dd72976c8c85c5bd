/*
 * Raster helpers over 32-bit ARGB pixel arrays and single-value masks. The blends combine a source
 * colour with the destination in fixed point, where x*32897 >> 23 approximates x/255. There are
 * three line routines: a three-pixel-wide antialiased line driven by a Bresenham error term, a Wu
 * line that splits coverage between two neighbours, and an unclipped fixed-point line. The two
 * antialiased ones clamp their endpoints one pixel inside the bitmap so their side pixels stay in
 * range. The fill routines write constant colours, half-and-half splits, and gradient, border and
 * vignette masks holding plain 0..255 values.
 */
using System;
using Gallatia.Imaging;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class DrawingHelper
    {
        /// <summary>
        /// Every byte value scaled by 245/255 with the same x*32897 &gt;&gt; 23 division; for
        /// example, 255 maps to 245.
        /// </summary>
        static int[] precompAlpha;

        static DrawingHelper()
        {
            precompAlpha = new int[256];
            for (int i = 0; i < 256; i++)
                precompAlpha[i] = i * 245 * 32897 >> 23;
        }

        /// <summary>
        /// Returns an opaque pixel whose channels are each source channel plus the matching
        /// destination channel passed through precompAlpha. The sum is not saturated, so the source
        /// values must keep each channel within 255.
        /// </summary>
        public static int AlphaBlendOnOpaque(int sa, int sr, int sg, int sb, int destPixel)
        {
            int dr = (destPixel >> 16) & 0xFF;
            int dg = (destPixel >> 8) & 0xFF;
            int db = (destPixel) & 0xFF;

            // '+' binds tighter than '<<', which binds tighter than '|', so each sum is formed
            // before it is shifted into place.
            destPixel = unchecked((int)0xff000000) |
                sr + precompAlpha[dr] << 16 |
                sg + precompAlpha[dg] << 8 |
                sb + precompAlpha[db];
            return destPixel;
        }

        /// <summary>
        /// Source-over with the source channels added unscaled, as for premultiplied colour: each
        /// channel, alpha included, becomes s + d·(255 − sa)/255. For example, sa 128 and da 255
        /// give alpha 128 + 127 = 255. The largest product, 255·255·32897, still fits in an int.
        /// </summary>
        public static int AlphaBlend(int sa, int sr, int sg, int sb, int destPixel)
        {
            int da = (destPixel >> 24) & 0xFF;
            int dr = (destPixel >> 16) & 0xFF;
            int dg = (destPixel >> 8) & 0xFF;
            int db = (destPixel) & 0xFF;

            destPixel = sa + (da * (255 - sa) * 32897 >> 23) << 24 |
                sr + (dr * (255 - sa) * 32897 >> 23) << 16 |
                sg + (dg * (255 - sa) * 32897 >> 23) << 8 |
                sb + (db * (255 - sa) * 32897 >> 23);
            return destPixel;
        }

        /// <summary>
        /// Draw an antialiased line
        /// </summary>
        public static void AALine(int[] pixels, int pixelWidth, int pixelHeight, int x0, int y0, int x1, int y1, int sa, uint srb, uint sg)
        {
            // clip in 1px wider surface, assuming the original line was exactly on any of its bounds
            if (x0 < 1)
                x0 = 1;
            if (x0 > (pixelWidth) - 2)
                x0 = (pixelWidth) - 2;
            if (y0 < 1)
                y0 = 1;
            if (y0 > (pixelHeight) - 2)
                y0 = (pixelHeight) - 2;
            if (x1 < 1)
                x1 = 1;
            if (x1 > (pixelWidth) - 2)
                x1 = (pixelWidth) - 2;
            if (y1 < 1)
                y1 = 1;
            if (y1 > (pixelHeight) - 2)
                y1 = (pixelHeight) - 2;
            // Endpoints that clamp to the same pixel draw nothing.
            if (x0 == x1 && y0 == y1) return;
            // Each step paints pixelPosition and its neighbours one positionOffsetB away on either
            // side, across the minor axis. That is why both endpoints were kept one pixel away
            // from every edge.
            int pixelPosition = y0 * pixelWidth + x0;
            int deltaX = x1 - x0;
            int deltaY = y1 - y0;
            int absoluteDeltaX, absoluteDeltaY;
            int minorAxis, majorAxis, majorPosition, positionOffsetA, positionOffsetB;
            if (deltaX < 0)
                absoluteDeltaX = -deltaX;
            else
                absoluteDeltaX = deltaX;
            if (deltaY < 0)
                absoluteDeltaY = -deltaY;
            else
                absoluteDeltaY = deltaY;
            // positionOffsetA steps one pixel along the major axis and positionOffsetB one pixel
            // across it; each is signed by the direction of travel.
            if (absoluteDeltaX > absoluteDeltaY)
            {
                minorAxis = absoluteDeltaY;
                majorAxis = absoluteDeltaX;
                majorPosition = x1;
                positionOffsetA = 1;
                positionOffsetB = pixelWidth;
                if (deltaX < 0)
                    positionOffsetA = -positionOffsetA;
                if (deltaY < 0)
                    positionOffsetB = -positionOffsetB;
            }
            else
            {
                minorAxis = absoluteDeltaX;
                majorAxis = absoluteDeltaY;
                majorPosition = y1;
                positionOffsetA = pixelWidth;
                positionOffsetB = 1;
                if (deltaY < 0)
                    positionOffsetA = -positionOffsetA;
                if (deltaX < 0)
                    positionOffsetB = -positionOffsetB;
            }
            // majorPosition only counts steps, so the loop runs majorAxis times whatever its start
            // value.
            int majorEnd = majorPosition + majorAxis;
            // Bresenham decision term: the minor coordinate advances when this is not negative.
            int cumulativeError = (minorAxis << 1) - majorAxis;
            int errorAdjustUp = minorAxis << 1;
            int errorAdjustBiasUp = (minorAxis - majorAxis) << 1;
            // The weights below are 10-bit fixed point (×1024) scaled by sa. For a horizontal line
            // of length 10, invHypotenuse is 1/40 and invHypotenuseOffsetError is 0.25. The centre
            // weight is then 768·sa >> 10 and each side weight 256·sa >> 10, about 3/4 and 1/4 of
            // sa. The offset stays 0 because errorAdjustUp is 0.
            double invHypotenuse = 1d / (4d * (Math.Sqrt((double)(majorAxis * majorAxis + minorAxis * minorAxis))));
            double invHypotenuseOffsetError = 0.75 - (2 * ((double)majorAxis * invHypotenuse));
            int invHypotenuseFixed = (int)(invHypotenuse * 1024);
            int invHypotenuseOffsetErrorFixed = (int)(invHypotenuseOffsetError * 1024 * sa);
            int shortenBy1pxFixed = (int)(0.75 * 1024 * sa);
            int errorStep = invHypotenuseFixed * sa;
            int asymmetricErrorOffsetFixed = majorAxis * errorStep;
            int majorStep = cumulativeError * errorStep;
            int cumulativeErrorOffsetFixed = 0;
            int errorAdjustUpFixed = errorAdjustUp * errorStep;
            int errorAdjustBiasUpFixed = errorAdjustBiasUp * errorStep;
            int dst, weight;
            uint eq, er, es;
            do
            {
                dst = pixelPosition - positionOffsetB;
                // As the line drifts toward one side, cumulativeErrorOffsetFixed grows: it lowers
                // this side's weight and raises the opposite side's weight in the third write.
                weight = (invHypotenuseOffsetErrorFixed - cumulativeErrorOffsetFixed) >> 10;
                eq = (uint)pixels[dst];
                er = (eq >> 8) & 0xff;
                es = (eq) & 0x00ff00ff;
                // Moves the pixel toward the source by weight/256. Green is worked in bits 8–15
                // from the unshifted sg, and red and blue together in the 0x00ff00ff lanes of srb;
                // the result is forced opaque.
                pixels[dst] = (int)(unchecked((int)0xff000000) |
                    ((long)(sg - er) * weight + (er << 8)) & 0xffffff00L |
                    (((long)(srb - es) * weight >> 8) + es) & 0x00ff00ffL);

                dst = pixelPosition;
                weight = (shortenBy1pxFixed - cumulativeErrorOffsetFixed) >> 10;
                eq = (uint)pixels[dst];
                er = (eq >> 8) & 0xff;
                es = (eq) & 0x00ff00ff;
                pixels[dst] = (int)(unchecked((int)0xff000000) |
                    ((long)(sg - er) * weight + (er << 8)) & 0xffffff00L |
                    (((long)(srb - es) * weight >> 8) + es) & 0x00ff00ffL);

                dst = pixelPosition + positionOffsetB;
                weight = (invHypotenuseOffsetErrorFixed + cumulativeErrorOffsetFixed) >> 10;
                eq = (uint)pixels[dst];
                er = (eq >> 8) & 0xff;
                es = (eq) & 0x00ff00ff;
                pixels[dst] = (int)(unchecked((int)0xff000000) |
                    ((long)(sg - er) * weight + (er << 8)) & 0xffffff00L |
                    (((long)(srb - es) * weight >> 8) + es) & 0x00ff00ffL);

                // A negative error keeps the minor coordinate; otherwise the position also moves
                // one pixel across. Either way the fixed-point offset is recomputed from
                // majorStep.
                if (cumulativeError < 0)
                {
                    cumulativeErrorOffsetFixed = majorStep + asymmetricErrorOffsetFixed;
                    cumulativeError += errorAdjustUp;
                    majorStep += errorAdjustUpFixed;
                }
                else
                {
                    cumulativeErrorOffsetFixed = majorStep - asymmetricErrorOffsetFixed;
                    cumulativeError += errorAdjustBiasUp;
                    majorStep += errorAdjustBiasUpFixed;
                    pixelPosition += positionOffsetB;
                }
                majorPosition++;
                pixelPosition += positionOffsetA;
            }
            while (majorPosition < majorEnd);
        }

        /// <summary>
        /// Moves one pixel toward srb (red and blue packed as 0x00RR00BB) and sg (green in the low
        /// byte) by sa/256, and sets alpha to sa + da·(255 − sa)/255. DrawWuLine calls it with
        /// source channels already scaled by pixel coverage.
        /// </summary>
        public static void AlphaBlendNormalOnPremultiplied(int[] pixels, int index, int sa, uint srb, uint sg)
        {
            uint destPixel = (uint)pixels[index];
            uint da = destPixel >> 24;
            uint dg = (destPixel >> 8) & 0xff;
            uint drb = destPixel & 0x00ff00ff;

            pixels[index] = (int)((sa + (da * (255 - sa) * 32897L >> 23)) << 24 |
                ((long)(sg - dg) * sa + (dg << 8)) & 0xffffff00L |
                (((long)(srb - drb) * sa >> 8) + drb) & 0x00ff00ffL);
        }

        /// <summary>
        /// Plots adx or ady pixels along the major axis, starting at (x1, y1) and stopping before
        /// (x2, y2), with an 8-bit fraction for the minor coordinate. Nothing is clipped, so every
        /// pixel of the line must lie in the array. Each channel becomes s +
        /// (d·saMultipliedComplement &gt;&gt; 23), so passing (255 − alpha)·32897 gives the falloff
        /// of AlphaBlend. A zero-length line draws nothing.
        /// </summary>
        public static void DrawLineAlphaBlendOnOpaque(int[] pixels, int pixelWidth, int pixelHeight, int x1, int y1, int x2, int y2, int saMultipliedComplement, int sr, int sg, int sb)
        {
            int dr, dg, db;
            int dx = x2 - x1;
            int dy = y2 - y1;
            int adx, ady, pdx, pdy, ex, ey, a, n, px, py;
            if (dy >= 0) { pdy = 256; ady = dy; } else { pdy = -256; ady = -dy; }
            if (dx >= 0) { pdx = 1; adx = dx; } else { pdx = -1; adx = -dx; }
            if (adx > ady)
            {
                // ex is the slope in 1/256 pixel per column. From (0,0) to (4,1), ex is 64 and the
                // rows run 0, 0.25, 0.5, 0.75, so all four pixels land in row 0.
                ex = (dy << 8) / adx; ey = y1 << 8;
                for (a = 0; a < adx; a++)
                {
                    py = (ey >> 8) * pixelWidth + x1;
                    int dp = pixels[py];
                    dr = (dp >> 16) & 0xFF;
                    dg = (dp >> 8) & 0xFF;
                    db = (dp) & 0xFF;
                    pixels[py] = unchecked((int)0xff000000) |
                        sr + (dr * saMultipliedComplement >> 23) << 16 |
                        sg + (dg * saMultipliedComplement >> 23) << 8 |
                        sb + (db * saMultipliedComplement >> 23);
                    x1 += pdx;
                    ey += ex;
                }
            }
            else if (ady != 0)
            {
                ex = (dx << 8) / ady;
                // '+' binds before '<<', so the whole start index is held in 8.8 fixed point. n
                // adds one row per step (pdy is ±256) plus the x slope.
                px = x1 + (y1 * pixelWidth) << 8;
                n = (pdy * pixelWidth) + ex;
                for (a = 0; a < ady; a++)
                {
                    int dp = pixels[px >> 8];
                    dr = (dp >> 16) & 0xFF;
                    dg = (dp >> 8) & 0xFF;
                    db = (dp) & 0xFF;
                    pixels[px >> 8] = unchecked((int)0xff000000) |
                        sr + (dr * saMultipliedComplement >> 23) << 16 |
                        sg + (dg * saMultipliedComplement >> 23) << 8 |
                        sb + (db * saMultipliedComplement >> 23);
                    px += n;
                }
            }
        }

        /// <summary>
        /// Draw a two-channel (Red-Blue) Wu line.
        /// </summary>
        public static void DrawWuLine(int[] pixels, int pixelWidth, int pixelHeight, short x0, short y0, short x1, short y1, int sa, int sr, int sg, int sb)
        {
            // Endpoints are kept one pixel inside the bitmap because the antialiased steps also
            // write the neighbour at x0 + increment or at y0 + 1.
            if (x0 < 1)
                x0 = 1;
            if (x0 > (pixelWidth) - 2)
                x0 = (short)((pixelWidth) - 2);
            if (y0 < 1)
                y0 = 1;
            if (y0 > (pixelHeight) - 2)
                y0 = (short)((pixelHeight) - 2);
            if (x1 < 1)
                x1 = 1;
            if (x1 > (pixelWidth) - 2)
                x1 = (short)((pixelWidth) - 2);
            if (y1 < 1)
                y1 = 1;
            if (y1 > (pixelHeight) - 2)
                y1 = (short)((pixelHeight) - 2);
            ushort gradient, intersection, previousIntersection;
            short deltaX, deltaY, swap;
            // Endpoints are ordered by y so every case steps downward; only x needs a signed
            // increment.
            if (y0 > y1)
            {
                swap = y0;
                y0 = y1;
                y1 = swap;
                swap = x0;
                x0 = x1;
                x1 = swap;
            }
            deltaX = (short)(x1 - x0);
            short increment;
            if (deltaX >= 0) increment = 1;
            else
            {
                increment = -1;
                deltaX = (short)(-deltaX);
            }
            deltaY = (short)(y1 - y0);
            // The horizontal, vertical and diagonal cases blend pixels at full strength. Each
            // steps before drawing, so the first endpoint is skipped and the last one is drawn.
            if (deltaY == 0)
            {
                while (deltaX-- != 0)
                {
                    x0 += increment;
                    pixels[y0 * pixelWidth + x0] = AlphaBlend(sa, sr, sg, sb, pixels[y0 * pixelWidth + x0]);
                }
                return;
            }
            if (deltaX == 0)
            {
                do
                {
                    y0++;
                    pixels[y0 * pixelWidth + x0] = AlphaBlend(sa, sr, sg, sb, pixels[y0 * pixelWidth + x0]);
                }
                while (--deltaY != 0);
                return;
            }
            if (deltaX == deltaY)
            {
                do
                {
                    x0 += increment;
                    y0++;
                    pixels[y0 * pixelWidth + x0] = AlphaBlend(sa, sr, sg, sb, pixels[y0 * pixelWidth + x0]);
                }
                while (--deltaY != 0);
                return;
            }
            // intersection is a 16-bit fraction of a pixel, and gradient is minor over major in
            // the same units; when the ushort sum wraps, the minor axis steps. For deltaX 1 and
            // deltaY 4, gradient is 16384 and the intersections are 16384, 32768 and 49152, so x
            // never steps and the neighbour gets 64, 128 and 192 of 255.
            intersection = 0;
            if (deltaY > deltaX)
            {
                gradient = (ushort)(((long)deltaX << 16) / deltaY);
                while (--deltaY != 0)
                {
                    previousIntersection = intersection;
                    intersection += gradient;
                    if (intersection <= previousIntersection)
                        x0 += increment;
                    y0++;
                    // The top 8 bits of the fraction split coverage: the pixel on the line gets
                    // 255 − current, its neighbour gets current, and each source channel is scaled
                    // by c/256 before blending.
                    int current = intersection >> 8;
                    int c = current ^ 0xff;
                    AlphaBlendNormalOnPremultiplied(pixels, y0 * pixelWidth + x0, sa,
                        (uint)((sr * c >> 8 << 16) + (sb * c >> 8)),
                        (uint)(sg * c >> 8));
                    c = current;
                    AlphaBlendNormalOnPremultiplied(pixels, y0 * pixelWidth + x0 + increment, sa,
                        (uint)((sr * c >> 8 << 16) + (sb * c >> 8)),
                        (uint)(sg * c >> 8));
                }
                // The loop stops one step short, so the final endpoint is blended at full strength
                // here.
                pixels[y1 * pixelWidth + x1] = AlphaBlend(sa, sr, sg, sb, pixels[y1 * pixelWidth + x1]);
                return;
            }
            gradient = (ushort)(((long)deltaY << 16) / deltaX);
            while (--deltaX != 0)
            {
                previousIntersection = intersection;
                intersection += gradient;
                if (intersection <= previousIntersection)
                    y0++;
                x0 += increment;
                int current = intersection >> 8;
                int c = current ^ 0xff;
                AlphaBlendNormalOnPremultiplied(pixels, y0 * pixelWidth + x0, sa,
                    (uint)((sr * c >> 8 << 16) + (sb * c >> 8)),
                    (uint)(sg * c >> 8));
                c = current;
                AlphaBlendNormalOnPremultiplied(pixels, (y0 + 1) * pixelWidth + x0, sa,
                    (uint)((sr * c >> 8 << 16) + (sb * c >> 8)),
                    (uint)(sg * c >> 8));
            }
            pixels[y1 * pixelWidth + x1] = AlphaBlend(sa, sr, sg, sb, pixels[y1 * pixelWidth + x1]);
        }

        /// <summary>
        /// Fills the left Width/2 columns of every row with color1 and the rest with color2, so an
        /// odd width gives the extra column to color2; Width 5 splits 2 and 3. Pixels must hold
        /// Width·Height values.
        /// </summary>
        public static void DuoFill(BitmapBase bitmap, int color1, int color2)
        {
            var pixels = bitmap.Pixels;
            int width = bitmap.Width >> 1;
            int rows = bitmap.Height;

            int w2 = width;
            if (width << 1 != bitmap.Width)
                w2++;
            int cursor = 0;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < width; c++)
                {
                    pixels[cursor] = color1;
                    cursor++;
                }
                for (int c = 0; c < w2; c++)
                {
                    pixels[cursor] = color2;
                    cursor++;
                }
            }
        }

        /// <summary>
        /// Writes plain values, not ARGB, falling from 255 at column 0; width 4 gives 255, 191,
        /// 127, 63. Width must be non-zero.
        /// </summary>
        public static void FillHorizontalGradient(int[] pixels, int width, int height)
        {
            int r, y;
            for (r = 0; r < width; r++)
            {
                int c = (width - r) * 255 / width;
                y = r;
                for (int c1 = 0; c1 < height; c1++)
                {
                    pixels[y] = c;
                    y += width;
                }
            }
        }

        /// <summary>
        /// Same falloff by row, from 255 at the top row; height must be non-zero.
        /// </summary>
        public static void FillVerticalGradient(int[] pixels, int width, int height)
        {
            int c;
            int cursor = 0;
            for (int r = 0; r < height; r++)
            {
                c = (height - r) * 255 / height;
                for (int c1 = 0; c1 < width; c1++)
                {
                    pixels[cursor] = c;
                    cursor++;
                }
            }
        }

        /// <summary>
        /// Writes 255 in the bands of borderWidth columns and borderHeight rows along each side,
        /// and 0 inside them.
        /// </summary>
        public static void FillBorderFade(int[] pixels, int width, int height, int borderWidth, int borderHeight)
        {
            int cursor = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (x < borderWidth || x >= width - borderWidth || y < borderHeight || y >= height - borderHeight)
                        pixels[cursor] = 255;
                    else
                        pixels[cursor] = 0;

                    cursor++;
                }
            }
        }

        /// <summary>
        /// Fills each top-left pixel together with its three mirror images. The value is the
        /// squared distance from the centre, scaled so the corners get 255. In a 4 by 4 mask,
        /// halfWidth is 2 and maxDistSqr is 8, so pixel (1, 0) has distSqr 1 + 4 = 5 and value 159.
        /// </summary>
        public static void FillVignetteGradient(int[] pixels, int width, int height)
        {
            int c, cursor, cursor2;
            int halfHeight = height >> 1;
            if (halfHeight << 1 < height)
                halfHeight++;
            int halfWidth = width >> 1;
            if (halfWidth << 1 < width)
                halfWidth++;
            int maxDistSqr = halfWidth * halfWidth + halfHeight * halfHeight;
            for (int y = 0; y < halfHeight; y++)
            {
                int distSqr = halfWidth * halfWidth + (halfHeight - y) * (halfHeight - y);
                int length = width;
                cursor = width * y;
                cursor2 = width * (height - 1 - y);
                for (int x = 0; x < halfWidth; x++)
                {
                    c = distSqr * 255 / maxDistSqr;
                    pixels[cursor] = c;
                    pixels[cursor2] = c;
                    // cursor + length − 1 is the column mirrored about the centre, because length
                    // shrinks by 2 while cursor advances by 1.
                    pixels[cursor + length - 1] = c;
                    pixels[cursor2 + length - 1] = c;
                    cursor++;
                    cursor2++;
                    // Steps distSqr to the next column's value: for even widths, length − 1 equals
                    // 2(halfWidth − x) − 1, the gap between consecutive squares.
                    distSqr = distSqr - length + 1;
                    length -= 2;
                }
            }
        }

        public static void Fill(BitmapBase bitmap, int color)
        {
            var pixels = bitmap.Pixels;
            int loops = pixels.Length;
            for (int i = 0; i < loops; i++)
            {
                pixels[i] = color;
            }
        }
        public static void Fill(int[] pixels, int color)
        {
            int loops = pixels.Length;
            for (int i = 0; i < loops; i++)
            {
                pixels[i] = color;
            }
        }
        public static void Fill(byte[] pixels, byte value)
        {
            int loops = pixels.Length;
            for (int i = 0; i < loops; i++)
            {
                pixels[i] = value;
            }
        }

        /// <summary>
        /// Byte-mask form of DuoFill; an odd extra column also goes to value2.
        /// </summary>
        public static void DuoFill(byte[] pixels, int width, int height, byte value1, byte value2)
        {
            int width2 = width >> 1;

            int hw = width2;
            if ((width2 << 1) != width) hw++;
            int cursor = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width2; x++)
                {
                    pixels[cursor] = value1;
                    cursor++;
                }
                for (int x = 0; x < hw; x++)
                {
                    pixels[cursor] = value2;
                    cursor++;
                }
            }
        }
    }
}
