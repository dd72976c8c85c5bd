/*
 * Gives a dark, dreamy look by blending each source pixel toward the pixels that the cached
 * Gaussian blur call leaves in result, with Amount setting how far the blend goes. Apply first
 * calls the blur helper with a radius argument of 4. If the helper returns true, result goes back
 * as it is; otherwise a per-pixel linear mix overwrites result in place. Constant-colour input
 * comes back as a flat fill of that colour.
 */
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Dark dream lighting effect
    /// 
    /// </summary>
    public class DarkDreamFilter : CacheBaseFilter
    {
        #region Constructor

        public DarkDreamFilter() : base(null)
        {
            TitlePaintEffect = "paint dark";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "dark dream";
            TitleResetToOriginal = "original";
            SetPropertyStorageAndInitValues(this);
        }

        #endregion

        #region Overrides

        public override bool MustReportProgress { get { return true; } }

        public override string Name
        {
            get { return "Dark Dream"; }
        }

        public override string Info
        {
            get { return "A ghostly, dark lighting effect"; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the strength of the effect [0..1]
        /// </summary>
        [DoubleProperty(Name = "Amount", DisplayOrder = 0, Min=0, Max=1, DefaultValue = 1f, Info = "", DisplayFormat = "0.00")]
        public double Amount { get; set; }
                
        #endregion
        
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            // don't use blurred image, if still pre-par blurring

            if (CachedGaussian1Blur(bitmap, result, 4, progressCallback))
            {
                // A true return from the blur helper ends Apply here without blending, so result
                // holds only what the helper wrote.
                return result;
            }

            int[] resultPixels = result.Pixels;
            int[] srcPixels = bitmap.Pixels;
                        
            int a;
            int rr, gg, bb;
            int pixel;
            int x, y;
                        
            // Amount in [0,1] becomes a fixed-point weight out of 256. For example, 0.5 gives 128,
            // 1.0 gives 256, which copies the result channel, and 0 keeps the source channel.
            int amount = (int)(Amount * 256);
            
            int numPixels = resultPixels.Length;

            for (int i = 0; i < numPixels; i++)
            {
                pixel = resultPixels[i];

                // Alpha comes from the result pixel; the source alpha is never read.
                a = (pixel >> 24) & 0xff;
                rr = (pixel >> 16) & 0xff;
                gg = (pixel >> 8) & 0xff;
                bb = pixel & 0xff;

                pixel = srcPixels[i];

                x = (pixel >> 16) & 0xff;
                y = (pixel >> 8) & 0xff;
                int z = pixel & 0xff;
                
                // Linear mix in fixed point, where multiplication binds tighter than the shift.
                // With source 100, result 200 and amount 128, this gives 100 + (100*128 >> 8) =
                // 150. A negative difference shifts arithmetically, so -100*128 >> 8 = -50.
                rr = x + ((rr - x) * amount >> 8);
                gg = y + ((gg - y) * amount >> 8);
                bb = z + ((bb - z) * amount >> 8);

                resultPixels[i] = a << 24 | rr << 16 | gg << 8 | bb;
            }

            return result;
        }

        /// <summary>
        /// The colour is cast to int and written to every pixel, so a constant input comes out
        /// unchanged.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            // With this filter, constants are not changed...

            Gallatia.Imaging.Silverlight.Utilities.DrawingHelper.Fill(result, (int)color);

            return result;
        }

        public override bool ChangesImageDimensions { get { return false; } }
    }    
}
