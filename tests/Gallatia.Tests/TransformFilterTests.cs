/*
 * Tests of the flip, rotate, crop, resize, canvas, tone, edge, emboss and blur filters, each
 * applied with Apply to small bitmaps of known pixels. Numbered gives a bitmap whose blue byte
 * holds the pixel index, so a pixel's blue byte after a filter tells which source pixel it came
 * from. Make builds a bitmap from literal ARGB values, and Colors reads the result back as
 * unsigned values for comparison.
 */
using System;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters.Effects;
using Gallatia.Imaging.Silverlight.Filters.Transform;
using Xunit;

namespace Gallatia.Tests
{
    public class TransformFilterTests
    {
        // Opaque pixels whose blue channel is their index.
        private static SilverlightBitmap Numbered(int width, int height)
        {
            var bitmap = new SilverlightBitmap(width, height);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                bitmap.Pixels[i] = unchecked((int)0xff000000) | i;
            }
            return bitmap;
        }

        private static SilverlightBitmap Make(int width, params uint[] pixels)
        {
            // The height is the pixel count divided by the width, so the number of pixels passed
            // must be a multiple of the width.
            var bitmap = new SilverlightBitmap(width, pixels.Length / width);
            for (int i = 0; i < pixels.Length; i++)
            {
                bitmap.Pixels[i] = (int)pixels[i];
            }
            return bitmap;
        }

        private static uint[] Colors(IBitmap bitmap)
        {
            return Array.ConvertAll(bitmap.Pixels, p => (uint)p);
        }

        [Theory]
        [InlineData(typeof(FlipHorizontalFilter), 4, 3, 3, 8)]
        [InlineData(typeof(FlipVerticalFilter), 4, 3, 8, 3)]
        [InlineData(typeof(Rotate180Filter), 4, 3, 11, 0)]
        [InlineData(typeof(RotateLeft90Filter), 3, 4, 3, 8)]
        [InlineData(typeof(RotateRight90Filter), 3, 4, 8, 3)]
        public void FlipsAndRotationsMovePixels(Type type, int width, int height, int topLeft, int bottomRight)
        {
            // Each case starts from a 4 by 3 picture numbered 0 to 11; for example, RotateLeft90
            // gives a 3 by 4 result with source pixel 3 (top right) at its top left and 8 (bottom
            // left) at its bottom right.
            var filter = (IFilter)Activator.CreateInstance(type);

            var result = filter.Apply(Numbered(4, 3), null);

            // Only the two 90 degree rotations give a width other than 4, and only they may report
            // a change of dimensions.
            Assert.Equal(width != 4, filter.ChangesImageDimensions);
            Assert.Equal(width, result.Width);
            Assert.Equal(height, result.Height);
            Assert.Equal(topLeft, result.Pixels[0] & 0xff);
            Assert.Equal(bottomRight, result.Pixels[width * height - 1] & 0xff);
        }

        [Fact]
        public void CropTakesTheRectangle()
        {
            var filter = new CropToSelectionFilter { Left = 1, Top = 1, Width = 2, Height = 2 };

            var result = filter.Apply(Numbered(4, 3), null);

            Assert.Equal(2, result.Width);
            // Left 1, Top 1 on a 4-wide picture starts at index 5, so the 2 by 2 block is 5, 6 and
            // then 9, 10.
            Assert.Equal(new[] { 5, 6, 9, 10 }, Array.ConvertAll(result.Pixels, p => p & 0xff));
        }

