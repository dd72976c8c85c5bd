/*
 * Checks where distortion filters sample from by applying them to a 32 by 32 ramp whose red and
 * green bytes are x and y times 8. This lets AssertSource read back, within 0.2 of a pixel, the
 * source position of a result pixel. Colour and texture filters run on one-colour pictures from
 * Plain. Their results are checked by exact values, by ranges, or by requiring more than one
 * distinct value where a texture should appear.
 */
using System;
using System.Linq;
using System.Windows;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters.Creations;
using Gallatia.Imaging.Silverlight.Filters.Effects;
using Gallatia.Imaging.Silverlight.Filters.Effects.Phone;
using Xunit;

namespace Gallatia.Tests
{
    public class EffectFilterTests
    {
        // 32 x 32, opaque, red = 8 x and green = 8 y, so a result pixel tells where it was sampled.
        private static SilverlightBitmap Ramp()
        {
            var bitmap = new SilverlightBitmap(32, 32);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                // Example: i = 40 gives x 8 and y 1, so red 64 and green 8. The largest
                // coordinate, 31, gives 248, which still fits a byte.
                bitmap.Pixels[i] = unchecked((int)0xff000000) | (i % 32 * 8) << 16 | (i / 32 * 8) << 8;
            }
            return bitmap;
        }

        private static SilverlightBitmap Plain(int width, int height, uint color)
        {
            var bitmap = new SilverlightBitmap(width, height);
            // The uint colour is cast to int, so 0xff808080 fills the picture with opaque middle
            // gray.
            Array.Fill(bitmap.Pixels, (int)color);
            return bitmap;
        }

        private static void AssertSource(IFilter filter, int x, int y, double sx, double sy)
        {
            // A fresh ramp is used each time, and the red and green bytes are divided by 8 to get
            // coordinates. For example, red 112 reads as x 14. The 0.2 tolerance allows for
            // interpolated samples.
            int c = filter.Apply(Ramp(), null).Pixels[y * 32 + x];
            Assert.Equal(sx, (byte)(c >> 16) / 8.0, 0.2);
            Assert.Equal(sy, (byte)(c >> 8) / 8.0, 0.2);
        }

        [Fact]
        public void WavesTakePixelsFromWhereTheSineSays()
        {
            var wave = new WaveFilter { Amplitude = 4, Wavelength = 16 };
            // With amplitude 4 and wavelength 16, pixel (10,4) takes x 14 and pixel (10,12), half
            // a wavelength lower, takes x 6: shifts of +4 and −4. Turning the direction to 90
            // moves the shift onto y.
            AssertSource(wave, 10, 4, 14, 4);
            AssertSource(wave, 10, 12, 6, 12);
            wave.Direction = 90;
            AssertSource(wave, 4, 10, 4, 6);

            var warper = new WaveWarperFilter { WaveSize = 0.5 };
            AssertSource(warper, 4, 4, 6, 6);
            AssertSource(warper, 12, 4, 14, 2);

            var ripple = new RippleFilter { Amplitude = 2.0 / 32, Frequency = 4 };
            // The ripple leaves its center pixel (16,16) in place and makes (18,16) sample from x
            // 20.
            AssertSource(ripple, 18, 16, 20, 16);
            AssertSource(ripple, 16, 16, 16, 16);
        }

        [Fact]
        public void SwirlsTurnPixelsAboutAFixedCenter()
        {
            var swirl = new SwirlFilter { Strength = 2, Radius = 0.5 };
            AssertSource(swirl, 16, 16, 16, 16);
            // Four pixels right of the center, the swirl samples from the point turned 1.125
            // radians about (16,16). The center and the far corner stay where they are.
            AssertSource(swirl, 20, 16, 16 + 4 * Math.Cos(1.125), 16 + 4 * Math.Sin(1.125));
            AssertSource(swirl, 0, 0, 0, 0);

            var banded = new BandedSwirlFilter { Strength = 10, BandDistance = 0.25 };
            AssertSource(banded, 16, 16, 16, 16);
            // The banded swirl turns by 1.25 radians at distance 4 and by −2.8125 at distance 9,
            // so the direction changes between bands.
            AssertSource(banded, 20, 16, 16 + 4 * Math.Cos(1.25), 16 + 4 * Math.Sin(1.25));
            AssertSource(banded, 25, 16, 16 + 9 * Math.Cos(-2.8125), 16 + 9 * Math.Sin(-2.8125));
        }

