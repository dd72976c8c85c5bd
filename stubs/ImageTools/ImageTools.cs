// Replacement for the ImageTools image encoding library: the picture and the PNG and JPEG encoders
// that the program calls. The encoding itself is handed on to SkiaSharp.
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace ImageTools
{
    // A picture as RGBA bytes, row by row.
    public class ExtendedImage
    {
        public ExtendedImage(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new byte[width * height * 4];
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public byte[] Pixels { get; private set; }

        internal void Encode(Stream stream, SKEncodedImageFormat format, int quality)
        {
            var info = new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using (var bitmap = new SKBitmap(info))
            {
                Marshal.Copy(Pixels, 0, bitmap.GetPixels(), Pixels.Length);
                using (SKData data = bitmap.Encode(format, quality))
                {
                    data.SaveTo(stream);
                }
            }
        }
    }
}

namespace ImageTools.IO
{
    public interface IImageEncoder
    {
        void Encode(ExtendedImage image, Stream stream);
    }
}

namespace ImageTools.IO.Png
{
    public class PngEncoder : IImageEncoder
    {
        public bool IsWritingUncompressed { get; set; }

        public void Encode(ExtendedImage image, Stream stream)
        {
            // Skia's PNG encoder ignores the quality argument, so IsWritingUncompressed changes
            // nothing here, unlike ImageTools, where it makes the encoder write the image data
            // uncompressed.
            image.Encode(stream, SKEncodedImageFormat.Png, IsWritingUncompressed ? 0 : 100);
        }
    }
}

namespace ImageTools.IO.Jpeg
{
    public class JpegEncoder : IImageEncoder
    {
        public int Quality { get; set; } = 75;

        public void Encode(ExtendedImage image, Stream stream)
        {
            image.Encode(stream, SKEncodedImageFormat.Jpeg, Quality);
        }
    }
}
