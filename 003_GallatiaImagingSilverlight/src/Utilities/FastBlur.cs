/*
 * Blurs packed pixel arrays in place with a two-pass stack blur. Each row is first blurred
 * horizontally into a scratch array, and then each column of that array is blurred vertically back
 * into the source. Every output is a triangle-weighted average over 2·radius+1 neighbours. That
 * average is kept current as the window slides by a circular stack plus running "in" and "out"
 * sums, so the cost per pixel does not grow with the radius. BlurSingle treats the low byte as one
 * channel and writes bare 0–255 values. Blur handles red, green and blue and writes opaque pixels.
 * Pixels beyond an edge repeat the edge pixel.
 */
namespace Gallatia.Imaging.Silverlight.Utilities
{
    public class FastBlur
    {
        private static int min(int a, int b)
        {
            if (a < b)
            {
                return a;
            }
            return b;
        }

        /// <summary>
        /// Blurs only the low byte of each entry and overwrites pix with plain 0–255 values, so any
        /// colour packing is lost. A radius below 1 leaves pix untouched, and pix must hold at
        /// least w*h entries.
        /// </summary>
        public static void BlurSingle(int[] pix, int w, int h, int radius)
        {
            if (radius < 1)
            {
                return;
            }

            int wm = w - 1;
            int hm = h - 1;
            int wh = w * h;
            int div = radius + radius + 1;
            int[] r = new int[wh];
            int rsum, x, y, i, p, yp, yi, yw;
            // Cache of clamped indices for the incoming sample. It is filled while processing the
            // first row and reused by every later row, then refilled (already multiplied by w)
            // while processing the first column. It is sized to the larger dimension so both
            // passes fit.
            int[] vMIN = new int[w > h ? w : h];

            // The triangle weights radius+1−|i| sum to (radius+1)², which is what divsum becomes,
            // so dv[s] is s divided by that total. The 256·divsum entries cover the largest
            // weighted sum, 255·divsum. Example: radius 1 gives weights 1,2,1 and divsum 4, so a
            // run of 100s gives rsum 400 and dv[400] = 100.
            int divsum = (div + 1) >> 1;
            divsum *= divsum;
            int[] dv = new int[256 * divsum];
            for (i = 0; i < 256 * divsum; i++)
            {
                dv[i] = (i / divsum);
            }

            yw = yi = 0;

            // Circular buffer of the div samples currently in the window. stackpointer marks the
            // centre sample, and the slot radius places behind it holds the oldest sample, which
            // the incoming one overwrites.
            int[] stack = new int[div];
            int stackpointer;
            int stackstart;
            int rbs;
            int r1 = radius + 1;
            int routsum, rinsum;
            for (y = 0; y < h; y++)
            {
                rsum = routsum = rinsum = 0;
                // Primes the window for the row's first pixel: offsets at or left of 0 all read
                // the row's first pixel, and offsets to the right are clamped to the last column.
                // routsum collects the centre and left half, and rinsum the right half.
                for (i = -radius; i <= radius; i++)
                {
                    p = pix[yi + min(wm, i > 0 ? i : 0)];
                    int sir = p & 0xff;
                    stack[i + radius] = sir;
                    rbs = r1 - System.Math.Abs(i);
                    rsum += sir * rbs;
                    if (i > 0)
                    {
                        rinsum += sir;
                    }
                    else
                    {
                        routsum += sir;
                    }
                }
                stackpointer = radius;

                for (x = 0; x < w; x++)
                {
                    // Each step first subtracts routsum, so every left-side sample loses one
                    // weight unit. The oldest sample then leaves routsum and its slot takes the
                    // incoming pixel, which joins rinsum. Adding rinsum raises every right-side
                    // weight by one. Finally the sample that becomes the centre moves from rinsum
                    // to routsum.
                    r[yi] = dv[rsum];

                    rsum -= routsum;

                    stackstart = stackpointer - radius + div;
                    int sir = stack[stackstart % div];

                    routsum -= sir;

                    if (y == 0)
                    {
                        vMIN[x] = min(x + radius + 1, wm);
                    }
                    // yw is the start of the current row, so the incoming pixel lies radius+1
                    // columns to the right, clamped to the last column.
                    p = pix[yw + vMIN[x]];

                    sir = p & 0xff;
                    stack[stackstart % div] = sir;

                    rinsum += sir;

                    rsum += rinsum;

                    stackpointer = (stackpointer + 1) % div;
                    sir = stack[(stackpointer) % div];

                    routsum += sir;

                    rinsum -= sir;

                    yi++;
                }
                yw += w;
            }
            for (x = 0; x < w; x++)
            {
                rsum = routsum = rinsum = 0;

                // Column priming mirrors the row case. yp starts radius rows above the top and
                // reads row 0 while it is negative. It stops advancing once i reaches hm, so the
                // bottom row repeats when the image is shorter than the window.
                yp = -radius * w;
                for (i = -radius; i <= radius; i++)
                {
                    yi = (yp > 0 ? yp : 0) + x;
                    int sir = r[yi];
                    stack[i + radius] = sir;

                    rbs = r1 - System.Math.Abs(i);

                    rsum += r[yi] * rbs;
                    if (i > 0)
                    {
                        rinsum += sir;
                    }
                    else
                    {
                        routsum += sir;
                    }
                    if (i < hm)
                    {
                        yp += w;
                    }
                }
                yi = x;
                stackpointer = radius;
                for (y = 0; y < h; y++)
                {
                    // Same sliding update as the horizontal pass, stepping yi down one row (w
                    // entries) at a time and reading the value radius+1 rows below from the
                    // scratch array r.
                    pix[yi] = dv[rsum];
                    rsum -= routsum;

                    stackstart = stackpointer - radius + div;

                    int sir = stack[stackstart % div];

                    routsum -= sir;

                    if (x == 0)
                    {
                        vMIN[y] = min(y + r1, hm) * w;
                    }
                    p = x + vMIN[y];

                    sir = r[p];

                    stack[stackstart % div] = sir;

                    rinsum += sir;

                    rsum += rinsum;

                    stackpointer = (stackpointer + 1) % div;

                    sir = stack[stackpointer];

                    routsum += sir;

                    rinsum -= sir;

                    yi += w;
                }
            }
        }


