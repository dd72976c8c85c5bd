/*
 * Median filter over a square window of side 2·radius+1, computed one column at a time with
 * two-level histograms. A 16-bin coarse histogram per channel finds the median's range, and a
 * 256-bin fine histogram finds the exact value. For each column the histograms are built for the
 * window at the top row and slid down one row per output pixel. They are emptied again before the
 * next column. Pixels outside the image repeat the nearest edge pixel, and the histograms are
 * static, so all calls share them.
 */
using System;
using System.Windows;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class Median
    {
        /// <summary>
        /// Both tables interleave channels at index bin·4 + channel: channel 0 is red, 1 green and
        /// 2 blue, with slot 3 unused. coarse has 16 bins per channel (value &gt;&gt; 4), and fine
        /// has 256 (the value itself).
        /// </summary>
        static int[] coarse = new int[64];
        static int[] fine = new int[1024];

        /// <summary>
        /// Writes the median red, green and blue of each window into dest as opaque pixels and
        /// returns dest, also when cancelled. source and dest must hold width·height pixels.
        /// </summary>
        public static int[] ApplyAllChannels(int[] source, int[] dest, int width, int height, int radius, ProgressHandler progressCallback)
        {
            // Cleared on entry because a cancelled run returns with the histograms still filled.
            Array.Clear(coarse, 0, coarse.Length);
            Array.Clear(fine, 0, fine.Length);

            int index = 0;
            int radiusAxisLength = (radius << 1) + 1;
            // Half the window count, rounded down; the median is the first value whose cumulative
            // count exceeds it. For radius 1 the window has 9 pixels, radiusHalf is 4 and the
            // median is the fifth smallest value.
            int radiusHalf = (radiusAxisLength * radiusAxisLength) >> 1;
            int total = 0;

            for (int x = 0; x < width; x++)
            {
                // Checked every 4 columns; a true return ends the filter early.
                if (progressCallback != null && x % 4 == 0 && progressCallback(null, x * 100 / width, null))
                    return dest;

                index = x;
                // Builds the window for row 0 of column x. Each window column, clamped to the
                // image, adds radius copies of its row-0 pixel for the rows above the top, then
                // rows 0 through radius. The image must be taller than radius.
                for (int i = x - radius; i <= x + radius; i++)
                {
                    int i1;

                    if (i < 0)
                        i1 = 0;
                    else if (i >= width)
                        i1 = width - 1;
                    else
                        i1 = i;

                    int pixel = source[i1];

                    int redVal = (pixel >> 16) & 0xff;
                    int greenVal = (pixel >> 8) & 0xff;
                    int blueVal = pixel & 0xff;

                    // These are table indices, not channel values: the coarse bin or fine value
                    // times 4, plus the channel offset.
                    int red = redVal >> 4 << 2;
                    int green = (greenVal >> 4 << 2) + 1;
                    int blue = (blueVal >> 4 << 2) + 2;

                    coarse[red] += radius;
                    coarse[green] += radius;
                    coarse[blue] += radius;

                    red = redVal << 2;
                    green = (greenVal << 2) + 1;
                    blue = (blueVal << 2) + 2;

                    fine[red] += radius;
                    fine[green] += radius;
                    fine[blue] += radius;

                    total += radius;

                    for (int o = 0; o <= radius; o++)
                    {
                        pixel = source[i1];

                        redVal = (pixel >> 16) & 0xff;
                        greenVal = (pixel >> 8) & 0xff;
                        blueVal = pixel & 0xff;

                        red = redVal >> 4 << 2;
                        green = (greenVal >> 4 << 2) + 1;
                        blue = (blueVal >> 4 << 2) + 2;

                        coarse[red]++;
                        coarse[green]++;
                        coarse[blue]++;

                        red = redVal << 2;
                        green = (greenVal << 2) + 1;
                        blue = (blueVal << 2) + 2;

                        fine[red]++;
                        fine[green]++;
                        fine[blue]++;

                        total++;

                        i1 += width;
                    }
                }

                for (int y = 0; y < height; y++)
                {
                    int r = 0;
                    int ri = -4;
                    // Coarse search: ri walks red's coarse entries in steps of 4 until the running
                    // count passes radiusHalf, then that bin's count is taken back off.
                    while (r <= radiusHalf)
                    {
                        ri += 4;
                        r += coarse[ri];
                    }

                    r -= coarse[ri];
                    // ri << 4 is the fine index of the first value in that coarse bin, and
                    // subtracting 4 lets the first step land on it. Example: nine red values of
                    // 200 with radius 1 stop at coarse index 48 (bin 12) and start the fine walk
                    // at 768 (value 192). The walk stops at 800, giving 800 >> 2 = 200.
                    int rf = (ri << 4) - 4;

                    while (r <= radiusHalf)
                    {
                        rf += 4;
                        r += fine[rf];
                    }
                    int rResult = rf >> 2;

                    r = 0;
                    int gi = -3;
                    while (r <= radiusHalf)
                    {
                        gi += 4;
                        r += coarse[gi];
                    }
                    r -= coarse[gi];
                    // Green and blue repeat the search at offsets 1 and 2. Removing the offset
                    // before the shift and adding it back keeps the fine index on that channel's
                    // slots.
                    int gf = ((gi - 1) << 4) - 4 + 1;
                    while (r <= radiusHalf)
                    {
                        gf += 4;
                        r += fine[gf];
                    }
                    int gResult = gf >> 2;

                    r = 0;
                    int bi = -2;
                    while (r <= radiusHalf)
                    {
                        bi += 4;
                        r += coarse[bi];
                    }
                    r -= coarse[bi];
                    int bf = ((bi - 2) << 4) - 4 + 2;
                    while (r <= radiusHalf)
                    {
                        bf += 4;
                        r += fine[bf];
                    }
                    int bResult = bf >> 2;

                    dest[index] = unchecked((int)0xff000000) | rResult << 16 | gResult << 8 | bResult;

                    // Slides the window one row down. The row radius above y (clamped to 0) leaves
                    // and the row radius + 1 below (clamped to the last row) enters, across the
                    // same clamped columns.
                    int k = y - radius;

                    if (k < 0)
                        k = 0;

                    k *= width;

                    int u = y + radius + 1;
                    if (u >= height)
                        u = height - 1;

                    u *= width;

                    for (int o = x - radius; o <= x + radius; o++)
                    {
                        int o1;
                        if (o < 0)
                            o1 = 0;
                        else if (o >= width)
                            o1 = width - 1;
                        else
                            o1 = o;

                        int pixel = source[o1 + k];

                        int redVal = (pixel >> 16) & 0xff;
                        int greenVal = (pixel >> 8) & 0xff;
                        int blueVal = pixel & 0xff;

                        int red = redVal >> 4 << 2;
                        int green = (greenVal >> 4 << 2) + 1;
                        int blue = (blueVal >> 4 << 2) + 2;

                        coarse[red]--;
                        coarse[green]--;
                        coarse[blue]--;

                        red = redVal << 2;
                        green = (greenVal << 2) + 1;
                        blue = (blueVal << 2) + 2;

                        fine[red]--;
                        fine[green]--;
                        fine[blue]--;

                        pixel = source[o1 + u];

                        redVal = (pixel >> 16) & 0xff;
                        greenVal = (pixel >> 8) & 0xff;
                        blueVal = pixel & 0xff;

                        red = redVal >> 4 << 2;
                        green = (greenVal >> 4 << 2) + 1;
                        blue = (blueVal >> 4 << 2) + 2;

                        coarse[red]++;
                        coarse[green]++;
                        coarse[blue]++;

                        red = redVal << 2;
                        green = (greenVal << 2) + 1;
                        blue = (blueVal << 2) + 2;

                        fine[red]++;
                        fine[green]++;
                        fine[blue]++;
                    }

                    index += width;
                }

                // Empties the histograms for the next column. After the last row, the window holds
                // rows height − radius through height − 2 once and the last row radius + 2 times.
                // Removing radius + 1 copies of the last row, then that row again and each row up
                // to height − radius, brings every count back to zero.
                for (int z = x - radius; z <= x + radius; z++)
                {
                    int i;
                    if (z < 0)
                        i = 0;
                    else if (z >= width)
                        i = width - 1;
                    else
                        i = z;

                    i += (height - 1) * width;

                    int pixel = source[i];

                    int redVal = (pixel >> 16) & 0xff;
                    int greenVal = (pixel >> 8) & 0xff;
                    int blueVal = pixel & 0xff;

                    int red = redVal >> 4 << 2;
                    int green = (greenVal >> 4 << 2) + 1;
                    int blue = (blueVal >> 4 << 2) + 2;

                    coarse[red] -= radius + 1;
                    coarse[green] -= radius + 1;
                    coarse[blue] -= radius + 1;

                    red = redVal << 2;
                    green = (greenVal << 2) + 1;
                    blue = (blueVal << 2) + 2;

                    fine[red] -= radius + 1;
                    fine[green] -= radius + 1;
                    fine[blue] -= radius + 1;

                    total -= radius + 1;

                    for (int k = 0; k < radius; k++)
                    {
                        pixel = source[i];

                        redVal = (pixel >> 16) & 0xff;
                        greenVal = (pixel >> 8) & 0xff;
                        blueVal = pixel & 0xff;

                        red = redVal >> 4 << 2;
                        green = (greenVal >> 4 << 2) + 1;
                        blue = (blueVal >> 4 << 2) + 2;

                        coarse[red]--;
                        coarse[green]--;
                        coarse[blue]--;

                        red = redVal << 2;
                        green = (greenVal << 2) + 1;
                        blue = (blueVal << 2) + 2;

                        fine[red]--;
                        fine[green]--;
                        fine[blue]--;

                        total--;

                        i -= width;
                    }
                }
            }

            // Final 100 percent report, sent only after a complete run.
            if (progressCallback != null)
                progressCallback(null, 100, null);

            return dest;
        }

        /// <summary>
        /// Writes the median of each source value's low byte to dest as a bare 0–255 value rather
        /// than a pixel. It uses only the channel-2 slots of the shared tables, with the same
        /// window, sliding and clearing steps as ApplyAllChannels. Returns true if cancelled and
        /// false when finished.
        /// </summary>
        public static bool ApplySingleChannel(int[] source, int[] dest, int width, int height, int radius, ProgressHandler progressCallback)
        {
            Array.Clear(coarse, 0, coarse.Length);
            Array.Clear(fine, 0, fine.Length);

            int index = 0;
            int radiusAxisLength = (radius << 1) + 1;
            int radiusHalf = (radiusAxisLength * radiusAxisLength) >> 1;
            int total = 0;

            for (int x = 0; x < width; x++)
            {
                if (progressCallback != null && x % 4 == 0 && progressCallback(null, x * 100 / width, null))
                    return true;

                index = x;
                for (int i = x - radius; i <= x + radius; i++)
                {
                    int i1;

                    if (i < 0)
                        i1 = 0;
                    else if (i >= width)
                        i1 = width - 1;
                    else
                        i1 = i;

                    int pixel = source[i1];


                    int redVal = pixel & 0xff;
                    int blueVal = redVal & 0xff;

                    // The value is filed under blue's slots: coarse entry (value >> 4)·4 + 2 and
                    // fine entry value·4 + 2.
                    int blue = (blueVal >> 4 << 2) + 2;
                    int red = (redVal << 2) + 2;

                    coarse[blue] += radius;

                    fine[red] += radius;

                    total += radius;

                    for (int o = 0; o <= radius; o++)
                    {
                        pixel = source[i1];

                        redVal = pixel & 0xff;
                        blueVal = redVal & 0xff;

                        blue = (blueVal >> 4 << 2) + 2;
                        red = (redVal << 2) + 2;

                        coarse[blue]++;

                        fine[red]++;

                        total++;

                        i1 += width;
                    }
                }
                for (int y = 0; y < height; y++)
                {
                    int r = 0;
                    int ri = -2;
                    while (r <= radiusHalf)
                    {
                        ri += 4;
                        r += coarse[ri];
                    }

                    r -= coarse[ri];
                    // Same coarse-to-fine search as the blue channel above: ri steps through
                    // entries 2, 6, 10 and onward, and rf starts just before the first fine entry
                    // of the chosen bin.
                    int rf = ((ri - 2) << 4) - 4 + 2;

                    while (r <= radiusHalf)
                    {
                        rf += 4;
                        r += fine[rf];
                    }
                    int rResult = rf >> 2;

                    dest[index] = rResult;

                    int k = y - radius;

                    if (k < 0)
                        k = 0;

                    k *= width;

                    int u = y + radius + 1;
                    if (u >= height)
                        u = height - 1;

                    u *= width;

                    for (int o = x - radius; o <= x + radius; o++)
                    {
                        int o1;
                        if (o < 0)
                            o1 = 0;
                        else if (o >= width)
                            o1 = width - 1;
                        else
                            o1 = o;

                        int pixel = source[o1 + k];

                        int redVal = pixel & 0xff;
                        int blueVal = redVal & 0xff;

                        int blue = (blueVal >> 4 << 2) + 2;
                        int red = (redVal << 2) + 2;

                        coarse[blue]--;

                        fine[red]--;

                        pixel = source[o1 + u];

                        redVal = pixel & 0xff;
                        blueVal = redVal & 0xff;

                        blue = (blueVal >> 4 << 2) + 2;
                        red = (redVal << 2) + 2;

                        coarse[blue]++;

                        fine[red]++;

                    }

                    index += width;
                }

                for (int z = x - radius; z <= x + radius; z++)
                {
                    int i;
                    if (z < 0)
                        i = 0;
                    else if (z >= width)
                        i = width - 1;
                    else
                        i = z;

                    i += (height - 1) * width;

                    int pixel = source[i];

                    int redVal = pixel & 0xff;
                    int blueVal = redVal & 0xff;

                    int blue = (blueVal >> 4 << 2) + 2;
                    int red = (redVal << 2) + 2;

                    coarse[blue] -= radius + 1;

                    fine[red] -= radius + 1;

                    total -= radius + 1;

                    for (int k = 0; k < radius; k++)
                    {
                        pixel = source[i];

                        redVal = pixel & 0xff;
                        blueVal = redVal & 0xff;

                        blue = (blueVal >> 4 << 2) + 2;
                        red = (redVal << 2) + 2;

                        coarse[blue]--;

                        fine[red]--;

                        total--;

                        i -= width;
                    }
                }
            }

            if (progressCallback != null)
                progressCallback(null, 100, null);

            return false;
        }
    }
}
