/*
 * Turns a photo into an aged sepia print with a dark vignette and mottled stains. Apply reads each
 * source pixel once in raster order and takes its luminance. It scales that by a falloff from the
 * image centre and by a cached noise value, tints it with fixed sepia weights, then blends the
 * tone back over the original colour by the Wear amount. The noise buffer comes from the
 * CacheBaseFilter helpers, keyed by width, height, Time and Quality, so moving only the other
 * sliders reuses it.
 */
using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;



namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Simulate old faded photo
    /// </summary>
    public class OldPhotoFilter : CacheBaseFilter
    {
        /// <summary>
        /// Each entry pairs a preset label with values whose keys spell the property names declared
        /// below.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        private ProgressData _progressData;

        public OldPhotoFilter()
            : base(null)
        {
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
            {
                new KeyValuePair<string, Dictionary<string, object>>("ancient", new Dictionary<string,object>(){{"StainStrength", 1.0}, {"Time",  300.0}, {"Quality", 7.0}, {"Age", -1.0}, {"Wear", 1.0}}),
                new KeyValuePair<string, Dictionary<string, object>>("old clean", new Dictionary<string,object>(){{"StainStrength", 0.0}, {"Time", 300.0}, {"Quality", 7.0}, {"Age", -11.0}, {"Wear", 1.0}}),
                new KeyValuePair<string, Dictionary<string, object>>("preserved", new Dictionary<string,object>(){{"StainStrength", 0.23}, {"Time",  300.0}, {"Quality", 7.0}, {"Age", -1.0}, {"Wear", 0.73}}),
            };

            // Passed to the callback only once per Apply, just before noise that is not yet cached
            // gets built, so that phase can carry its own label.
            _progressData = new ProgressData { PhaseCompleted = true, PhaseName = "Creating stains..." };

            // the unimportant part
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            SetPropertyStorageAndInitValues(this);
        }

        public override bool MustReportProgress
        {
            get { return true; }
        }

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }

        public override string Name
        {
            get { return "Old Photo"; }
        }

        public override string Info
        {
            get { return "Flexible photo aging manipulation"; }
        }

        [DoublePropertyAttribute(Name = "Stain Strength", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0.75, Info = "")]
        public double StainStrength
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Stain Pattern (different stains)", DisplayOrder = 1, Min = 00, Max = 700, DefaultValue = 300, Info = "")]
        public double Time
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Stain Quality", DisplayOrder = 2, Min = 1, Max = 7, DefaultValue = 7, DisplayFormat = "0", Info = "")]
        public double Quality
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Age", DisplayOrder = 3, Min = -15, Max = 10, DefaultValue = -0.5, Info = "")]
        public double Age
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Color Wear", DisplayOrder = 4, Min = 0, Max = 1, DefaultValue = 0.85, Info = "")]
        public double Wear
        {
            get;
            set;
        }


        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] src = bitmap.Pixels;
            int[] dst = result.Pixels;

            // Maps Age to the squared radius where the vignette reaches zero tone. The default
            // -0.5 gives 0.405, the preset -11 gives 0.51 and the maximum 10 gives 0.3. Since len
            // reaches 0.5 at the corners, any value under 0.5 clamps the corners to black.
            float age = -(float)Age / 100 + 0.4f;
            // Fixed-point blend weight from 0 to 256: Wear 1 gives 256, so the sepia tone fully
            // replaces the colour, and Wear 0 keeps the original.
            int colorWear = (int)(Wear * 256);

            int n = dst.Length;
            int w = bitmap.Width, h = bitmap.Height;
            float iw = 1.0f / w, ih = 1.0f / h;

            uint time = (uint)Time;

            float stainFilter = (float)StainStrength / 255;

            int x = 0, y = 0;

            // Signals the stain phase only when the noise for this size, pattern and quality has
            // to be generated.
            if (!HasCachedNoise(w, h, (int)time, (int)Quality) && progressCallback != null)
                progressCallback(UserInterface, 100, _progressData);

            byte[] noise = GetCachedNoise(w, h, (int)time, (int)Quality, progressCallback);


            if (noise == null)
                return result; // the call was canceled

            x = 0;
            for (y = 0; y < h; y++)
            {
                for (int i = 0; i < w; i++)
                {
                    // Reports every 2048 pixels; a true return from the callback stops here,
                    // leaving only the pixels before x written.
                    if (progressCallback != null)
                        if ((x % 2048) == 0)
                            if (progressCallback(UserInterface, 100 * x / n, null))
                                return result;

                    int rgb = src[x];
                    byte a = (byte)(rgb >> 24);
                    int r = (byte)(rgb >> 16);
                    int g = (byte)(rgb >> 8);
                    int b = (byte)(rgb);

                    // cx and cy are offsets from the image centre in units of width and height, so
                    // len is a squared distance: 0 at the centre, 0.25 at the edge midpoints, 0.5
                    // at the corners.
                    float cx = 0.5f - i * iw;
                    float cy = 0.5f - y * ih;
                    float len = cx * cx + cy * cy;

                    float grayValue = r * 0.30f + g * 0.59f + b * 0.11f;

                    // display stains
                    int stain = noise[x];  // 0 - 255
                    // Folds the noise byte around 128, so both very dark and very bright noise
                    // make strong stains: 0 becomes 128, 128 becomes 0 and 255 becomes 127.
                    stain -= 128;
                    if (stain < 0)
                        stain = -stain;

                    // Mixes a neutral factor of 1 with the stain by StainStrength. At strength 0
                    // mul1 is 1 everywhere. At strength 1 a stain of 0 gives about 0.996 and a
                    // stain of 128 gives about 5.0, so stained spots brighten strongly before
                    // clamping.
                    float mul1 = (1f * (1f - stainFilter) + (float)stain * stainFilter * 8f);

                    // Worked value: at the centre with the default age 0.405 and no stain, a gray
                    // of 100 becomes 100 * 0.405 * 2.8 ≈ 113. Once len exceeds age the product
                    // turns negative and clamps to 0 below.
                    float value = grayValue * (age - len) * 2.8f * mul1;

                    // The unequal weights give the sepia cast: red keeps the most of the value and
                    // blue the least.
                    int tr = (int)(value * 0.9f);
                    int tg = (int)(value * 0.8f);
                    int tb = (int)(value * 0.6f);

                    if (tr < 0) tr = 0;
                    if (tr > 255) tr = 255;
                    if (tg < 0) tg = 0;
                    if (tg > 255) tg = 255;
                    if (tb < 0) tb = 0;
                    if (tb > 255) tb = 255;


                    // Moves each channel colorWear/256 of the way towards its tone; the arithmetic
                    // shift rounds negative differences down.
                    r = r + ((tr - r) * colorWear >> 8);
                    g = g + ((tg - g) * colorWear >> 8);
                    b = b + ((tb - b) * colorWear >> 8);

                    // Source alpha is kept, and the clamped tones keep each blended channel within
                    // a byte.
                    dst[x] = (a << 24) | (r << 16) | (g << 8) | b;
                    x++;
                }
            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }

        /// <summary>
        /// The constant case writes the input colour unchanged into every pixel.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            int[] dst = result.Pixels;
            int n = dst.Length;
            int rgb = (int)color;
            for (int i = 0; i < n; i++)
                dst[i] = rgb;
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
