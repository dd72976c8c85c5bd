/*
 * Tests of the helpers beneath the filters: the bilateral blur, blend modes, Clahe, anti-aliased
 * lines, resampling, mean shift and WarpGrid. Most work on int arrays of ARGB pixels, checked
 * through the low (blue) byte or with grey values built by Gray.
 */
using System;
using System.Linq;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters.Effects.Phone;
using Gallatia.Imaging.Silverlight.Utilities;
using Xunit;

namespace Gallatia.Tests
{
    // The pixel utilities that the filters rest on.
    public class UtilityTests
    {
        private static int Gray(int v)
        {
            // Builds opaque grey with v in all three colour bytes, for v from 0 to 255.
            return unchecked((int)0xff000000) | v << 16 | v << 8 | v;
        }

        [Fact]
        public void BilateralKeepsRampsAndTakesTheVerticalPassIntoTheHorizontal()
        {
            // A tall and a wide ramp keep their middle values.
            int[] tall = Enumerable.Range(0, 600).Select(y => Gray(y / 3)).ToArray(), dest = new int[600];
            BinomialBlur.Bilateral(tall, dest, 1, 600, 10, 255);
            // The ramp value at index 550 is 550 / 3 = 183, and the blur must keep it within 2 of
            // that.
            Assert.InRange((byte)dest[550], 181, 185);
            // The same data as one row 600 wide must give the same result as one column 600 high.
            BinomialBlur.Bilateral(tall, dest, 600, 1, 10, 255);
            Assert.InRange((byte)dest[550], 181, 185);

            // A white row, spread by the vertical pass, stays spread along the whole row.
            int[] line = Enumerable.Range(0, 21 * 20).Select(i => Gray(i / 20 == 10 ? 255 : 0)).ToArray(), spread = new int[line.Length];
            BinomialBlur.Bilateral(line, spread, 20, 21, 10, 255);
            Assert.True((byte)spread[11 * 20] > 0);
            // The first and last pixels of row 11 must be equal, so the horizontal pass keeps the
            // spread from the vertical pass across the whole row.
            Assert.Equal((byte)spread[11 * 20], (byte)spread[11 * 20 + 19]);
        }

        [Fact]
        public void BilateralFilterWritesEveryPixel()
        {
            var plain = new SilverlightBitmap(32, 32);
            Array.Fill(plain.Pixels, Gray(0x40));
            // A flat picture must come back unchanged.
            Assert.Equal(plain.Pixels, FilterLibraryTests.Run(new BilateralFilter(), plain).Pixels);

            // Two tones, and a pixel brighter than every sampled one.
            for (int i = 0; i < plain.Pixels.Length; i++)
                plain.Pixels[i] = Gray(i % 32 < 16 ? 0x40 : 0x80);
            plain.Pixels[3 * 32 + 3] = Gray(0xf0);
            // The bright pixel has no neighbours of its tone; its result must still be at least
            // the darker tone of 0x40.
            Assert.True((byte)FilterLibraryTests.Run(new BilateralFilter { Amount = 1 }, plain).Pixels[3 * 32 + 3] >= 0x40);
        }

        [Fact]
        public void OverlayAndHueBlendsMixWithTheTopAlpha()
        {
            int[] bottom = { Gray(0x40) };
            BlendHelper.BlendOverlayNOTWORKINGPREMUL(new[] { Gray(0xc0) }, bottom);
            // For a base below mid grey, overlay gives 2 x 0x40 x 0xc0 / 255, about 96, which is
            // 0x60.
            Assert.Equal(Gray(0x60), bottom[0]);

            // Premultiplied red at half alpha over pink.
            bottom = new[] { unchecked((int)0xffff8080) };
            BlendHelper.BlendHueSuperSlowNOTWORKINGPREMUL(new[] { unchecked((int)0x80800000) }, bottom);
            Assert.Equal(0xffff7f7fu, (uint)bottom[0]);
        }

        [Fact]
        public void ClaheLeavesAFlatBlockAsItIs()
        {
            int[] pixels = Enumerable.Repeat(Gray(0x80), 16 * 16).ToArray();

            // Sixteen by sixteen pixels of one grey value, with 4 and 255 as the other arguments.
            new Clahe().Filter(pixels, 16, 16, 4, 255, null);

            Assert.All(pixels, p => Assert.Equal(Gray(0x80), p));
        }

        [Fact]
        public void AnAntialiasedLineClippedToAPointDrawsNothing()
        {
            int[] pixels = Enumerable.Repeat(Gray(0xff), 10 * 10).ToArray();

            // The line from (-5, -5) to (-3, -7) lies wholly outside the 10 by 10 picture, so no
            // pixel may change.
            DrawingHelper.AALine(pixels, 10, 10, -5, -5, -3, -7, 255, 0, 0);

            Assert.All(pixels, p => Assert.Equal(Gray(0xff), p));
        }

        [Fact]
        public void ResampleWithTheIdentityTableCopiesTheLine()
        {
            int[] source = { Gray(10), Gray(20), Gray(30), Gray(40) }, dest = new int[4];

            // The table gives five bounds, 0 to 4, one more than the number of pixels, so each
            // destination pixel i covers exactly source pixel i.
            ImageMath.Resample(source, dest, 4, 0, 1, new float[] { 0, 1, 2, 3, 4 });

            Assert.Equal(source, dest);
        }

        [Fact]
        public void MeanShiftKeepsSaturatedColours()
        {
            int[] pixels = Enumerable.Repeat(unchecked((int)0xffff00ff), 8 * 8).ToArray();

            new MeanShift(8, 8).Filter(pixels, 8, 8, 2, 10, null);

            Assert.All(pixels, p => Assert.Equal(0xffff00ffu, (uint)p));
        }

        [Fact]
        public void WarpGridRemovesItsFirstRowAndColumn()
        {
            var grid = new WarpGrid(3, 3, 3, 3);
            grid.RemoveRow(0);
            // Each row of the 3 by 3 grid holds its row number as y, so removing row 0 leaves
            // three 1s and three 2s.
            Assert.Equal(new float[] { 1, 1, 1, 2, 2, 2 }, grid.yGrid);

            grid = new WarpGrid(3, 3, 3, 3);
            grid.RemoveCol(0);
            // Removing column 0 leaves x values 1 and 2 in each of the three rows.
            Assert.Equal(new float[] { 1, 2, 1, 2, 1, 2 }, grid.xGrid);
        }
    }
}
