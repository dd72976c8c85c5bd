/*
 * Makes the image blocky. It first optionally blurs the source into result, then replaces each
 * pixel with the colour at the centre of its square block, read from that same result buffer. Even
 * block rows are shifted sideways by Offset, giving a staggered brick layout when Offset is
 * non-zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Returns more pixelated picture
    /// </summary>
    public class PixelateFilter : SilverlightFilter
    {
        public PixelateFilter()
            : base(null)
        {

            // the unimportant part
            TitlePaintEffect = "paint orig";
            TitleEraseEffect = "paint effect";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            HasInvertedPaintControl = true;
            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Pixelate"; }
        }

        public override string Info
        {
            get { return "Make the image look blocky"; }
        }

        [DoublePropertyAttribute(Name = "Pixelation", DisplayOrder = 0, Min = 0, Max = 40, DefaultValue = 12, DisplayFormat = "0", Info = "")]
        public double Pixelation
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Offset", DisplayOrder = 1, Min = 0, Max = 0.49999, DefaultValue = 0, DisplayFormat = "0.00", Info = "")]
        public double Offset
        {
            get;
            set;
        }

        
        /// <summary>
        /// Ottamaan painoarvo huomioon, määrittää keskiarvoistettujen naapureiden määrän
        /// </summary>
        [DoublePropertyAttribute(Name = "Smoothing", DisplayOrder = 2, Min = 0, Max = 100, DefaultValue = 0, DisplayFormat = "0", Info = "")]
        public double Smoothing
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {

            // Smoothing is truncated. A value of 0 copies the source, so the block pass still
            // finds data in result to sample.
            int bl = (int)Smoothing;
            if (bl == 0)
                Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length); // no blurring
            else
               BinomialBlur.Blur2(bitmap.Pixels, result.Pixels, bitmap.Width, bitmap.Height, bl);
            

            int[] dst = result.Pixels;
            int w = result.Width;
            int h = result.Height;

            // Block size in pixels: 0 returns the copied or blurred image untouched, and 1 maps
            // each pixel to itself.
            int bs = (int)Pixelation;

            // Horizontal shift for even block rows in pixels: Offset 0.25 with block size 12 gives
            // 3.
            int xp = (int)(Offset * bs);

            // Paras väri palasta löytyy palasen keskeltä
            int delta = bs >> 1;


            int k = 0;
            if (bs == 0) return result; // no operation
            for (int y = 0; y < h; y++)
            {
                if (progressCallback != null)
                    if ((y % 32) == 0)
                        progressCallback(UserInterface, 100 * y / h, null);

                for (int x = 0; x < w; x++)
                {

                    {   // blocks
                        int x2;
                        int yy = y / bs;

                        // Partial blocks at the bottom or right edge may have a centre past the
                        // image, so it is clamped to the last row or column.
                        int y2 = yy * bs + delta;
                        if (y2 >= h) y2 = h - 1;

                        // Worked example with block size 12, delta 6 and xp 3: on an even block
                        // row x 0 samples column 6 and x 9 samples column 18, so blocks begin 3
                        // pixels earlier. On an odd row x 9 samples column 6.
                        if ((yy & 1) == 0)
                            x2 = x + xp - (x + xp) % bs + delta;
                        else
                            x2 = x - x % bs + delta;

                        if (x2 >= w) x2 = w - 1;

                        dst[k] = dst[x2 + w * y2];
                    }

                    k++;
                }
            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }


        /// <summary>
        /// A uniform image stays uniform under block sampling, so the constant case just fills.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            DrawingHelper.Fill(result, (int)color);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