        [Fact]
        public void LensesMagnifyAroundTheirCenter()
        {
            var magnify = new MagnifyFilter { Center = new Point(0.5, 0.5), Radius = 0.25, Magnification = 2 };
            // Inside the lens, (20,16) samples x 18, halfway toward the center, and (16,12)
            // samples y 14. At (28,16), outside the radius, the pixel is unchanged.
            AssertSource(magnify, 20, 16, 18, 16);
            AssertSource(magnify, 16, 12, 16, 14);
            AssertSource(magnify, 28, 16, 28, 16);

            var smooth = new SmoothMagnifyFilter { InnerRadius = 0.2, OuterRadius = 0.3, Magnification = 2 };
            // The smooth lens shifts by 2 at both 4 and 8 pixels from the center, and leaves 12
            // pixels out unchanged.
            AssertSource(smooth, 20, 16, 18, 16);
            AssertSource(smooth, 24, 16, 22, 16);
            AssertSource(smooth, 28, 16, 28, 16);
        }

        [Fact]
        public void BandsLightRowsByACosine()
        {
            var result = new BandsFilter { Density = 2, Intensity = 0.5 }.Apply(Plain(32, 32, 0xff808080), null);

            // On mid gray, row 0 becomes white and row 8 keeps the original gray.
            Assert.Equal(0xffffffffu, (uint)result.Pixels[0]);
            Assert.Equal(0xff808080u, (uint)result.Pixels[8 * 32]);
        }

        [Fact]
        public void LiquidMetalShinesInTheMidTones()
        {
            var bitmap = new SilverlightBitmap(3, 1);
            bitmap.Pixels[0] = unchecked((int)0xff000000);
            bitmap.Pixels[1] = unchecked((int)0xff808080);
            bitmap.Pixels[2] = -1;

            var result = new LiquidMetalFilter { Shine = 1, Smoothness = 0 }.Apply(bitmap, null).Pixels;

            Assert.Equal(0xff000000u, (uint)result[0]);
            // Black stays black, mid gray becomes nearly full blue with red below blue, and white
            // ends with almost no blue.
            Assert.True((byte)result[1] > 250 && (byte)(result[1] >> 16) < (byte)result[1]);
            Assert.True((byte)result[2] < 5);
        }

        [Fact]
        public void FurGrowsAwayFromTheCenter()
        {
            var bitmap = new SilverlightBitmap(32, 32);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                bitmap.Pixels[i] = i % 32 < 16 ? unchecked((int)0xffff0000) : unchecked((int)0xff0000ff);
            }
            // The left half is red and the right half blue, and the burst starts at the middle of
            // the left edge. Red fur must reach the right half, and no blue may appear on the
            // left.
            var burst = new BurstFilter { Center = new Point(0, 0.5), Length = 0.5, Density = 1 };
            burst.SetImageSize(32, 32);

            int[] result = burst.Apply(bitmap, null).Pixels;

