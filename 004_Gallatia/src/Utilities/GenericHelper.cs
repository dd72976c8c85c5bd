/*
 * Pixel helpers of the application: filling a bitmap, inverting a selection mask, turning
 * premultiplied pixels back into plain colours, and handing a picture to an image encoder.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Gallatia.Brushes;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight.Utilities;
using ImageTools;
using ImageTools.IO;

namespace Gallatia.Utilities
{
    public static class GenericHelper
    {
        /// <summary>
        /// Writes the colour into the bitmap's own pixel array, then calls Invalidate, without
        /// which a WriteableBitmap keeps showing its old pixels.
        /// </summary>
        public static void Fill(this WriteableBitmap bitmap, int argb)
        {
            DrawingHelper.Fill(bitmap.Pixels, argb);
            bitmap.Invalidate();
        }

        public static void InvertAlpha(WriteableBitmap bitmap)
        {
            int[] pixels = bitmap.Pixels;
            for (int i = 0; i < pixels.Length; i++)
            {
                // Each pixel becomes the selection pixel for its inverted alpha, and its colour
                // channels are not kept: alpha 255 gives 0, alpha 64 gives 191, and alpha 0 gives
                // 255.
                pixels[i] = BrushStore.SelectionPixel(255 - ((pixels[i] >> 24) & 0xFF));
            }
            bitmap.Invalidate();
        }

        /// <summary>
        /// Premultiplied ARGB, as WriteableBitmap and Render keep it, to plain ARGB.
        /// </summary>
        public static void CompensateForRender(int[] pixels)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = (pixels[i] >> 24) & 0xFF;
                // Alpha 0 would divide by zero, and at alpha 255 premultiplied and plain values
                // are equal, so both cases are left as they are.
                if (a == 0 || a == 255)
                    continue;
                // Multiplying before dividing keeps precision: red 64 at alpha 128 gives 64 * 255
                // / 128 = 127, rounded down by integer division.
                int r = ((pixels[i] >> 16) & 0xFF) * 255 / a;
                int g = ((pixels[i] >> 8) & 0xFF) * 255 / a;
                int b = (pixels[i] & 0xFF) * 255 / a;
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }
        }

        public static void EncodeToStream(IImageEncoder encoder, IBitmap bitmap, Stream stream)
        {
            ExtendedImage image = new ExtendedImage(bitmap.Width, bitmap.Height);
            byte[] rgba = image.Pixels;
            int[] pixels = bitmap.Pixels;
            for (int i = 0; i < pixels.Length; i++)
            {
                // The byte casts keep only the low eight bits, so no masks are needed: 0x80FF2010
                // becomes the bytes FF, 20, 10, 80 in R, G, B, A order.
                rgba[i * 4] = (byte)(pixels[i] >> 16);
                rgba[i * 4 + 1] = (byte)(pixels[i] >> 8);
                rgba[i * 4 + 2] = (byte)pixels[i];
                rgba[i * 4 + 3] = (byte)(pixels[i] >> 24);
            }
            encoder.Encode(image, stream);
        }
    }
}
