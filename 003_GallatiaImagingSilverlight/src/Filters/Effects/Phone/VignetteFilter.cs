/*
 * Darkens or tints an image toward a colour in an elliptical band around a chosen centre, and
 * leaves the inside of the ellipse untouched. The constructor fills a table of named presets keyed
 * by the public property names, and allocates a 1024-byte lookup table that Apply refills on every
 * call. Apply reads Center, Size, Smoothness, Variance, FilterColor and IsLight once, then makes a
 * single pass over the source pixels into result. Noise comes from GetCachedNoise only when
 * Variance is non-zero. The caller must pass a result bitmap whose pixel array is at least as long
 * as the source's.
 */
using System.Collections.Generic;
using System.Windows;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// The four attributed properties and FilterColor are the editable parameters. IsLight carries
    /// no property attribute and chooses between blending toward the flat colour and blending
    /// toward a per-level lookup.
    /// </summary>
    public class VignetteFilter : CacheBaseFilter
    {
        public VignetteFilter()
            : base(null)
        {
            // Each preset is a display name paired with values keyed by the C# property names
            // ("Center", not the attribute Name "center"). Variance values are fractions in 0..1
            // that Apply later scales by 256. There are nine presets.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>
                           {
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "soft",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.5},
                                           {"Smoothness", 0.63},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "strong",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.35},
                                           {"Smoothness", 0.9},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "dirty",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.35},
                                           {"Smoothness", 0.9},
                                           {"Variance", 0.72d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "sky",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.25, 0.79)},
                                           {"Size", 0.5},
                                           {"Smoothness", 1d},
                                           {"Variance", 0.8d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 180)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "fluffy dream",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.77, 0.78)},
                                           {"Size", 0.5},
                                           {"Smoothness", 1d},
                                           {"Variance", 0.80},
                                           {
                                               "FilterColor",
                                               System.Windows.Media.Color.FromArgb(255, 255, 236, 182)
                                               }
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "keyhole",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.36},
                                           {"Smoothness", 0.11},
                                           {"Variance", 0d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "sunny",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.1, 0.9)},
                                           {"Size", 1d},
                                           {"Smoothness", 0.4},
                                           {"Variance", 0.5d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 251, 255, 65)}
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "Tala's world",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.5},
                                           {"Smoothness", 1d},
                                           {"Variance", 0.80},
                                           {
                                               "FilterColor",
                                               System.Windows.Media.Color.FromArgb(255, 255, 255, 255)
                                               }
                                       }),
                               new KeyValuePair<string, Dictionary<string, object>>(
                                   "passion",
                                   new Dictionary<string, object>
                                       {
                                           {"Center", new Point(0.5, 0.5)},
                                           {"Size", 0.5},
                                           {"Smoothness", 1d},
                                           {"Variance", 0.8d},
                                           {"FilterColor", System.Windows.Media.Color.FromArgb(255, 247, 33, 0)}
                                       })
                               };
            // Four bytes per grey level, 256 levels. Slots 0, 1 and 2 of each group hold the R, G
            // and B results; slot 3 is never written.
            lut = new byte[1024];
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            // This call runs after the presets and the lookup table exist and the titles are set.
            SetPropertyStorageAndInitValues(this);
        }

        /// <summary>
        /// Always true. Apply reports progress once, with 100, when it finishes.
        /// </summary>
        public override bool MustReportProgress {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returned as-is by Presets, so callers receive this same list instance.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;

        /// <summary>
        /// Scratch lookup table shared across calls. It is overwritten at the start of each Apply,
        /// so concurrent Apply calls on one instance would write into the same array.
        /// </summary>
        private byte[] lut;

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }

        public override string Name
        {
            get { return "Classic Vignette"; }
        }

        public override string Info
        {
            get { return "Soft vignette"; }
        }

        /// <summary>
        /// Normalised position. Apply multiplies X by width and Y by height, so (0.5, 0.5) is the
        /// image centre.
        /// </summary>
        [PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
        public Point Center { get; set; }

        /// <summary>
        /// Radius of the band's midpoint in normalised units. At a distance exactly equal to Size,
        /// the blend factor works out to 0.25 whatever the smoothness.
        /// </summary>
        [DoubleProperty(Name = "Size", DisplayOrder = 1, Min = 0, Max = 2, DefaultValue = 0.56, Info = "")]
        public double Size { get; set; }

        /// <summary>
        /// Fraction of Size that the band spreads inward and outward. A value of 0 gives a hard
        /// edge; a value of 1 starts the fade at the centre itself.
        /// </summary>
        [DoubleProperty(Name = "Smoothness", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0.46, Info = "")]
        public double Smoothness { get; set; }

        /// <summary>
        /// Scaled by 256 in Apply. Any value below 1/256 truncates to 0 and turns noise off.
        /// </summary>
        [DoubleProperty(Name = "Variance", DisplayOrder = 3, Min = 0, Max = 1, DefaultValue = 0, Info = "")]
        public double Variance { get; set; }

        /// <summary>
        /// Defaults to false here, so this filter blends straight toward FilterColor unless a
        /// caller sets it.
        /// </summary>
        public bool IsLight { get; set; }

        private System.Windows.Media.Color _color;

        /// <summary>
        /// Backed by a plain field that Apply reads directly.
        /// </summary>
        [ColorProperty(Name="Color", DisplayOrder=4, DefaultValue = 0xff000000, Info = "")]
        public System.Windows.Media.Color FilterColor { get { return _color; } set { _color = value; } }

        /// <summary>
        /// Each output pixel is either copied unchanged (inside the inner ellipse) or moved toward
        /// a target colour by a weight m in 0..256. The target is FilterColor, or the lookup entry
        /// when IsLight is set. Alpha is always kept from the source.
        /// </summary>
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] pixelsSource = bitmap.Pixels;
            int[] pixelsDest = result.Pixels;
            var width = bitmap.Width;
            var height = bitmap.Height;
            // Distances are scaled per axis, so the vignette is an ellipse that follows the
            // image's aspect ratio. Its corners lie about 0.707 from a centred origin.
            var invWidth = 1f / (float)width;
            var invHeight = 1f / (float)height;

            // Split the packed ARGB colour into channels for the non-light blend.
            var filterColor = ColorHelper.IntFromColor(_color);
            var fr = (filterColor >> 16) & 0xff;
            var fg = (filterColor >> 8) & 0xff;
            var fb = filterColor & 0xff;

            // For each grey level i, store the Overlay combination of grey (i, i, i) with the
            // filter colour. Each channel is later looked up by its own value.
            for (int i = 0; i < 256; i++)
            {
                int n = PixelUtils.CombinePixels(unchecked((int)0xff000000) | i << 16 | i << 8 | i, filterColor, PixelUtils.Overlay);
                lut[i << 2] = (byte) ((n >> 16) & 0xff);
                lut[(i << 2) + 1] = (byte) ((n >> 8) & 0xff);
                lut[(i << 2) + 2] = (byte) (n & 0xff);
            }

            // Truncated to whole pixels.
            int cx = (int)((float)width * Center.X);
            int cy = (int)((float)height * Center.Y);

            float smoothness = (float)Smoothness;
            float size = (float)Size;
            // With Size 0.56 and Smoothness 0.46, inner is 0.3024, outer is 0.8176 and the band
            // width is 0.5152. Comparing against innersq lets most inner pixels skip the square
            // root.
            float inner = (1f - smoothness)*size;
            float outer = (1f + smoothness)*size;
            float innersq = inner*inner;
            float deltaoi = outer - inner;
            // When Smoothness or Size is 0, this float division gives infinity instead of
            // throwing. Pixels beyond inner then clamp to f = 1.
            float invDeltaoi = 1f / deltaoi;

            bool light = IsLight;

            // For example, 0.72 becomes 184. The noise array is fetched only when this is above
            // zero.
            int variance = (int) (Variance*256);
            byte[] rnd = null;
            if (variance > 0)
            {
                // A null result aborts the filter and returns result without writing any pixel.
                rnd = this.GetCachedNoise(width, height, variance, 4, progressCallback);
                if (rnd == null)
                    return result;
            }

            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Red, green and blue are unpacked as 0..255. Alpha stays in its shifted
                    // position so it can be ORed back unchanged.
                    int argb = pixelsSource[index];
                    int a = argb & unchecked((int)0xff000000);
                    int r = (byte) (argb >> 16);
                    int g = (byte) (argb >> 8);
                    int b = (byte) (argb);
                    float dx = cx - x;
                    float dy = cy - y;
                    dx *= invWidth;
                    dy *= invHeight;
                    float dxy = dx*dx + dy*dy;
                    // Pixels at or inside the inner ellipse fall through and are copied as-is.
                    if (dxy > innersq)
                    {
                        var distance = ImageMath.SqrtFast(dxy);
                        // The normalised position across the band is squared, which gives an
                        // ease-in. A pixel halfway across the band gets f = 0.25. Beyond outer, f
                        // clamps at 1.
                        float f = (distance - inner)*invDeltaoi;
                        f *= f;
                        if (f > 1)
                            f = 1;
                        int noise;
                        if (variance == 0)
                            noise = 256;
                        else
                        {
                            // Noise bytes at or below 64 clamp to 0 and the rest are multiplied by
                            // 4. The mix with variance keeps the result between 256 − variance and
                            // 256.
                            noise = rnd[index];
                            noise -= 64;
                            if (noise < 0)
                                noise = 0;
                            noise *= 4;
                            // With variance 184, a byte of 64 gives 72 and a byte of 128 gives
                            // 256. Every byte of 128 or more clamps to 256, leaving full strength.
                            noise = ((noise*variance) >> 8) + 256 - variance;
                            if (noise > 256)
                                noise = 256;

                        }
                        // The blend weight out of 256. For example, f = 0.25 with no noise gives
                        // 64.
                        int m = (int)(f * noise);  
                        // With m = 256 each channel becomes exactly its lookup entry.
                        if (light)
                        {
                            var lr = lut[r << 2];
                            var lg = lut[(g << 2) + 1];
                            var lb = lut[(b << 2) + 2];
                            r += ((lr - r)*m) >> 8;
                            g += ((lg - g)*m) >> 8;
                            b += ((lb - b)*m) >> 8;
                        }
                        else
                        {
                            // With r = 200, fr = 0 and m = 64, the step is (−200 × 64) >> 8 = −50,
                            // so r becomes 150. Results stay in 0..255 because m never exceeds
                            // 256.
                            r += ((fr - r)*m) >> 8;
                            g += ((fg - g)*m) >> 8;
                            b += ((fb - b)*m) >> 8;

                        }
                        // The channels never leave 0..255, so ORing them back into place cannot
                        // spill into neighbouring bytes.
                        argb = a | r << 16 | g << 8 | b;
                    }
                    pixelsDest[index] = argb;
                    index++;
                }
            }

            // Reported only after the whole image is written.
            if (progressCallback != null)
                progressCallback.Invoke(UserInterface, 100, null);
            return result;
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            // Copies the source pixels into result unchanged, so no vignette is drawn on this
            // path.
            System.Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
            return result;
        }

        /// <summary>
        /// Output keeps the source size, which matches Apply indexing both arrays with the same
        /// index.
        /// </summary>
        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
