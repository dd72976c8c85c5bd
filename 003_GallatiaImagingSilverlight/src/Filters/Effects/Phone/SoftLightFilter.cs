/*
 * Softly lights an image by blending it with a blurred version of itself and then mixing that
 * blend back with the original according to Amount. Apply passes the original pixels and the
 * result's pixel array to the cached blur. It then treats the result's pixels as the base layer
 * and the original as the blend layer, and writes the outcome back into the result. Progress is
 * reported every 2048 pixels and at 100. ApplyOnConstant fills the result with the given color.
 */
using Gallatia.Imaging.FilterProperties;


namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class SoftLightFilter : CacheBaseFilter
    {
        public SoftLightFilter()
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
            get { return "Soft Light"; }
        }

        public override string Info
        {
            get { return "Shows a subtle, mystical light on top of the image"; }
        }

        [DoublePropertyAttribute(
            Name = "Radius",
            DisplayOrder = 0,
            Min = 1,
            Max = 10,
            DefaultValue = 8,
            Info = "",
            DisplayFormat="0")]
        public double Radius
        {
            get;
            set;
        }


        [DoublePropertyAttribute(
            Name = "Amount",
            DisplayOrder = 1,
            Min = 0,
            Max = 1,
            DefaultValue = 0.8,
            Info = "",
            DisplayFormat="0.00")]
        public double Amount
        {
            get;
            set;
        }


        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] bg = result.Pixels;
            int[] fg = bitmap.Pixels;

            CachedFastBlur(fg, bg, result.Width, result.Height, (int)Radius, progressCallback);

            // Amount is expressed in 256ths, so the default of 0.8 gives 204.
            int amount = (int)(Amount * 256);

            int length = bg.Length;
            for (int i = 0; i < length; i++)
            {
                if (progressCallback != null)
                {
                    if (i % 2048 == 0)
                    {
                        progressCallback(UserInterface, (float)(i * 100 / length), null);
                    }
                }

                int bgc = bg[i];
                // Alpha is taken from the base layer, not from the original.
                byte a1 = (byte)(bgc >> 24);
                int r1 = (byte)(bgc >> 16);
                int g1 = (byte)(bgc >> 8);
                int b1 = (byte)(bgc);


                int fgc = fg[i];
                byte r2 = (byte)(fgc >> 16);
                byte g2 = (byte)(fgc >> 8);
                byte b2 = (byte)(fgc);




                // Multiplying by 32897 and shifting right by 23 divides by about 255, since 255 *
                // 32897 >> 23 is 1. The term (r2 >> 1) + 64 squeezes the original channel into
                // 64..191, so r2 128 with r1 100 gives about 2 * 128 * 100 / 255 = 100, which
                // leaves a midgray blend neutral. The largest product, 382 * 127 * 32897, stays
                // below int.MaxValue.
                if (r1 < 128)
                {
                    r1 = (byte)(2 * ((r2 >> 1) + 64) * r1 * 32897 >> 23);
                }
                else
                {
                    r1 = (byte)(255 - (2 * (255 - ((r2 >> 1) + 64)) * (255 - r1) * 32897 >> 23));
                }

                if (g1 < 128)
                {
                    g1 = (byte)(2 * ((g2 >> 1) + 64) * g1 * 32897 >> 23);
                }
                else
                {
                    g1 = (byte)(255 - (2 * (255 - ((g2 >> 1) + 64)) * (255 - g1) * 32897 >> 23));
                }

                if (b1 < 128)
                {
                    b1 = (byte)(2 * ((b2 >> 1) + 64) * b1 * 32897 >> 23);
                }
                else
                {
                    b1 = (byte)(255 - (2 * (255 - ((b2 >> 1) + 64)) * (255 - b1) * 32897 >> 23));
                }

                // Mixes back toward the original: amount 0 returns the original channel and 256
                // returns the full blend. With amount 204, original 100 and blend 150, the result
                // is 100 + (50 * 204 >> 8) = 139.
                r1 = r2 + ((r1 - r2) * amount >> 8);
                g1 = g2 + ((g1 - g2) * amount >> 8);
                b1 = b2 + ((b1 - b2) * amount >> 8);



                bg[i] = ((int)a1) << 24 | (r1 << 16) | (g1 << 8) | b1;


            }
            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100f, null);
            }
            return result;
        
        }


        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            int[] px = result.Pixels;

            int length = px.Length;
            int col = ((int)color);
            for (int i = 0; i < length; i++)
            {
                px[i] = col;
            }

            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
