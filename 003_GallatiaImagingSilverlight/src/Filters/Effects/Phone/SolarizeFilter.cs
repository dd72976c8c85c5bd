/*
 * Maps each color channel through a 256-entry table shaped like an inverted V, which is highest in
 * the middle of the range and lowest at both ends, and keeps each pixel's alpha bits. Apply
 * rebuilds the table on every call, then walks the pixels row by row into the result and reports
 * progress only once, at 100. ApplyOnConstant returns an unchanged copy of the input.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    // Again like in invert filter, here the Alpha channel is not inverted (255-alpha); it
    // remains the same as in the original image.

    public class SolarizeFilter : SilverlightFilter
    {
        private byte[] lut = new byte[256];

        public SolarizeFilter()
            : base(null)
        {   
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Solarize"; }
        }

        public override string Info
        {
            get { return "Similar to invert filter, but applies a V transfer on the image"; }
        }

      
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {

            int[] pixels = bitmap.Pixels;
            int[] output = result.Pixels;
            int width = bitmap.Width;
            int height = bitmap.Height;
            
            int level;
            // Trace: i 0 gives level 254 and entry 1, i 127 and i 128 both give 255, i 192 gives
            // level 128 and entry 127, and i 255 gives 1.
            for (int i = 0; i < 256; i++)
            {
                if (i >= 128)
                {
                    level = 2 * (i - 128);
                }
                else
                {
                    level = 2 * (127 - i);
                }
                lut[i] = (byte)(255 - level);
            }

            // One running index serves both loops because the pixels are stored row after row.
            int k = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int c = pixels[k];

                    // -(1 << 24) is the mask 0xFF000000, so A holds the alpha byte already in its
                    // top position, ready to be ORed back.
                    int A = c & (-(1 << 24));
                    int r = (byte)(c >> 16);
                    int g = (byte)(c >> 8);
                    int b = (byte)c;

                    r = lut[r];
                    g = lut[g];
                    b = lut[b];

                    output[k] = A | r << 16 | g << 8 | b;
                
                    k++;
                }
            }

            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100f, null);
            }
            return result;
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
