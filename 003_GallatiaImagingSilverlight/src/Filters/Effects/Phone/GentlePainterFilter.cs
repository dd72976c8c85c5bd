/*
 * Gives a soft painted look by blurring the image into result with the cached fast blur. For each
 * channel it then keeps the darker of the source and blurred values, blended back toward the
 * source by Amount. Because only a minimum is taken, no channel ends brighter than the source.
 * Constant inputs come back as a flat fill of their colour.
 */
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Gentle Painter
    /// </summary>
    public class GentlePainterFilter : CacheBaseFilter
    {
        #region Constructor

        public GentlePainterFilter() : base(null)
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

        public override string Name
        {
            get { return "Gentle Painter"; }
        }

        public override string Info
        {
            get { return "Soft, edgy and dreamy painting with gentle edge touch. Pinch to zoom to 100% to really see the beauty of this effect."; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the radius of the blur.
        /// </summary>
        [DoubleProperty(Name = "Sensitivity", DisplayOrder = 0, Min = 1, Max = 20, DefaultValue = 8, Info = "", DisplayFormat = "0")]
        public double Radius { get; set; }

        /// <summary>
        /// Amount
        /// </summary>
        [DoubleProperty(Name = "Amount", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 1, Info = "", DisplayFormat = "0.00")]
        public double Amount { get; set; }
        
        #endregion

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] resultPixels = result.Pixels;
            int[] srcPixels = bitmap.Pixels;
            
            // Radius is truncated to int, so 8.7 becomes 8. The loop below reads resultPixels as
            // the blurred layer and overwrites it in place.
            CachedFastBlur(srcPixels, resultPixels, result.Width, result.Height, (int)this.Radius, progressCallback);            
            
            int a;
            int rr, gg, bb;
            int pixel;
            int x, y;

            int amount = (int)(Amount * 256);

            int numPixels = resultPixels.Length;

            for (int i = 0; i < numPixels; i++)
            {
                // Progress goes out every 2048 pixels. The callback's return value is not checked,
                // so the loop always runs to the end.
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


                // Darken step: each channel keeps the lower of the source and blurred values.
                // Source 200 with blurred 150 keeps 150. Source 90 with blurred 150 keeps 90,
                // which the blend below leaves at 90 for any Amount.
                if (x < rr) {
                    rr = x;
                } 
                if (y < gg) {
                    gg = y;
                } 
                if (z < bb) { 
                    bb = z;
                } 
                // Blends from the source toward the darkened value with weight amount/256. With
                // Amount 0.5, source 200 and darkened 150 give 200 + (-50*128 >> 8) = 175.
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
        /// Writes the colour, cast to int, to every result pixel.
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
