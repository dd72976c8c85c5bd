/*
 * Converts hue, saturation and value to colors, and FriendlyColorFromHash turns any integer into a
 * fully saturated hue, so equal integers always get the same color. Both HSV paths split the hue
 * into six 60-degree sectors and interpolate within one. HsvToRgb fixes alpha at 255 and defers to
 * HsvToRgbTransferAlpha. HueToColor is a separate full-brightness variant that returns integer
 * channels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Gallatia;

namespace Gallatia.Utilities
{
    public static class ColorHelper
    {
        public static Color FriendlyColorFromHash(int hash, double darkness)
        {
            if (hash < 0)
            {
                // Flips the sign so the modulo below yields 0 to 359; for example -725 becomes
                // 725, and 725 % 360 gives hue 5.
                hash = -hash;
            }

            return HsvToRgb((hash % 360), 1, darkness);
        }

        public static Color HsvToRgb(double h, double s, double v)
        {
            return HsvToRgbTransferAlpha(255, h, s, v);
        }

        public static void HueToColor(float h, out int r, out int g, out int b)
        {
            if (h < 0)
            {
                h += 360;    // Just making sure...
            }

            float hueTimes6 = h / 60.0f;
            // For h of 90 the scaled value is 1.5, so i = 1 and f = 0.5, giving r = 127, g = 255,
            // b = 0. Exactly 360 lands in case 6, which repeats case 0, and any other sector falls
            // to white.
            int i = (int)Math.Floor(hueTimes6);
            float f = hueTimes6 - i;

            switch (i)
            {
                case 0: r = 255; g = (int)(f * 255); b = 0; break;
                case 1: r = (int)((1 - f) * 255); g = 255; b = 0; break;
                case 2: r = 0; g = 255; b = (int)(f * 255); break;
                case 3: r = 0; g = (int)((1 - f) * 255); b = 255; break;
                case 4: r = (int)(f * 255); g = 0; b = 255; break;
                case 5: r = 255; g = 0; b = (int)((1 - f) * 255); break;
                case 6: r = 255; g = (int)(f * 255); b = 0; break;
                default: r = g = b = 255; break;
            }
        }

        public static Color HsvToRgbTransferAlpha(byte a, double h, double s, double v)
        {
            if (h < 0)
            {
                h = h + 360d;
            }

            double vr, vg, vb; // resultant RGB
            Color output = new Color();
            output.A = a;

            // Zero value gives black, and zero saturation gives a grey of 255 times v whatever the
            // hue.
            if (v <= 0)
            {
                output.R = output.G = output.B = 0;
            }
            else if (s <= 0)
            {
                output.R = output.G = output.B = Clamp((int)(255 * v));
            }
            else
            {
                double angle = h / 60d;
                int i = (int)Math.Floor(angle);
                double f = angle - i;
                // p, q and t are the low, falling and rising channel levels. For h 210, s 1, v 1
                // the sector is 3 with f 0.5, so p = 0 and q = 0.5, giving R 0, G 127, B 255.
                double p = v * (1 - s);
                double q = v * (1 - s * f);
                double t = v * (1 - s * (1 - f));

                switch (i)
                {
                    case 0: vr = v; vg = t; vb = p; break;
                    case 1: vr = q; vg = v; vb = p; break;
                    case 2: vr = p; vg = v; vb = t; break;
                    case 3: vr = p; vg = q; vb = v; break;
                    case 4: vr = t; vg = p; vb = v; break;
                    case 5: vr = v; vg = p; vb = q; break;
                    case 6: vr = v; vg = t; vb = p; break;
                    default: vr = v; vg = v; vb = v; break;
                }
                output.R = Clamp((int)(255 * vr));
                output.G = Clamp((int)(255 * vg));
                output.B = Clamp((int)(255 * vb));
            }

            return output;
        }

        private static byte Clamp(int i)
        {
            if (i < 0)
            {
                return 0;
            }
            else if (i > 255)
            {
                return 255;
            }
            else
            {
                return (byte)i;
            }
        }

    }
}
