/*
 * Colour conversions for the filters: hue, HSV, 8-bit CIELab (L*2.55, a+128, b+128, D65), packed
 * ARGB values, and 4x4 row-vector colour matrices (out = [r g b 1] x m, translation in 12..14).
 */
using System;
using System.Windows.Media;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public static class ColorHelper
    {
        /// <summary>
        /// sRGB byte to linear light 0..1, filled by InitColorSpaceTablesIfNeeded; CIELabFromRGB
        /// indexes it directly.
        /// </summary>
        private static float[] _toLinear;
        /// <summary>
        /// Linear light to sRGB byte in 4096 steps of 1/4095; ToSrgb rounds and clamps its index
        /// into this table.
        /// </summary>
        private static byte[] _toSrgb;

        /// <summary>
        /// Must run before CIELabFromRGB and RGBFromCIELab, which read the tables without a check;
        /// _toLinear serves as the flag and is assigned last, after _toSrgb is filled, so once it
        /// is non-null both tables exist.
        /// </summary>
        public static void InitColorSpaceTablesIfNeeded()
        {
            if (_toLinear != null)
            {
                return;
            }
            float[] toLinear = new float[256];
            for (int i = 0; i < 256; i++)
            {
                double c = i / 255.0;
                // sRGB decoding, linear below 0.04045 and a 2.4 power above; e.g. 255 gives 1.0
                // and 10 gives about 0.0030.
                toLinear[i] = (float)(c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4));
            }
            _toSrgb = new byte[4096];
            for (int i = 0; i < 4096; i++)
            {
                double c = i / 4095.0;
                // The inverse encoding; adding 0.5 when storing rounds to the nearest byte, so
                // index 4095 gives 255 and index 0 gives 0.
                c = c <= 0.0031308 ? c * 12.92 : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055;
                _toSrgb[i] = (byte)(c * 255 + 0.5);
            }
            _toLinear = toLinear;
        }

        /// <summary>
        /// Goes from linear RGB to XYZ scaled by the D65 white, then through the Lab f function,
        /// then to the 8-bit packing; white 255,255,255 gives X, Y, Z near 1, so L = 100 x 2.55 =
        /// 255 and A = B = 128.
        /// </summary>
        public static void CIELabFromRGB(byte r, byte g, byte b, out byte L, out byte A, out byte B)
        {
            float lr = _toLinear[r], lg = _toLinear[g], lb = _toLinear[b];
            double fx = LabF((0.4124 * lr + 0.3576 * lg + 0.1805 * lb) / 0.95047);
            double fy = LabF(0.2126 * lr + 0.7152 * lg + 0.0722 * lb);
            double fz = LabF((0.0193 * lr + 0.1192 * lg + 0.9505 * lb) / 1.08883);
            L = Clamp((int)Math.Round((116 * fy - 16) * 2.55));
            A = Clamp((int)Math.Round(500 * (fx - fy)) + 128);
            B = Clamp((int)Math.Round(200 * (fy - fz)) + 128);
        }

        public static void RGBFromCIELab(byte L, byte A, byte B, out byte r, out byte g, out byte b)
        {
            // Undoes the packing: L/2.55 recovers L*, and A-128 and B-128 recover a* and b*,
            // before the f inverse and the XYZ to linear sRGB matrix.
            double fy = (L / 2.55 + 16) / 116;
            double x = LabFInverse(fy + (A - 128) / 500.0) * 0.95047;
            double y = LabFInverse(fy);
            double z = LabFInverse(fy - (B - 128) / 200.0) * 1.08883;
            r = ToSrgb(3.2406 * x - 1.5372 * y - 0.4986 * z);
            g = ToSrgb(-0.9689 * x + 1.8758 * y + 0.0415 * z);
            b = ToSrgb(0.0557 * x - 0.2040 * y + 1.0570 * z);
        }

        private static double LabF(double t)
        {
            // Cube root above 0.008856, straight line below; the two pieces meet at f = 6/29, the
            // threshold LabFInverse tests.
            return t > 0.008856 ? Math.Cbrt(t) : 7.787 * t + 16.0 / 116;
        }

        private static double LabFInverse(double t)
        {
            return t > 6.0 / 29 ? t * t * t : (t - 16.0 / 116) / 7.787;
        }

        private static byte ToSrgb(double linear)
        {
            // Out-of-gamut values clip: a negative linear value gives byte 0, and anything above 1
            // gives 255.
            int i = (int)(linear * 4095 + 0.5);
            return _toSrgb[i < 0 ? 0 : (i > 4095 ? 4095 : i)];
        }

        /// <summary>
        /// Hue in degrees 0..359, 0 for greys; the same formula as ColorSelectFilter.
        /// </summary>
        public static int GetHue(int r, int g, int b)
        {
            // Finds max, min, the base angle of the largest channel (0 red, 120 green, 240 blue)
            // and the difference of the other two, then adds 60 x d / (max - min) with integer
            // division.
            int max, min, h, d;
            if (r > g)
            {
                if (r > b)
                {
                    max = r;
                    min = g > b ? b : g;
                    d = g - b;
                    h = 0;
                }
                else
                {
                    max = b;
                    min = g;
                    d = r - g;
                    h = 240;
                }
            }
            else if (g > b)
            {
                // Also reached on ties such as r == g > b; yellow 255,255,0 gives 120 + 60 x (0 -
                // 255) / 255 = 60.
                max = g;
                min = r > b ? b : r;
                d = b - r;
                h = 120;
            }
            else
            {
                max = b;
                min = r;
                d = r - g;
                h = 240;
            }
            if (max == min)
            {
                return 0;
            }
            // Integer division truncates toward zero; e.g. 255,0,128 gives d = -128 and -7680 /
            // 255 = -30, which is returned as 330.
            h += d * 60 / (max - min);
            return h < 0 ? h + 360 : h;
        }

        public static void HueToColor(float h, out int r, out int g, out int b)
        {
            if (h < 0)
            {
                h += 360;
            }

            // i picks the sixth of the wheel and f the place within it; h = 90 gives i = 1 and f =
            // 0.5, so r = 127, g = 255, b = 0.
            float hueTimes6 = h / 60.0f;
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
                // Case 6 catches h = 360 and repeats case 0; only one 360 is added to a negative
                // hue, so h below -360, or 420 and above, falls to white.
                case 6: r = 255; g = (int)(f * 255); b = 0; break;
                default: r = g = b = 255; break;
            }
        }

        public static uint UIntFromColor(Color c)
        {
            // A goes in bits 24..31, then R, G and B; opaque red packs to 0xFFFF0000.
            return (uint)(c.A << 24 | c.R << 16 | c.G << 8 | c.B);
        }

        public static int IntFromColor(Color c)
        {
            // Same bits as UIntFromColor; any alpha of 128 or more makes the int negative, e.g.
            // opaque white is -1.
            return c.A << 24 | c.R << 16 | c.G << 8 | c.B;
        }

        public static Color ColorFromUint(uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public static float[] MatrixIdentity()
        {
            return new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        }

        /// <summary>
        /// Rotates hue about the luminance axis (weights 0.213, 0.715, 0.072): m := m x rotation.
        /// </summary>
        public static void MatrixRotateHue(float[] m, float degrees)
        {
            double rad = degrees * Math.PI / 180;
            // At 0 degrees c = 1 and s = 0, and the matrix below reduces to the identity (0.213 +
            // 0.787 = 1 on the diagonal).
            float c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            // Row i is the input channel, column j the output channel.
            MatrixMultiply(m, new float[] {
                0.213f + c * 0.787f - s * 0.213f, 0.213f - c * 0.213f + s * 0.143f, 0.213f - c * 0.213f - s * 0.787f, 0,
                0.715f - c * 0.715f - s * 0.715f, 0.715f + c * 0.285f + s * 0.140f, 0.715f - c * 0.715f + s * 0.715f, 0,
                0.072f - c * 0.072f + s * 0.928f, 0.072f - c * 0.072f - s * 0.283f, 0.072f + c * 0.928f + s * 0.072f, 0,
                0, 0, 0, 1 });
        }

        /// <summary>
        /// Scales saturation around the pixel's luminance (1 = unchanged, 0 = grey): m := m x op.
        /// </summary>
        public static void MatrixSaturation(float[] m, float s)
        {
            float[] op = MatrixIdentity();
            float[] lum = { 0.213f, 0.715f, 0.072f };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // With s = 0 every column of row i holds lum[i], so all three outputs equal
                    // 0.213r + 0.715g + 0.072b; with s = 1 op is the identity, and above 1 colours
                    // move away from grey.
                    op[i * 4 + j] = lum[i] * (1 - s) + (i == j ? s : 0);
                }
            }
            MatrixMultiply(m, op);
        }

        private static void MatrixMultiply(float[] m, float[] op)
        {
            // Each new row of m depends only on the old row at the same index and on op, so one
            // 4-float buffer lets m be overwritten row by row; op must be a separate array, and
            // with row vectors on the left the new operation acts after those already in m.
            float[] row = new float[4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    row[j] = m[i * 4] * op[j] + m[i * 4 + 1] * op[4 + j] + m[i * 4 + 2] * op[8 + j] + m[i * 4 + 3] * op[12 + j];
                }
                Array.Copy(row, 0, m, i * 4, 4);
            }
        }

        /// <summary>
        /// r, g, b and s, v in 0..1; h in degrees 0..360.
        /// </summary>
        public static void ConvertRgbToHsv(float r, float g, float b, out float h, out float s, out float v)
        {
            float max = Math.Max(r, Math.Max(g, b));
            float delta = max - Math.Min(r, Math.Min(g, b));
            v = max;
            // Black (max 0) gets s = 0 instead of a division by zero, and greys return early with
            // h = 0.
            s = max > 0 ? delta / max : 0;
            if (delta <= 0)
            {
                h = 0;
                return;
            }
            if (r == max)
            {
                // Each branch puts h within one sixth of 0, 2 or 4 sixths of the wheel; e.g. 1,
                // 0.5, 0 gives 0.5 x 60 = 30 degrees.
                h = (g - b) / delta;
            }
            else if (g == max)
            {
                h = 2 + (b - r) / delta;
            }
            else
            {
                h = 4 + (r - g) / delta;
            }
            h *= 60;
            if (h < 0)
            {
                h += 360;
            }
        }

        public static Color ConvertHsvToRgb(float h, float s, float v)
        {
            if (h < 0)
            {
                h += 360;
            }
            if (v <= 0)
            {
                return Color.FromArgb(255, 0, 0, 0);
            }
            if (s <= 0)
            {
                // Truncated, not rounded: v = 0.5 gives 127.
                byte grey = Clamp((int)(255 * v));
                return Color.FromArgb(255, grey, grey, grey);
            }

            float angle = h / 60;
            // As in HueToColor, i = 6 only for h = 360 and repeats sector 0; h at or above 420, or
            // below -360, falls to the default grey v, v, v.
            int i = (int)Math.Floor(angle);
            float f = angle - i;
            float p = v * (1 - s);
            float q = v * (1 - s * f);
            float t = v * (1 - s * (1 - f));
            float vr, vg, vb;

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
            return Color.FromArgb(255, Clamp((int)(255 * vr)), Clamp((int)(255 * vg)), Clamp((int)(255 * vb)));
        }

        public static void GetWheelCoordinatesFromColor(byte r, byte g, byte b, out int x, out int y, out int fineX, out int fineY)
        {
            float h, s, v;
            ConvertRgbToHsv(r / 255f, g / 255f, b / 255f, out h, out s, out v);
            // Wheel 290x290 centred at 145,145: angle = hue (0 right, counter-clockwise), radius = s * 145; fine strip x = (1 - v) * 290.
            double rad = h * Math.PI / 180;
            x = 145 + (int)Math.Round(s * 145 * Math.Cos(rad));
            // The minus is there because screen y grows downward; pure red gives x = 290, y = 145,
            // fineX = 0.
            y = 145 - (int)Math.Round(s * 145 * Math.Sin(rad));
            fineX = (int)Math.Round((1 - v) * 290);
            fineY = 0;
        }

        private static byte Clamp(int i)
        {
            return (byte)(i < 0 ? 0 : (i > 255 ? 255 : i));
        }
    }
}
