/*
 * Recolours a 32-bit ARGB pixel buffer with one of 21 sets of per-channel tone curves, which can
 * be blended toward the next set. It also applies presaturation, optional darkening away from the
 * centre, and a final mix back to the source pixels. Apply first rebuilds a shared lookup table
 * from the control-point arrays through three SplineInterpolator instances. It then walks the
 * pixels with one running index, reading src and writing dst at the same position. For each pixel
 * the order is: saturation, table lookup, vignette, then the Amount mix against the untouched
 * input, with alpha carried through. The subclass at the end keeps this behaviour and changes only
 * its titles, name, info text and presets.
 */
using System.Collections.Generic;
using Gallatia.Imaging.Silverlight.Utilities;
using Gallatia.Imaging.FilterProperties;
using System;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Its settings are the five double properties below, and Apply reads them each time it runs.
    /// </summary>
    public class VintageFilter : SilverlightFilter
    {
        /// <summary>
        /// Named setting bundles, each keyed by property name (EffectNo, EffectMorph, Saturation,
        /// Vignette, Amount) with double values; built once in the constructor.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        /// <summary>
        /// Tone table with four bytes per input level 0-255: byte (i &lt;&lt; 2) + ch holds level
        /// i's curve output for channel ch, and offsets 0, 1 and 2 are read for red, green and
        /// blue. Apply rewrites it on every call, so it only reflects the latest settings.
        /// </summary>
        private byte[] lut = new byte[1024];

        #region Control points

        /// <summary>
        /// One entry per EffectNo value, indices 0-20, matching that property's Min and Max. Each
        /// entry holds three float arrays in red, green, blue order, each passed whole to
        /// SplineInterpolator.SetPoints; array lengths are even but differ between channels and
        /// entries.
        /// </summary>
        private float[][][] _controlPoints = new[] { new[] { // #1
                            new[] { 0f, 0f, 84f, 47f, 174f, 203f, 230f, 253f, 255f, 255f },
                            new[] { 0f, 0f, 72f, 51f, 192f, 208f, 255f, 255f },
                            new[] { 0f, 16f, 255f, 236f }
                        }, new[] { // #2
                            new[] { 0f, 0f,  83f, 82f,  93f, 106f,  255f, 255f },
                            new[] { 0f, 0f,  108f, 106f,  123f, 135f,  255f, 255f },
                            new[] { 0f, 0f,  94f, 92f,  122f, 114f,  255f, 255f }
                        }, new[] { // #3
                            new[] { 0f, 0f,  102f, 90f,  111f, 108f,  255f, 255f },
                            new[] { 0f, 0f,  83f, 73f,  93f, 90f,  255f, 255f },
                            new[] { 0f, 0f,  86f, 100f,  121f, 118f,  255f, 255f }
                        }, new[] { // #4
                            new[] { 0f, 0f,  81f, 94f,  96f, 125f,  255f, 255f },
                            new[] { 0f, 0f,  75f, 107f,  86f, 129f,  255f, 255f },
                            new[] { 0f, 0f,  39f, 139f,  58f, 168f,  255f, 255f }
                        }, new[] { // #5
                            new[] { 0f, 0f,  74f, 66f,  103f, 132f,  255f, 255f },
                            new[] { 0f, 0f,  83f, 76f,  94f, 104f,  255f, 255f },
                            new[] { 0f, 0f,  40f, 53f,  80f, 83f,  255f, 255f }
                        }, new[] { // #6
                            new[] { 0f, 0f,   69f, 47f,  178f, 227f,   255f, 255f },
                            new[] { 0f, 0f,   67f, 81f,  196f, 217f,   255f, 255f },
                            new[] { 0f, 22f,  255f, 220f }
                        }, new[] { // #7
                            new[] { 0f, 0f,  64f, 40f,  128f, 125f,  175f, 190f,  255f, 255f },
                            new[] { 0f, 0f,  128f, 146f,  255f, 255f },
                            new[] { 0f, 0f,  255f, 255f }
                        }, new[] { // #8
                            new[] { 0f, 0f,  64f, 40f,  128f, 125f,  175f, 190f,  255f, 255f },
                            new[] { 0f, 0f,  128f, 146f,  255f, 255f },
                            new[] { 0f, 61f,  136f, 152f,  255f, 242f }
                        }, new[] { // #9
                            new[] { 0f, 0f,  69f, 47f,  185f, 210f,  255f, 255f },
                            new[] { 0f, 0f,  74f, 64f,  196f, 217f,  255f, 255f },
                            new[] { 0f, 34f,  28f, 35f,  215f, 211f,  255f, 255f }
                        }, new[] { //#10
                            new[] { 0f, 0f,  73f, 33f,  128f, 125f,  172f, 204f,  255f, 255f },
                            new[] { 0f, 0f,  73f, 49f,  129f, 128f,  189f, 213f,  255f, 255f },
                            new[] { 0f, 27f,  63f, 61f,  155f, 189f,  255f, 234f }
                        }, new[] { //#11
                            new[] { 0f, 0f,  77f, 56f,  157f, 177f,  255f, 255f },
                            new[] { 0f, 0f,  90f, 45f,  174f, 176f,  255f, 255f },
                            new[] { 0f, 0f,  150f, 108f,  255f, 255f }
                        }, new[] { //#12
                            new[] { 0f, 0f,  63f, 40f,  184f, 200f,  236f, 255f },
                            new[] { 0f, 0f,  116f, 133f,  255f, 255f },
                            new[] { 0f, 49f,  68f, 120f,  208f, 191f,  255f, 215f }
                        }, new[] { //#13
                            new[] { 0f, 0f,  70f, 59f,  196f, 247f,  255f, 255f },
                            new[] { 0f, 0f,  132f, 157f,  255f, 255f },
                            new[] { 1f, 55f,  236f, 255f }
                        }, new[] { //#14
                            new[] { 0f, 11f,  50f, 34f,  178f, 190f,  255f, 255f },
                            new[] { 11f, 11f,  180f, 167f,  239f, 242f },
                            new[] { 0f, 18f,  114f, 135f,  255f, 223f }
                        }, new[] { //#15
                            new[] { 14f, 0f,  78f, 50f,  202f, 215f,  255f, 240f },
                            new[] { 7f, 0f,  111f, 128f,  255f, 241f },
                            new[] { 0f, 38f,  89f, 103f,  191f, 157f,  255f, 206f }
                        }, new[] { //#16
                            new[] { 0f, 0f,  34f, 23f,  181f, 202f,  255f, 241f },
                            new[] { 0f, 0f,  218f, 214f,  255f, 235f },
                            new[] { 0f, 29f,  252f, 227f, }
                        }, new[] { //#17
                            new[] { 0f, 0f,  56f, 22f,  211f, 255f },
                            new[] { 0f, 0f,  56f, 39f,  208f, 226f,  255f, 255f },
                            new[] { 0f, 20f,  255f, 235f }
                        }, new[] { //#18
                            new[] { 0f, 0f,  88f, 112f,  198f, 197f,  255f, 255f },
                            new[] { 0f, 0f,  150f, 142f,  255f, 255f },
                            new[] { 0f, 0f,  110f, 104f,  210f, 187f,  255f, 255f }
                        }, new[] { //#19
                            new[] { 0f, 0f,  140f, 128f,  255f, 255f },
                            new[] { 0f, 0f,  121f, 127f,  255f, 255f },
                            new[] { 0f, 0f,  64f, 87f,  168f, 174f,  255f, 255f }
                        }, new[] { //#20
                            new[] { 0f, 12f,  31f, 33f,  100f, 131f,  172f, 199f,  190f, 223f,  255f, 255f},
                            new[] { 0f, 10f,  12f, 14f,  38f, 41f,  188f, 214f,  255f, 255f},
                            new[] { 0f, 16f,  24f, 28f,  72f, 86f,  151f, 167f,  255f, 223f}
                        }, new[] { // #21
                            new[] { 0f, 0f,  69f, 60f, 112f, 121f, 179f, 206f,  220f, 255f},
                            new[] { 0f, 0f,  70f, 69f,  182f, 189f,  255f, 255f},
                            new[] { 0f, 24f,  46f, 59f,  180f, 158f, 247f, 255f}
                        }};

        #endregion

        /// <summary>
        /// One interpolator per channel, reused for both the base curves and the morph-target
        /// curves; each SetPoints call in Apply replaces the points it held.
        /// </summary>
        private SplineInterpolator[] interpolators = new[] { new SplineInterpolator(), new SplineInterpolator(), new SplineInterpolator() };

        public VintageFilter()
            : base(null)
        {
            // Each preset picks an EffectNo index into _controlPoints; EffectMorph is nonzero only
            // in "moondance", so the others use one curve set unblended.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
            {
                {   new KeyValuePair<string, Dictionary<string, object>>("San Antonio",  
                    new Dictionary<string, object>(){{"EffectNo",7d},{"EffectMorph",0d},{"Saturation",0.37},{"Vignette",0.9},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("nostalgia",  
                    new Dictionary<string, object>(){{"EffectNo",1d},{"EffectMorph",0d},{"Saturation",0.3},{"Vignette",0.4},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Sunny",  
                    new Dictionary<string, object>(){{"EffectNo",1d},{"EffectMorph",0d},{"Saturation",0.65},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Shire",  
                    new Dictionary<string, object>(){{"EffectNo",2d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("moondance",  
                    new Dictionary<string, object>(){{"EffectNo",3d},{"EffectMorph",0.68},{"Saturation",0.68},{"Vignette",0.4},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Denham's moon",  
                    new Dictionary<string, object>(){{"EffectNo",3d},{"EffectMorph",0d},{"Saturation",0.68},{"Vignette",0.4},{"Amount",0.7}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Mia's world",  
                    new Dictionary<string, object>(){{"EffectNo",4d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("70's",  
                    new Dictionary<string, object>(){{"EffectNo",5d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("lush lullaby",  
                    new Dictionary<string, object>(){{"EffectNo",6d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Ella",  
                    new Dictionary<string, object>(){{"EffectNo",8d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("sapphire sea",  
                    new Dictionary<string, object>(){{"EffectNo",9d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Stella",  
                    new Dictionary<string, object>(){{"EffectNo",10d},{"EffectMorph",0d},{"Saturation",0.4},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("cool Jack",  
                    new Dictionary<string, object>(){{"EffectNo",11d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Lena",  
                    new Dictionary<string, object>(){{"EffectNo",12d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Agnes",  
                    new Dictionary<string, object>(){{"EffectNo",13d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Iva",  
                    new Dictionary<string, object>(){{"EffectNo",14d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("I <3 U",  
                    new Dictionary<string, object>(){{"EffectNo",15d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Nightwolf",  
                    new Dictionary<string, object>(){{"EffectNo",16d},{"EffectMorph",0d},{"Saturation",0.42},{"Vignette",0.8},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("Scorpion",  
                    new Dictionary<string, object>(){{"EffectNo",17d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("brrrr",  
                    new Dictionary<string, object>(){{"EffectNo",18d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("catwalk",  
                    new Dictionary<string, object>(){{"EffectNo",19d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0.4},{"Amount",1d}}
                    )  },
                {   new KeyValuePair<string, Dictionary<string, object>>("1954",  
                    new Dictionary<string, object>(){{"EffectNo",20d},{"EffectMorph",0d},{"Saturation",1d},{"Vignette",0d},{"Amount",1d}}
                    )  }       
            };

            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            TitleDefaultSettings = "60's: default";

            // Runs after the presets and titles are set; a subclass constructor runs after this
            // one and may call it again.
            SetPropertyStorageAndInitValues(this);
        }
        /// <summary>
        /// Apply reports progress once, with 100, after the whole image is written.
        /// </summary>
        public override bool MustReportProgress
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the field itself, so every caller gets the same list instance.
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get
            {
                return _presets;
            }
        }
        public override string Name
        {
            get
            {
                return "Vintage";
            }
        }
        public override string Info
        {
            get
            {
                return "Various cross-processing/vintage filters";
            }
        }

        /// <summary>
        /// Shown as "Presaturate" because Apply adjusts saturation before the tone curves. 1 leaves
        /// colours unchanged, 0 reduces each pixel to its luma, and the 0.8 default pulls colours
        /// partway toward gray.
        /// </summary>
        [DoublePropertyAttribute(Name = "Presaturate", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0.8, DisplayFormat = "0%", Info = "")]
        public virtual double Saturation { get; set; }

        /// <summary>
        /// Fraction of entry EffectNo + 1 mixed into the table; it has no effect when EffectNo
        /// selects the last entry, 20.
        /// </summary>
        [DoublePropertyAttribute(Name = "Remix (Mixes with next preset)", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 0, Info = "", Hide = true)]
        public virtual double EffectMorph { get; set; }

        /// <summary>
        /// Scales how strongly pixels away from the centre darken; exactly 0 takes the loop without
        /// distance math.
        /// </summary>
        [DoublePropertyAttribute(Name = "Vignette", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0, DisplayFormat = "0%", Info = "")]
        public virtual double Vignette { get; set; }

        /// <summary>
        /// Mix between processed and original colour: 1 gives the full effect and 0 returns the
        /// source colours. The mix runs after the vignette, so lowering it fades the vignette too.
        /// </summary>
        [DoublePropertyAttribute(Name = "Total Amount", DisplayOrder = 3, Min = 0, Max = 1, DefaultValue = 1, DisplayFormat = "0%", Info = "")]
        public virtual double Amount { get; set; }

        /// <summary>
        /// Index into _controlPoints; Apply truncates it with an int cast, so 3.7 selects entry 3.
        /// </summary>
        [DoublePropertyAttribute(Name = "Effect Number", DisplayOrder = 4, Min = 0, Max = 20, DefaultValue = 0, Info = "", Hide = true)]
        public virtual double EffectNo { get; set; }

        /// <summary>
        /// Uses one running index for both buffers, so result.Pixels must hold at least width ×
        /// height entries in the same row-by-row layout as the source. Returns the result bitmap it
        /// was given.
        /// </summary>
        public override BitmapBase Apply(
            BitmapBase bitmap,
            BitmapBase result,
            ProgressHandler progressCallback)
        {
            int[] src = bitmap.Pixels;
            int[] dst = result.Pixels;
            int width = bitmap.Width;
            int height = bitmap.Height;

            float effectno = (float)EffectNo;
            float[][] pts = _controlPoints[(int)effectno];

            // Base pass: for each channel, evaluate the spline at every integer level 0-255, clamp
            // to 0-255 and truncate into a byte, so 127.9 is stored as 127.
            for (int ch = 0; ch < 3; ch++)
            {
                SplineInterpolator interpolator = interpolators[ch];
                interpolator.SetPoints(pts[ch]);

                for (int i = 0; i < 256; i++)
                {
                    double f = interpolator.Interpolate(i);
                    if (f < 0)
                        f = 0;
                    if (f > 255)
                        f = 255;

                    // Channel ch lands at offset ch inside the level's four-byte group, which is
                    // where the pixel loops read it.
                    lut[(i << 2) + ch] = (byte)f;
                }
            }

            // Morph example: with morph 0.25, a base output of 100 and a next-entry output of 200,
            // the stored value is 200 × 0.25 + 100 × 0.75 = 125. With morph 0, or on the last
            // entry, this pass is skipped and the base table stays as built.
            int nextEffectno = (int)effectno + 1;
            float morph = (float)EffectMorph;

            if ((nextEffectno < _controlPoints.GetLength(0)) && (morph > 0))
            {
                pts = _controlPoints[nextEffectno];

                for (int ch = 0; ch < 3; ch++)
                {
                    SplineInterpolator interpolator = interpolators[ch];
                    interpolator.SetPoints(pts[ch]);

                    for (int i = 0; i < 256; i++)
                    {
                        double f = interpolator.Interpolate(i);
                        if (f < 0)
                            f = 0;
                        if (f > 255)
                            f = 255;

                        // Reads the base value still in the table, so it depends on the first pass
                        // having run. A weighted mean of two 0-255 values with morph in 0-1 stays
                        // in byte range.
                        lut[(i << 2) + ch] = (byte)(f * morph + lut[(i << 2) + ch] * (1 - morph));
                    }
                }

            }

            int rr, r,
            g, b,
            ir, ig, ib;

            // Offset from 256, so Saturation 1 gives 0 (no change) and Saturation 0 gives -256.
            // Example: Saturation 0.5 gives 128 - 256 = -128.
            int saturation = (int)(Saturation * 256);
            saturation -= 256;

            // Vignette 0-1 scaled to a 0-256 fade weight, e.g. 0.9 gives 230.4.
            float v = (float)Vignette * 256;
            float a = 0.35f, b2 = 0.9f;
            float dmin = width > height ? height : width;
            // Horizontal and vertical offsets are divided by width and height separately, so the
            // falloff follows the image's aspect ratio. An edge midpoint sits at distance 0.5, and
            // a corner at about sqrt(0.5² + 0.5²) ≈ 0.707.
            float wscale = 1f / width, hscale = 1f / height;

            // With a = 0.35 and b2 = 0.9, _i = 0.035 and _o = 0.665 in normalised distance. Pixels
            // within _i of the centre are untouched, and beyond it the fade grows with the square
            // of (d - _i) / 0.63; _di is about 1.587.
            float _i = (1 - b2) * a, _o = (1 + b2) * a;
            float _is = _i * _i;
            float _delta = _o - _i;
            float _di = 1f / _delta;

            // The shift rounds down, so for width 5 the centre column is x = 2.
            int halfW = width >> 1, halfH = height >> 1;

            // Amount as a 0-256 weight; 0.7 gives 179.
            int intensity = (int)(Amount * 256);

            // With v at 0, fade would be 0 and f 256, so (r * 256) >> 8 returns r unchanged. This
            // loop gives the same output without the per-pixel distance work.
            if (v == 0)
            {
                int i = 0;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int argb = src[i];
                        // Alpha is kept in place and ORed back unchanged; the byte casts take the
                        // low eight bits of each shifted colour field.
                        int a2 = argb & unchecked((int)0xff000000);
                        r = (byte)(argb >> 16);
                        g = (byte)(argb >> 8);
                        b = (byte)(argb);
                        ir = r; ig = g; ib = b;

                        // The weights sum to 32768, so >> 15 divides by it. The ratios are about
                        // 0.2126, 0.7152 and 0.0722, the Rec. 709 luma weights.
                        rr = (r * 6966 + g * 23436 + b * 2366) >> 15; // /32768;

                        // Moves each channel from the luma by saturation / 256 of its distance.
                        // Example: r = 200, rr = 150, saturation = -128 gives (50 × -128) >> 8 =
                        // -25, so r becomes 175; saturation -256 gives r = rr.
                        r += (((r - rr) * saturation) >> 8);
                        g += (((g - rr) * saturation) >> 8);
                        b += (((b - rr) * saturation) >> 8);

                        // Positive saturation can push channels outside 0-255. Clamping keeps them
                        // valid table levels, since 256 << 2 = 1024 would fall outside the
                        // 1024-byte table.
                        if (r < 0)
                            r = 0;
                        if (r > 255)
                            r = 255;
                        if (g < 0)
                            g = 0;
                        if (g > 255)
                            g = 255;
                        if (b < 0)
                            b = 0;
                        if (b > 255)
                            b = 255;

                        // Channel offsets 0, 1 and 2 select each channel's own curve for that
                        // level.
                        r = lut[r << 2];
                        g = lut[(g << 2) + 1];
                        b = lut[(b << 2) + 2];

                        // Integer mix with the pre-saturation originals saved in ir, ig and ib.
                        // Example: intensity 179, r = 200, ir = 100 gives (35800 >> 8) + (7700 >>
                        // 8) = 139 + 30 = 169.
                        r = ((r * intensity) >> 8) + ((ir * (256 - intensity)) >> 8);
                        g = ((g * intensity) >> 8) + ((ig * (256 - intensity)) >> 8);
                        b = ((b * intensity) >> 8) + ((ib * (256 - intensity)) >> 8);

                        // Reassembles ARGB. Each channel is at most 255 after the mix, so the
                        // fields do not overlap.
                        dst[i] = (a2 | (r << 16) | (g << 8) | b);
                        i++;
                    }
                }
            }
            else
            {
                int i = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int argb = src[i];
                        int a2 = argb & unchecked((int)0xff000000);
                        r = (byte)(argb >> 16);
                        g = (byte)(argb >> 8);
                        b = (byte)(argb);
                        ir = r; ig = g; ib = b;

                        rr = (r * 6966 + g * 23436 + b * 2366) >> 15; // /32768;

                        r += (((r - rr) * saturation) >> 8);
                        g += (((g - rr) * saturation) >> 8);
                        b += (((b - rr) * saturation) >> 8);

                        if (r < 0)
                            r = 0;
                        if (r > 255)
                            r = 255;
                        if (g < 0)
                            g = 0;
                        if (g > 255)
                            g = 255;
                        if (b < 0)
                            b = 0;
                        if (b > 255)
                            b = 255;

                        r = lut[r << 2];
                        g = lut[(g << 2) + 1];
                        b = lut[(b << 2) + 2];

                        // Offset from the centre, scaled to fractions of the image size, before
                        // taking the squared distance.
                        float dx = halfW - (float)x;
                        float dy = halfH - (float)y;
                        dx *= wscale; dy *= hscale;
                        float _d2 = dx * dx + dy * dy;

                        // Comparing squared values skips the square root for pixels inside the
                        // untouched inner radius, where _d2 ≤ 0.035² = 0.001225.
                        if (_d2 > _is)
                        {
                            float _d = ImageMath.SqrtFast(_d2);
                            // Edge midpoint example at d = 0.5 with Vignette 0.9: (0.465 / 0.63)²
                            // ≈ 0.545, times 230.4 ≈ 125.6, so f = 256 - 125 = 131 and channels
                            // drop to about half.
                            float fade = (_d - _i) * _di;
                            fade *= fade;
                            fade *= v;
                            // The cap keeps f from going negative. At a corner (d ≈ 0.707,
                            // Vignette 0.9), fade is about 262 and is capped to 256, so f is 0 and
                            // the pixel goes black before the Amount mix.
                            if (fade > 256) fade = 256;
                            int f = (int)fade;
                            f = 256 - f;
                            r = (r * f) >> 8;
                            g = (g * f) >> 8;
                            b = (b * f) >> 8;
                        }

                        // This mix uses the source colours, so with Amount below 1 darkened edges
                        // still keep part of the original brightness.
                        r = ((r * intensity) >> 8) + ((ir * (256 - intensity)) >> 8);
                        g = ((g * intensity) >> 8) + ((ig * (256 - intensity)) >> 8);
                        b = ((b * intensity) >> 8) + ((ib * (256 - intensity)) >> 8);
                        dst[i] = (a2 | (r << 16) | (g << 8) | b);

                        i++;
                    }
                }
            }

            // The callback is called with the filter's UserInterface and 100 once the loops
            // finish.
            if (progressCallback != null) // update the UI
            {
                progressCallback(base.UserInterface, 100f, null);
            }

            return result;
        }

        /// <summary>
        /// A constant input comes back unchanged: all source pixels are copied to result, and color
        /// and progressCallback are not used. result.Pixels must be at least as long as
        /// bitmap.Pixels.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Inherits every setting, the control points and Apply unchanged; only the display texts and
    /// presets differ.
    /// </summary>
    public class CrossC41Filter : VintageFilter
    {
        /// <summary>
        /// The VintageFilter constructor runs first and builds its preset list and titles. This
        /// body then replaces the titles and calls SetPropertyStorageAndInitValues a second time.
        /// </summary>
        public CrossC41Filter()
        {
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            TitleDefaultSettings = "default";
            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get
            {
                return "C41 Cross Processing";
            }
        }

        public override string Info
        {
            get
            {
                return "C41 cross processing";
            }
        }

        /// <summary>
        /// Reports no presets, so the list the base constructor built is not exposed through this
        /// property.
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get
            {
                return null;
            }
        }
    }
}