        /// <summary>
        /// Blurs the red, green and blue bytes independently through three scratch planes and
        /// writes every result back as a fully opaque pixel; the source alpha byte is ignored. A
        /// radius below 1 leaves pix untouched.
        /// </summary>
        public static void Blur(int[] pix, int w, int h, int radius)
        {
            if (radius < 1)
            {
                return;
            }

            int wh = w * h;
            int[] r = new int[wh];
            int[] g = new int[wh];
            int[] b = new int[wh];

            int rsum, gsum, bsum, x, y, i, p, yp, yi, yw;
            int[] vMIN = new int[w > h ? w : h];

            int divsum = (radius + radius + 1 + 1) >> 1;
            divsum *= divsum;
            int[] dv = new int[256 * divsum];

            for (i = 0; i < 256 * divsum; i++)
            {
                dv[i] = (i / divsum);
            }

            yw = yi = 0;

            int wm = w - 1;
            int hm = h - 1;
            int div = radius + radius + 1;
            // One three-entry array per window slot holding that sample's red, green and blue. sir
            // is a reference into the current slot, so writing through it updates the stack.
            int[][] stack = new int[div][];
            for (int j = 0; j < div; j++)
            {
                stack[j] = new int[3];
            }
            int stackpointer;
            int[] sir;
            int v1 = radius + 1;
            int rbs;
            int stackstart;
            int routsum, goutsum, boutsum, rinsum, ginsum, binsum;

            for (y = 0; y < h; y++)
            {
                gsum = bsum = rsum = 0;
                ginsum = binsum = rinsum = 0;
                goutsum = boutsum = routsum = 0;
                for (i = -radius; i <= radius; i++)
                {
                    p = pix[yi + min(wm, i > 0 ? i : 0)];

                    sir = stack[i + radius];

                    sir[0] = (p & 0xff0000) >> 16;
                    sir[1] = (p & 0x00ff00) >> 8;
                    sir[2] = p & 0x0000ff;

                    rbs = v1 - System.Math.Abs(i);

                    rsum += sir[0] * rbs;
                    gsum += sir[1] * rbs;
                    bsum += sir[2] * rbs;
                    if (i > 0)
                    {
                        rinsum += sir[0];
                        ginsum += sir[1];
                        binsum += sir[2];
                    }
                    else
                    {
                        routsum += sir[0];
                        goutsum += sir[1];
                        boutsum += sir[2];
                    }
                }
                stackpointer = radius;
                for (x = 0; x < w; x++)
                {
                    r[yi] = dv[rsum];
                    g[yi] = dv[gsum];
                    b[yi] = dv[bsum];

                    rsum -= routsum;
                    gsum -= goutsum;
                    bsum -= boutsum;

                    stackstart = stackpointer - radius + div;
                    sir = stack[stackstart % div];

                    routsum -= sir[0];
                    goutsum -= sir[1];
                    boutsum -= sir[2];

                    if (y == 0)
                    {
                        vMIN[x] = min(x + radius + 1, wm);
                    }
                    p = pix[yw + vMIN[x]];

                    sir[0] = (p & 0xff0000) >> 16;
                    sir[1] = (p & 0x00ff00) >> 8;
                    sir[2] = p & 0x0000ff;

                    rinsum += sir[0];
                    ginsum += sir[1];
                    binsum += sir[2];

                    rsum += rinsum;
                    gsum += ginsum;
                    bsum += binsum;

                    stackpointer = (stackpointer + 1) % div;
                    sir = stack[(stackpointer) % div];

                    routsum += sir[0];
                    goutsum += sir[1];
                    boutsum += sir[2];

                    rinsum -= sir[0];
                    ginsum -= sir[1];
                    binsum -= sir[2];

                    yi++;
                }
                yw += w;
            }
            for (x = 0; x < w; x++)
            {
                gsum = bsum = rsum = 0;
                ginsum = binsum = rinsum = 0;
                goutsum = boutsum = routsum = 0;
                yp = -radius * w;
                for (i = -radius; i <= radius; i++)
                {
                    yi = (yp > 0 ? yp : 0) + x;

                    sir = stack[i + radius];

                    sir[0] = r[yi];
                    sir[1] = g[yi];
                    sir[2] = b[yi];

                    rbs = v1 - System.Math.Abs(i);

                    rsum += r[yi] * rbs;
                    gsum += g[yi] * rbs;
                    bsum += b[yi] * rbs;

                    if (i > 0)
                    {
                        rinsum += sir[0];
                        ginsum += sir[1];
                        binsum += sir[2];
                    }
                    else
                    {
                        routsum += sir[0];
                        goutsum += sir[1];
                        boutsum += sir[2];
                    }

                    if (i < hm)
                    {
                        yp += w;
                    }
                }
                yi = x;
                stackpointer = radius;
                for (y = 0; y < h; y++)
                {
                    // The three averaged channels are reassembled with alpha forced to 0xff, and
                    // the cast turns the unsigned combination back into a signed packed int.
                    pix[yi] = (int)(0xff000000 | ((dv[rsum]) << 16) | ((dv[gsum]) << 8) | (dv[bsum]));

                    rsum -= routsum;
                    gsum -= goutsum;
                    bsum -= boutsum;

                    stackstart = stackpointer - radius + div;
                    sir = stack[stackstart % div];

                    routsum -= sir[0];
                    goutsum -= sir[1];
                    boutsum -= sir[2];

                    if (x == 0)
                    {
                        vMIN[y] = min(y + v1, hm) * w;
                    }
                    p = x + vMIN[y];

                    sir[0] = r[p];
                    sir[1] = g[p];
                    sir[2] = b[p];

                    rinsum += sir[0];
                    ginsum += sir[1];
                    binsum += sir[2];

                    rsum += rinsum;
                    gsum += ginsum;
                    bsum += binsum;

                    stackpointer = (stackpointer + 1) % div;
                    sir = stack[stackpointer];

                    routsum += sir[0];
                    goutsum += sir[1];
                    boutsum += sir[2];

                    rinsum -= sir[0];
                    ginsum -= sir[1];
                    binsum -= sir[2];

                    yi += w;
                }
            }
        }
    }
}