        [Fact]
        public void ResizeAveragesWhenShrinkingAndInterpolatesWhenEnlarging()
        {
            // Shrinking 4 by 2 to 2 by 1 averages each 2 by 2 block: (0 + 10 + 40 + 50) / 4 = 25
            // (0x19) and (20 + 30 + 60 + 70) / 4 = 45 (0x2d).
            var shrunk = new ResizeFilter { Width = 2, Height = 1 }.Apply(Make(4, 0xff000000, 0xff00000a, 0xff000014, 0xff00001e, 0xff000028, 0xff000032, 0xff00003c, 0xff000046), null);
            // Enlarging blue values 0 and 100 to four pixels keeps both ends and places 25 (0x19)
            // and 75 (0x4b) between them.
            var enlarged = new ResizeFilter { Width = 4, Height = 1 }.Apply(Make(2, 0xff000000, 0xff000064), null);

            Assert.Equal(2, shrunk.Width);
            Assert.Equal(1, shrunk.Height);
            Assert.Equal(new uint[] { 0xff000019, 0xff00002d }, Colors(shrunk));
            Assert.Equal(new uint[] { 0xff000000, 0xff000019, 0xff00004b, 0xff000064 }, Colors(enlarged));
        }

        [Fact]
        public void CanvasSizeCentersTheImageOnWhite()
        {
            // The 2 by 2 picture goes into column 1 of the 4 wide canvas; the one spare row of the
            // height of 3 ends up below it, and white fills the rest.
            var result = new CanvasSizeFilter { Width = 4, Height = 3 }.Apply(Numbered(2, 2), null);

            Assert.Equal(new uint[]
            {
                0xffffffff, 0xff000000, 0xff000001, 0xffffffff,
                0xffffffff, 0xff000002, 0xff000003, 0xffffffff,
                0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
            }, Colors(result));
        }

        [Fact]
        public void MonochromeGivesLuminanceAndKeepsAlpha()
        {
            var result = new MonochromeFilter().Apply(Make(3, 0xffffffff, 0x80800000, 0xff00ff00), null);

            // Alpha is kept as it is; the expected values match about 0.21 of red (0x80 gives
            // 0x1b) and about 0.72 of green (0xff gives 0xb6), with white staying white.
            Assert.Equal(new uint[] { 0xffffffff, 0x801b1b1b, 0xffb6b6b6 }, Colors(result));
        }

        private static SilverlightBitmap Step()
        {
            return Make(4,
                0xff000000, 0xff000000, 0xffffffff, 0xffffffff,
                0xff000000, 0xff000000, 0xffffffff, 0xffffffff,
                0xff000000, 0xff000000, 0xffffffff, 0xffffffff);
        }

        [Fact]
        public void EdgeIsWhiteAtAStep()
        {
            var result = new EdgeFilter().Apply(Step(), null);

            // Only the middle row is checked, which holds the two columns either side of the black
            // to white step.
            Assert.Equal(new uint[] { 0xff000000, 0xffffffff, 0xffffffff, 0xff000000 }, Colors(result)[4..8]);
        }

        [Fact]
        public void EmbossLightsARiseAndLeavesFlatGrey()
        {
            var result = new EmbossFilter().Apply(Step(), null);

            // Flat areas become mid grey 0x80, and the columns at the step become white.
            Assert.Equal(new uint[] { 0xff808080, 0xffffffff, 0xffffffff, 0xff808080 }, Colors(result)[4..8]);
        }

        [Theory]
        [InlineData(0, 11, 7)]
        [InlineData(90, 7, 11)]
        public void DirectionalBlurSpreadsAlongTheAngle(double angle, int along, int across)
        {
            var bitmap = new SilverlightBitmap(5, 5);
            for (int i = 0; i < 25; i++)
            {
                // -1 is opaque white, so only the centre pixel (index 12) of the 5 by 5 black
                // picture is lit.
                bitmap.Pixels[i] = i == 12 ? -1 : unchecked((int)0xff000000);
            }

            var result = new DirectionalBlurFilter { Angle = angle, Length = 2 }.Apply(bitmap, null);

            // At angle 0, pixel 11, to the left of the centre, gets a third of the white (0x55),
            // while pixel 7, above it, stays black; at 90 degrees the two swap.
            Assert.Equal(0xff555555, (uint)result.Pixels[along]);
            Assert.Equal(0xff000000, (uint)result.Pixels[across]);
        }
    }
}