            Assert.Contains(Enumerable.Range(0, result.Length), i => i % 32 >= 16 && (byte)(result[i] >> 16) > 0);
            Assert.DoesNotContain(Enumerable.Range(0, result.Length), i => i % 32 < 16 && (byte)result[i] > 0);
        }

        [Fact]
        public void BloodSkinTintsRedWithATexture()
        {
            var skin = new SkinBloodFilter { Amount = 1 };
            // Init sizes the filter's texture to the picture before Apply. Every pixel must have
            // red above green and green equal to blue, while the blue byte varies across the
            // picture.
            skin.Init(32, 32);

            int[] result = skin.Apply(Plain(32, 32, 0xff808080), null).Pixels;

            Assert.All(result, c => Assert.True((byte)(c >> 16) > (byte)(c >> 8) && (byte)(c >> 8) == (byte)c));
            Assert.True(result.Select(c => (byte)c).Distinct().Count() > 1);
        }

        [Fact]
        public void PastelLightensTheImageWithChalkGrain()
        {
            var pastel = new PastelSketchFilter();
            pastel.Init(32, 32);

            int[] result = pastel.Apply(Plain(32, 32, 0xff646464), null).Pixels;

            // Gray 100 (0x64) must come out between 146 and 255 on the blue byte, and not all
            // pixels may be the same.
            Assert.All(result, c => Assert.InRange((byte)c, 146, 255));
            Assert.True(result.Select(c => (byte)c).Distinct().Count() > 1);
        }

        [Fact]
        public void StarCreationMakesStarsOnBlack()
        {
            int[] result = new StarCreation { Stars = 10, Haze = 0 }.Apply(Plain(64, 64, 0), null).Pixels;

            Assert.All(result, c => Assert.Equal(0xff, (byte)(c >> 24)));
            int black = result.Count(c => (c & 0xffffff) == 0);
            // Every pixel stays opaque, and at least half stay black while at least one is not.
            Assert.InRange(black, result.Length / 2, result.Length - 1);
        }

        [Fact]
        public void PinchAndBloatReachTheirRadius()
        {
            // Four pixels right of the center, pinch (strength −1) samples x 22.72 and bloat
            // (strength 1) samples x 17.28, mirror images about 20.
            AssertSource(new PinchFilter { Strength = -1, Radius = 0.39, AspectRatio = 1, Center = new Point(0.5, 0.5) }, 20, 16, 22.72, 16);
            AssertSource(new BloatFilter { Strength = 1, Radius = 0.39, AspectRatio = 1, Center = new Point(0.5, 0.5) }, 20, 16, 17.28, 16);
        }

        [Fact]
        public void ZoomBlurKeepsAPlainPictureAtEverySpeed()
        {
            foreach (double speed in new[] { 0, 0.3, 0.7, 1 })
            {
                var zoom = new ZoomBlurFilter { ZoomBlur = speed, Center = new Point(0.5, 0.3) };
                // A plain picture must come back exactly unchanged at every zoom speed, including
                // 0 and 1.
                Assert.All(zoom.Apply(Plain(16, 16, 0xff808080), null).Pixels, c => Assert.Equal(0xff808080u, (uint)c));
            }
        }

        [Fact]
        public void ColorSelectGraysTowardTheToleranceAndColorSwapTurnsTheHue()
        {
            // Hue 270, 30 away from the blue kept with tolerance 36: nearly gray.
            var select = new ColorSelectFilter { FilterColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 255), Tolerance = 36 };
            int shaded = select.Apply(Plain(1, 1, 0xff8000ff), null).Pixels[0];
            // The input has red 128, and the result's red must drop to 45–80.
            Assert.InRange((byte)(shaded >> 16), 45, 80);

            var swap = new ColorSwapFilter { FromColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 255), ToColor = System.Windows.Media.Color.FromArgb(255, 0, 255, 255), Tolerance = 36 };
            var bitmap = new SilverlightBitmap(2, 1);
            bitmap.Pixels[0] = unchecked((int)0xff0000ff);
            bitmap.Pixels[1] = unchecked((int)0xffff0000);
            // Pure blue turns into cyan, and red, far outside the tolerance, is kept exactly.
            Assert.Equal(new[] { 0xff00ffffu, 0xffff0000u }, Array.ConvertAll(swap.Apply(bitmap, null).Pixels, p => (uint)p));
        }

        [Fact]
        public void OverlayDodgeDividesTheOverlayByThePhoto()
        {
            var overlay = new OverlayGrungeFilter { Mode = 0, Amount = 1, Saturation = 1 };
            var photo = new SilverlightBitmap(2, 1);
            photo.Pixels[0] = unchecked((int)0xff000000);
            photo.Pixels[1] = unchecked((int)0xff404040);

            int[] result = overlay.Apply(photo, Plain(2, 1, 0xff808080), null).Pixels;

            // Over a black photo the 0x80 overlay gives 0x80. Over a 0x40 photo it gives 0xaa,
            // brighter than either input.
            Assert.Equal(0xff808080u, (uint)result[0]);
            Assert.Equal(0xffaaaaaau, (uint)result[1]);
        }

        [Fact]
        public void GuardiansLightFollowsItsSensitivityAndAmount()
        {
            var picture = FilterLibraryTests.MakePicture(32, 24);
            var light = new GuardiansLightFilter { Radius = 1 };
            int[] weak = light.Apply(picture, null).Pixels;
            light.Radius = 20;
            // Radius 1 and radius 20 must give different results, and an amount of 0 must return
            // the picture unchanged.
            Assert.NotEqual(weak, light.Apply(picture, null).Pixels);
            light.Amount = 0;
            Assert.Equal(picture.Pixels, light.Apply(picture, null).Pixels);
        }

        [Fact]
        public void HistogramEqualizeKeepsTheHighlightsOfAOneTonePicture()
        {
            var bitmap = Plain(20, 1, 0xff646464);
            // Nineteen pixels are 0x64 and the last is 0xc8; after equalizing, the brightest pixel
            // must still be 0xc8.
            bitmap.Pixels[19] = unchecked((int)0xffc8c8c8);

            Assert.Equal(0xffc8c8c8u, (uint)new HistogramEqualizeFilter().Apply(bitmap, null).Pixels[19]);
        }

        [Fact]
        public void RemoveTintAtIntensityZeroLeavesThePicture()
        {
            var picture = FilterLibraryTests.MakePicture(16, 12);

            // At intensity 0 no pixel may change.
            Assert.Equal(picture.Pixels, new RemoveTintFilter { Intensity = 0 }.Apply(picture, null).Pixels);
        }

        [Fact]
        public void SharpenDarkensTheDarkSideOfAnEdge()
        {
            var bitmap = Plain(16, 16, 0xff646464);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
                if (i % 16 >= 8)
                    bitmap.Pixels[i] = unchecked((int)0xffc8c8c8);

            // The edge lies between columns 7 (0x64) and 8 (0xc8) on row 8. Sharpening must push
            // the dark side below 0x64 and the light side above 0xc8.
            int[] result = new UnsharpMaskFilter { Radius = 2, Amount = 0.3 }.Apply(bitmap, null).Pixels;

            Assert.True((byte)result[8 * 16 + 7] < 0x64);
            Assert.True((byte)result[8 * 16 + 8] > 0xc8);
        }
    }
}
