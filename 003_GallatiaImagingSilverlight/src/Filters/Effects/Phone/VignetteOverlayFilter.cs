/*
 * Variant of the vignette that shares the base class's algorithm but carries its own presets,
 * defaults, lookup table and property set, and starts in light mode. Its fields and properties
 * have the same names as the base ones, so they hide them. Its Apply override therefore reads this
 * class's Center, Size, Smoothness, Variance and colour, not the base values. The base constructor
 * runs first and does its own setup before this constructor replaces the hiding members. Variance
 * is marked hidden, and every one of the ten presets sets it to 0.
 */
using System.Collections.Generic;
using System.Windows;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Only IsLight is shared with the base class. Every other member used by Apply is redeclared
    /// here.
    /// </summary>
    public class VignetteOverlayFilter : VignetteFilter
    {
        /// <summary>
        /// The implicit base constructor has already filled the base presets and lookup table and
        /// called SetPropertyStorageAndInitValues. This constructor fills this class's hiding
        /// copies and calls it again.
        /// </summary>
        public VignetteOverlayFilter()
        {
            // Ten presets. Their centres sit near the top, middle or bottom edge, and all of them
            // disable noise with Variance 0.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>
                           {
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "faintly",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.56},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "emphasis",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0)},
                                           {"Size", 0.62},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "lush grass",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0)},
                                           {"Size", 0.72},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0.00d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 83, 255, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "soft Sun",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 1)},
                                           {"Size", 0.6},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 255, 196, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "sunglasses",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 1)},
                                           {"Size", 0.6},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "azure sea",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0)},
                                           {"Size", 0.62},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 123, 196, 249)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "focus point",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.45)},
                                           {"Size", 0.26},
                                           {"Smoothness", 0.95},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 24, 31, 68)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "strong focus",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.21)},
                                           {"Size", 0.26},
                                           {"Smoothness", 0.75},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 8, 8, 8)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "brimstone",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.07)},
                                           {"Size", 0.62},
                                           {"Smoothness", 0.46},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 202, 34, 34)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "everlight",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.45)},
                                           {"Size", 0.26},
                                           {"Smoothness", 0.95},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 231, 212, 25)}
                                       })
                               };
            // A separate 1024-byte table from the base class's, laid out the same way: R, G and B
            // of each Overlay result at offsets 0 to 2, four bytes per grey level.
            lut = new byte[1024];
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            // Light mode makes Apply pull each edge pixel toward its Overlay lookup value instead
            // of toward the flat colour. Set before SetPropertyStorageAndInitValues runs.
            IsLight = true;
            SetPropertyStorageAndInitValues(this);

        }

        /// <summary>
        /// Always true, as in the base. Progress is reported once, with 100, at the end of Apply.
        /// </summary>
        public override bool MustReportProgress {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Hides the base list. The Presets override below returns this one.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;

        /// <summary>
        /// Hides the base table. This class's Apply fills and reads only this one.
        /// </summary>
        private byte[] lut;

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }

        public override string Name
        {
            get { return "Vignette Light"; }
        }

        public override string Info
        {
            get { return "Vignetting using light"; }
        }

        /// <summary>
        /// Hides the base Center. Apply multiplies X by width and Y by height, so values are
        /// fractions of the image.
        /// </summary>
        [PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
        public Point Center { get; set; }

        /// <summary>
        /// Default 0.45. With Smoothness 0.46 this gives inner 0.243 and outer 0.657.
        /// </summary>
        [DoubleProperty(Name = "Size", DisplayOrder = 1, Min = 0, Max = 2, DefaultValue = 0.45, Info = "")]
        public double Size { get; set; }

        [DoubleProperty(Name = "Smoothness", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0.46, Info = "")]
        public double Smoothness { get; set; }

        /// <summary>
        /// Hide = true is set on this attribute. Variance still feeds the noise path in Apply if a
        /// caller sets it.
        /// </summary>
        [DoubleProperty(Name = "Variance", DisplayOrder = 3, Min = 0, Max = 1, DefaultValue = 0, Info = "", Hide=true)]
        public double Variance { get; set; }

        
        private System.Windows.Media.Color _color;

        /// <summary>
        /// Separate backing field and property from the base colour. Apply reads this field.
        /// </summary>
        [ColorProperty(Name="Color", DisplayOrder=4, DefaultValue = 0xfff3bb00, Info = "")]
        public System.Windows.Media.Color FilterColor { get { return _color; } set { _color = value; } }

        /// <summary>
        /// Same per-pixel logic as the base Apply, rebound to this class's fields. It leaves pixels
        /// inside the inner ellipse unchanged and blends the rest by a weight m in 0..256.
        /// </summary>
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] pixelsSource = bitmap.Pixels;
            int[] pixelsDest = result.Pixels;
            var width = bitmap.Width;
            var height = bitmap.Height;
            // Per-axis scaling makes the distance relative to each side, so the shape is an
            // ellipse stretched to the image.
            var invWidth = 1f / (float)width;
            var invHeight = 1f / (float)height;

            // fr, fg and fb are used only in the non-light branch. With IsLight at its constructor
            // value, only the lookup table matters.
            var filterColor = ColorHelper.IntFromColor(_color);
            var fr = (filterColor >> 16) & 0xff;
            var fg = (filterColor >> 8) & 0xff;
            var fb = filterColor & 0xff;

            // The table is rebuilt on every call, so a changed colour takes effect on the next
            // Apply.
            for (int i = 0; i < 256; i++)
            {
                int n = PixelUtils.CombinePixels(unchecked((int)0xff000000) | i << 16 | i << 8 | i, filterColor, PixelUtils.Overlay);
                lut[i << 2] = (byte) ((n >> 16) & 0xff);
                lut[(i << 2) + 1] = (byte) ((n >> 8) & 0xff);
                lut[(i << 2) + 2] = (byte) (n & 0xff);
            }

            // The "sunglasses" preset's Y of 1 puts cy at height, one row below the last pixel
            // row.
            int cx = (int)((float)width * Center.X);
            int cy = (int)((float)height * Center.Y);

            float smoothness = (float)Smoothness;
            float size = (float)Size;
            float inner = (1f - smoothness)*size;
            float outer = (1f + smoothness)*size;
            // For the "focus point" preset (Size 0.26, Smoothness 0.95), inner is 0.013 and outer
            // is 0.507, so the fade starts almost at the centre.
            float innersq = inner*inner;
            float deltaoi = outer - inner;
            // The float division yields infinity when the band width is 0. Pixels past inner then
            // clamp to full strength.
            float invDeltaoi = 1f / deltaoi;

            // All presets give 0 here, so rnd stays null and no noise is fetched.
            int variance = (int) (Variance*256);
            bool light = IsLight;
            byte[] rnd = null;
            if (variance > 0)
            {
                // A null noise array returns result with no pixel written.
                rnd = this.GetCachedNoise(width, height, variance, 4, progressCallback);
                if (rnd == null)
                    return result;
            }

            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int argb = pixelsSource[index];
                    int a = argb & unchecked((int)0xff000000);
                    int r = (byte) (argb >> 16);
                    int g = (byte) (argb >> 8);
                    int b = (byte) (argb);
                    float dx = cx - x;
                    float dy = cy - y;
                    dx *= invWidth;
                    dy *= invHeight;
                    // Squared normalised distance. Comparing it with innersq avoids a square root
                    // for inner pixels.
                    float dxy = dx*dx + dy*dy;
                    if (dxy > innersq)
                    {
                        var distance = ImageMath.SqrtFast(dxy);
                        // At a distance equal to Size the ratio is 0.5 and f becomes 0.25. At
                        // outer and beyond, f is 1.
                        float f = (distance - inner)*invDeltaoi;
                        f *= f;
                        if (f > 1)
                            f = 1;
                        int noise;
                        if (variance == 0)
                            noise = 256;
                        else
                        {
                            // Only reached when variance is above 0. The noise then lowers the
                            // weight for bytes below 128, down to 256 − variance at bytes of 64 or
                            // less.
                            noise = rnd[index];
                            noise -= 64;
                            if (noise < 0)
                                noise = 0;
                            noise *= 4;
                            noise = ((noise*variance) >> 8) + 256 - variance;
                            if (noise > 256)
                                noise = 256;
                        }
                        // With no noise, m = f × 256. For example, f = 0.25 gives 64.
                        int m = (int)(f * noise);  
                        if (light)
                        {
                            // Each channel indexes its own slot using its own value. With m = 256
                            // the channel is replaced outright by the lookup value.
                            var lr = lut[r << 2];
                            var lg = lut[(g << 2) + 1];
                            var lb = lut[(b << 2) + 2];
                            r += ((lr - r)*m) >> 8;
                            g += ((lg - g)*m) >> 8;
                            b += ((lb - b)*m) >> 8;
                        }
                        else
                        {
                            // Flat blend toward the colour. With m = 256 the pixel becomes exactly
                            // fr, fg, fb.
                            r += ((fr - r)*m) >> 8;
                            g += ((fg - g)*m) >> 8;
                            b += ((fb - b)*m) >> 8;

                        }
                        // The source alpha is restored.
                        argb = a | r << 16 | g << 8 | b;
                    }
                    pixelsDest[index] = argb;
                    index++;
                }
            }

            // A single completion report. No intermediate progress is sent from the pixel loop.
            if (progressCallback != null)
                progressCallback.Invoke(UserInterface, 100, null);
            return result;
        }


        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            // Copies the pixels straight across with no effect applied.
            System.Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
            return result;
        }

        /// <summary>
        /// Output size always equals input size, which the shared index in Apply depends on.
        /// </summary>
        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
