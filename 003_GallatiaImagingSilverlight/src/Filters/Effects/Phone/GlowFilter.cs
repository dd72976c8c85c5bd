/*
 * Makes the image glow in three steps. It blurs the image into result, then brightens each channel
 * dodge-style by dividing the squared blurred value by the source's distance from 255. Finally it
 * mixes that back over the source by Amount. The cached fast blur runs first, and the per-pixel
 * loop then reads and overwrites result in place while reporting progress. Constant inputs come
 * back as a flat fill.
 */
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Glow effect via color burning (blur-> dodge-> normal)
    /// 
    /// </summary>
    public class GlowFilter : CacheBaseFilter
    {
        #region Constructor

        public GlowFilter() : base(null)
        {
            // setup default values for undo/redo
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }
        
        #endregion

        #region Overrides

        public override bool MustReportProgress { get { return true; } }

        public override string Name
        {
            get { return "Glow"; }
        }

        public override string Info
        {
            get { return "Glowing image"; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the radius of the blur.
        /// </summary>
        [DoubleProperty(Name = "Size", DisplayOrder = 0, Min = 1, Max = 20, DefaultValue = 10, Info = "", DisplayFormat = "0")]
        public double Radius { get; set; }

        /// <summary>
        /// Glow Amount
        /// </summary>
        [DoubleProperty(Name = "Strength", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = .8, Info = "", DisplayFormat = "0.00")]
        public double Amount { get; set; }
        
        #endregion

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] resultPixels = result.Pixels;
            int[] srcPixels = bitmap.Pixels;

            // Radius is truncated to int, so 10.9 becomes 10. The loop below treats resultPixels
            // as the blurred layer.
            CachedFastBlur(srcPixels, resultPixels, result.Width, result.Height, (int)this.Radius, progressCallback);
            
            int a;
            int rr, gg, bb;
            int pixel;
            int x, y;

            // The default Strength of 0.8 becomes a weight of 204 out of 256.
            int amount = (int)(Amount * 256);

            int numPixels = resultPixels.Length;

            for (int i = 0; i < numPixels; i++)
            {
                // Progress goes out every 2048 pixels. The callback's return value is not checked,
                // so the loop always completes.
                if (progressCallback != null && i % 2048 == 0)
                {
                    progressCallback(UserInterface, i * 100 / numPixels, null);
                }
                
                pixel = resultPixels[i];

                a = (pixel >> 24) & 0xff;
                rr = (pixel >> 16) & 0xff;
                gg = (pixel >> 8) & 0xff;
                bb = pixel & 0xff;

                pixel = srcPixels[i];

                x = (pixel >> 16) & 0xff;
                y = (pixel >> 8) & 0xff;
                int z = pixel & 0xff;


                // Dodge per channel: blurred squared divided by 255 minus the source, clamped to
                // 255. Blurred 100 with source 100 gives 10000/155 = 64 after integer division.
                // Blurred 200 with source 100 gives 258, which is clamped to 255. A source of 255
                // would divide by zero, so that channel skips the dodge and keeps the blurred
                // value.
                if (x < 255)
                {
                    rr = (rr * rr) / (255 - x);
                    if (rr > 255)
                    {
                        rr = 255;
                    }
                }
                if (y < 255)
                {
                    gg = (gg * gg) / (255 - y);
                    if (gg > 255)
                    {
                        gg = 255;
                    }
                }
                if (z < 255)
                {
                    bb = (bb * bb) / (255 - z);
                    if (bb > 255)
                    {
                        bb = 255;
                    }
                }
                // Blends from the source toward the dodged value. With amount 204, source 100 and
                // dodged 64 give 100 + (-7344 >> 8) = 100 - 29 = 71, because the arithmetic shift
                // rounds down.
                rr = x + ((rr - x) * amount >> 8);
                gg = y + ((gg - y) * amount >> 8);
                bb = z + ((bb - z) * amount >> 8);

                resultPixels[i] = a << 24 | rr << 16 | gg << 8 | bb;
            }

            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100, null);
            }
            
            return result;
        }

        /// <summary>
        /// Writes the colour, cast to int, to every result pixel, so a constant input is unchanged.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            // With this filter, constants are not changed...

            int[] resultPixels = result.Pixels;

            int numPixels = resultPixels.Length;
            int clr = (int)color;

            for (int i = 0; i < numPixels; i++)
            {
                resultPixels[i] = clr;
            }

            return result;
        }

        public override bool ChangesImageDimensions { get { return false; } }
    }    
}
