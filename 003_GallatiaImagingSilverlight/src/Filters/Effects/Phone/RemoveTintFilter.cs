/*
 * Rebalances colour so the chosen White Point maps to white. Each channel is multiplied by 255
 * divided by that channel of the colour times Intensity, then clipped at 255. Apply builds the
 * three factors once and runs them over every pixel, keeping the source alpha. ApplyOnConstant
 * applies the same factors to one colour, also scales its alpha by the white point's alpha, and
 * fills result with it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class RemoveTintFilter : SilverlightFilter
    {
        public RemoveTintFilter()
            : base(null)
        {
            // the unimportant part
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint original";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "White Point/Rebalance"; }
        }

        public override string Info
        {
            get { return "Removes unwanted tint (e.g. yellowish) from an image"; }
        }


        System.Windows.Media.Color _color;
        [ColorPropertyAttribute(Name = "White Point", DisplayOrder = 0, DefaultValue = 0xffa28a65, Info = "Select custom tint or tap and hold on image to select color that should be white")]
        public System.Windows.Media.Color FilterColor
        {
            get { return _color; }
            set { _color = value; }
        }


        [DoublePropertyAttribute(Name = "Intensity", DisplayOrder = 1, Min = 0, Max = 4, DefaultValue = 1, DisplayFormat = "0.00", Info = "")]
        public double Intensity
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] src = bitmap.Pixels;
            int[] dst = result.Pixels;
            int n = dst.Length;

            float intensity = (float)Intensity;
            // Worked example: a white point red of 200 at Intensity 1 gives 1.275, so a pixel red
            // of 160 becomes 204. Intensity 2 gives 0.6375, which darkens instead. A zero channel
            // or zero Intensity leaves that channel unscaled with a factor of 1.
            float mulr = 255;
            if (_color.R * intensity != 0)
                mulr = (mulr / (_color.R * intensity));
            else
                mulr = 1;
            float mulg = 255;
            if (_color.G * intensity != 0)
                mulg = (mulg / (_color.G * intensity));
            else
                mulg = 1;
            float mulb = 255;
            if (_color.B * intensity != 0)
                mulb = (mulb / (_color.B * intensity));
            else
                mulb = 1;

            for (int i = 0; i < n; i++)
            {
                // Checked every 2048 pixels; on cancel, the later part of result keeps whatever it
                // held before.
                if (progressCallback != null)
                    if ((i % 2048) == 0)
                        if (progressCallback(UserInterface, 100 * i / n, null))
                            return result; // cancel

                // get original pixel
                int rgb = src[i];
                byte a = (byte)(rgb >> 24);
                int r = (byte)(rgb >> 16);
                int g = (byte)(rgb >> 8);
                int b = (byte)rgb;

                // With Intensity in its 0..4 range the factors are not negative, so only the upper
                // bound needs clamping; the int cast truncates.
                r = (int)(r * mulr);
                g = (int)(g * mulg);
                b = (int)(b * mulb);
                if (r > 255) r = 255;
                if (g > 255) g = 255;
                if (b > 255) b = 255;

                dst[i] = (a << 24) | (r << 16) | (g << 8) | b;

            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }


        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            int[] dst = result.Pixels;

            byte mulA = _color.A;
            byte mulR = _color.R;
            byte mulG = _color.G;
            byte mulB = _color.B;

            // precalc
            int n = dst.Length;


            byte a = (byte)(color >> 24);
            byte r = (byte)(color >> 16);
            byte g = (byte)(color >> 8);
            byte b = (byte)(color);

            float intensity = (float)Intensity;

            // 32897 / 2^23 is close to 1/255, so this multiplies two 0..255 alphas as fractions:
            // 255 and 255 give 255, and 128 and 255 give 128. The largest product stays below
            // int.MaxValue.
            a = (byte)((a * mulA * 32897) >> 23);
            // The same factor as in Apply, computed inline for this single colour and clamped at
            // 255.
            r = (byte)(mulR * intensity != 0 ? System.Math.Min((int)(r * (255 / (mulR * intensity))), 255) : r);
            g = (byte)(mulG * intensity != 0 ? System.Math.Min((int)(g * (255 / (mulG * intensity))), 255) : g);
            b = (byte)(mulB * intensity != 0 ? System.Math.Min((int)(b * (255 / (mulB * intensity))), 255) : b);

            int rgb = (a << 24) | (r << 16) | (g << 8) | b;

            for (int i = 0; i < n; i++)
                dst[i] = rgb;

            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false;  }
        }
    }
}
