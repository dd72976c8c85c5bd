/*
 * Builds a glow effect in three stages on the same result bitmap: a neon pass driven by
 * Sensitivity, a zoom blur of a copy of that output, and a per-pixel blend that lights the
 * original through the blurred glow. In the blend, the blurred pixel is the base and the source,
 * compressed into 64..191, is the blend layer. The blended color is then mixed with the source by
 * Amount, and alpha comes from the blurred image. Both helper filters are fields reused across
 * calls.
 */
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Soft light source.
    /// </summary>
    public class GuardiansLightFilter : CacheBaseFilter
    {
        private NeonFilter neon = new NeonFilter();
        /// <summary>
        /// Only the neon Intensity is set here; the zoom blur runs with whatever settings this
        /// instance holds.
        /// </summary>
        private ZoomBlurFilter zoomBlur = new ZoomBlurFilter();

        public GuardiansLightFilter()
            : base(null)
        {
            this.TitlePaintEffect = "paint effect";
            this.TitleEraseEffect = "paint orig";
            this.TitleResetToEffect = "effect";
            this.TitleResetToOriginal = "original";
            this.SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Guardian's Light"; }
        }

        public override string Info
        {
            get { return "Soft streaming light."; }
        }

        [DoublePropertyAttribute(Name = "Sensitivity", DisplayOrder = 0, Min = 1, Max = 20, DefaultValue = 8, Info = "", DisplayFormat = "0")]
        public double Radius { get; set; }

        [DoublePropertyAttribute(Name = "Amount", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 1, Info = "", DisplayFormat = "0.00")]
        public double Amount { get; set; }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            // The Sensitivity property feeds the neon intensity.
            neon.Intensity = Radius;
            neon.Apply(bitmap, result, progressCallback);

            // The zoom blur needs a separate input because it writes into result; the cast
            // requires result to be a SilverlightBitmap.
            var blurred = ((SilverlightBitmap)result).CloneDataOnly();
            zoomBlur.Apply(blurred, result, progressCallback);

            var pixelsResult = result.Pixels;
            var pixelsSource = bitmap.Pixels;
            // 256 stands for 1.0: Amount 1 keeps the blend entirely, and Amount 0 gives back the
            // source.
            int amount = (int)(Amount * 256);
            int len = pixelsResult.Length;
            for (int i = 0; i < len; i++)
            {
                // The same callback handed to both stages above also gets the blend's percentage
                // every 2048 pixels.
                if (progressCallback != null && i % 2048 == 0)
                {
                    progressCallback(UserInterface, i * 100 / len, null);
                }
                int blurredPixel = pixelsResult[i];
                int blurredA = (byte)(blurredPixel >> 24);
                int br = (byte)(blurredPixel >> 16);
                int bg = (byte)(blurredPixel >> 8);
                int bb = (byte)blurredPixel;

                int srcPixel = pixelsSource[i];
                int sr = (byte)(srcPixel >> 16);
                int sg = (byte)(srcPixel >> 8);
                int sb = (byte)srcPixel;

                // hard light:
                if (br < 128)
                {
                    // Multiplying by 32897 and shifting by 23 divides by about 255. (sr >> 1) + 64
                    // maps the source into 64..191, so a dark base is scaled and a bright base is
                    // screened. For br = 200 and sr = 100 the blend value is 114, giving 255 - 60
                    // = 195.
                    br = (2 * ((sr >> 1) + 64) * br * 32897 >> 23);
                }
                else
                {
                    br = (255 - (2 * (255 - ((sr >> 1) + 64)) * (255 - br) * 32897 >> 23));
                }
                if (bg < 128)
                {
                    bg = (2 * ((sg >> 1) + 64) * bg * 32897 >> 23);
                }
                else
                {
                    bg = (255 - (2 * (255 - ((sg >> 1) + 64)) * (255 - bg) * 32897 >> 23));
                }
                if (bb < 128)
                {
                    bb = (2 * ((sb >> 1) + 64) * bb * 32897 >> 23);
                }
                else
                {
                    bb = (255 - (2 * (255 - ((sb >> 1) + 64)) * (255 - bb) * 32897 >> 23));
                }

                // Fixed-point mix from the source toward the blended color.
                br = sr + ((br - sr) * amount >> 8);
                bg = sg + ((bg - sg) * amount >> 8);
                bb = sb + ((bb - sb) * amount >> 8);

                pixelsResult[i] = blurredA << 24 | br << 16 | bg << 8 | bb;
            }
            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100, null);
            }
            return result;
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            var pixelsResult = result.Pixels;
            int len = pixelsResult.Length;
            int c = (int)color;
            for (int i = 0; i < len; i++)
            {
                pixelsResult[i] = c;
            }
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
