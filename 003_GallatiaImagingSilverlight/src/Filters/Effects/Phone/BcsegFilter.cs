/*
 * Builds a 256-entry lookup table from brightness, contrast and gamma, then for each ARGB pixel
 * scales each channel's distance from a weighted gray by the saturation factor, clamps it to
 * 0..255 and maps it through the table. The table is filled once per Apply, before the pixel loop
 * reads it, and it lives in a field reused between calls. Alpha passes through unchanged, and a
 * constant-color input is returned as that same color.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Change brightness/contrast/saturation/gamma.
    /// </summary>
    public class BcsegFilter : SilverlightFilter
    {
        /// <summary>
        /// Indexed by a clamped channel value 0..255; every entry is rewritten at the start of each
        /// Apply.
        /// </summary>
        private byte[] lut = new byte[256];

        public BcsegFilter()
            : base(null)
        {
            this.TitlePaintEffect = "paint adj";
            this.TitleEraseEffect = "paint orig";
            this.TitleResetToEffect = "adjusted";
            this.TitleResetToOriginal = "original";
            this.ShowControlsOnStartup = true;
            this.SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Brightness/Contrast/Saturation"; }
        }

        public override string Info
        {
            get { return "Adjust image brightness, contrast and saturation"; }
        }

        [DoublePropertyAttribute(Name = "Saturation", DisplayOrder = 0, Min = -4, Max = 4, DefaultValue = 1, Info = "")]
        public double Saturation
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Brightness", DisplayOrder = 1, Min = -1, Max = 1, DefaultValue = 0, Info = "")]
        public double Brightness
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Contrast", DisplayOrder = 2, Min = 0, Max = 2, DefaultValue = 1, Info = "")]
        public double Contrast
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Gamma", DisplayOrder = 3, Min = 0, Max = 4, DefaultValue = 1, Info = "")]
        public double Gamma
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] source = bitmap.Pixels;
            int[] dest = result.Pixels;

            // All three settings become fixed point with 256 standing for 1.0. Saturation is kept
            // as an offset, so Saturation 1 gives t = 0 and leaves color alone, while 0 gives t =
            // -256 and collapses each channel onto the gray.
            int bright = (int)(Brightness * 255);
            int con = (int)(Contrast * 256);
            int t = (int)(Saturation * 256);
            t -= 256;
            int len = source.Length;

            // Folds the contrast pivot into the offset so mid-gray stays put. With Brightness 0,
            // input 128 gives (128*con>>8) + 128 - con/2 = 128 for any contrast. With Contrast 2
            // (con 512), input 200 gives 400 - 128 = 272, which is clamped to 255.
            bright = bright + 128 - (con >> 1);

            double gamma = Gamma;
            if (gamma <= 0)
            {
                // A zero or negative gamma fills the table with 0, so every color channel comes
                // out black.
                Array.Clear(lut, 0, lut.Length);
            }
            else
            {
                double ig = 1 / gamma;
                for (int i = 0; i < 256; i++)
                {
                    int v = (i * con >> 8) + bright;
                    if (v < 0)
                    {
                        v = 0;
                    }
                    if (v > 255)
                    {
                        v = 255;
                    }
                    // Applies the inverse-gamma curve to the clamped value; Gamma 2 maps v = 64 to
                    // 255 * (64/255)^0.5, about 127.
                    lut[i] = (byte)(255 * Math.Pow(v / 255.0, ig));
                }
            }

            for (int i = 0; i < len; i++)
            {
                // A true return from the callback cancels and leaves dest only partly written.
                if (progressCallback != null && i % 2048 == 0 && progressCallback(UserInterface, i * 100 / len, null))
                {
                    return result;
                }

                int col = source[i];
                int a = (byte)(col >> 24);
                int r = (byte)(col >> 16);
                int g = (byte)(col >> 8);
                int b = (byte)col;

                // The weights sum to 32768, so the shift yields a weighted average; pure white
                // (255,255,255) gives exactly 255.
                int gr = (r * 6966 + g * 23436 + b * 2366) >> 15;

                // Moves each channel away from the gray when t > 0 and toward it when t < 0. With
                // r = 200, gr = 100 and t = 256 the result is 300, which the checks below clamp to
                // 255.
                r += (r - gr) * t >> 8;
                g += (g - gr) * t >> 8;
                b += (b - gr) * t >> 8;

                if (r < 0)
                {
                    r = 0;
                }
                if (r > 255)
                {
                    r = 255;
                }
                if (g < 0)
                {
                    g = 0;
                }
                if (g > 255)
                {
                    g = 255;
                }
                if (b < 0)
                {
                    b = 0;
                }
                if (b > 255)
                {
                    b = 255;
                }

                r = lut[r];
                g = lut[g];
                b = lut[b];

                dest[i] = a << 24 | r << 16 | g << 8 | b;
            }

            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100, null);
            }
            return result;
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            Utilities.DrawingHelper.Fill(result, (int)color);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
