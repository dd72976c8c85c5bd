/*
 * Checks that CreateThumbnail fits an 8 by 4 picture into 4 by 4 at half scale and samples pixels.
 */
using Gallatia.Imaging;
using Xunit;

namespace Gallatia.Tests
{
    public class ImagingTests
    {
        [Fact]
        public void CreateThumbnailKeepsAspectAndTakesNearestPixels()
        {
            var bitmap = new GenericBitmap(8, 4);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                bitmap.Pixels[i] = i;
            }

            // At the scale of 1/2 a 4 by 2 result takes every second pixel of rows 0 and 2, which
            // gives 0, 2, 4, 6 and 16, 18, 20, 22.
            var thumbnail = bitmap.CreateThumbnail(4, 4);

            Assert.Equal(4, thumbnail.Width);
            Assert.Equal(2, thumbnail.Height);
            Assert.Equal(new[] { 0, 2, 4, 6, 16, 18, 20, 22 }, thumbnail.Pixels);
        }
    }
}
