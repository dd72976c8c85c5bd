/*
 * Stretches each color channel so that its darkest and brightest values cover the full 0..255
 * range. A shared histogram is built, low and high clip points are found per channel from
 * cumulative pixel fractions near Sensitivity, and then a lookup table maps every pixel. The
 * histogram and lookup arrays are allocated once per instance and reused by every Apply call.
 * Three presets set only Sensitivity.
 */
using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class HistogramEqualizeFilter : SilverlightFilter
    {
        #region Data
        /// <summary>
        /// Each preset maps the name "Sensitivity" to the fraction of pixels that is clipped at
        /// each end.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        #endregion

        #region Constructors - Initialization

        /// <summary>
        /// Passes null to the base constructor, then sets up presets, scratch arrays and UI labels.
        /// SetPropertyStorageAndInitValues is called last, after all of these exist.
        /// </summary>
        public HistogramEqualizeFilter()
            : base(null)
        {
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>();

            _presets.Add(new KeyValuePair<string, Dictionary<string, object>>("weak 1", new Dictionary<string, object>
                {
                    { "Sensitivity", 0.04 }
                }));
            _presets.Add(new KeyValuePair<string, Dictionary<string, object>>("weak 2", new Dictionary<string, object>
                {
                    { "Sensitivity", 0.08 }
                }));
            _presets.Add(new KeyValuePair<string, Dictionary<string, object>>("strong", new Dictionary<string, object>
                {
                    { "Sensitivity", 0.15 }
                }));

            // Both arrays use 4 slots per channel value: index value*4 + 0 for red, +1 for green
            // and +2 for blue. Slot +3 is unused, so 256*4 gives 1024.
            this.lut = new int[1024];
            this.histogram = new int[1024];

            TitlePaintEffect = "paint orig";
            TitleEraseEffect = "paint effect";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            HasInvertedPaintControl = true;
            SetPropertyStorageAndInitValues(this);
        }

        #endregion

        #region Properties

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }

        public override string Name
        {
            get { return "Auto Color"; }
        }

        public override string Info
        {
            get { return "Improved contrast of the image"; }
        }

        /// <summary>
        /// Sensitivity is the target cumulative fraction of pixels, 0.005 to 0.2, shown as a
        /// percent.
        /// </summary>
        [DoubleProperty(Name = "Sensitivity", DisplayOrder = 0, Min = 0.005, Max = 0.2, DefaultValue = 0.1, Info = "", DisplayFormat = "0%")]
        public double Sensitivity { get; set; }

        /// <summary>
        /// Each entry holds a channel's output already shifted into its ARGB position, so one pixel
        /// is built from three lookups combined with OR.
        /// </summary>
        private int[] lut;
        private int[] histogram;

        /// <summary>
        /// The loop makes three passes: it counts the histogram (progress 0-50), chooses min and
        /// max per channel, builds the lookup table, then remaps the pixels (progress 50-100).
        /// Calls on one instance share the histogram and lookup arrays.
        /// </summary>
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] pixels = bitmap.Pixels;
            int[] resultPixels = result.Pixels;
            int length = pixels.Length;

            // The histogram is cleared because it is kept from the previous call.
            System.Array.Clear(this.histogram, 0, this.histogram.Length);

            //histogram
            int i;
            for (i = 0; i < length; i++)
            {
                if (progressCallback != null && i % 2048 == 0)
                    progressCallback(UserInterface, i * 50 / length, null);

                int rgb = pixels[i];
                int r = (byte)(rgb >> 16);
                int g = (byte)(rgb >> 8);
                int b = (byte)(rgb);
                // Shifting left by 2 multiplies by 4. Red lands at value*4, green at value*4+1 and
                // blue at value*4+2.
                this.histogram[r << 2]++;
                this.histogram[(g << 2) + 1]++;
                this.histogram[(b << 2) + 2]++;
            }

            // If a search never stops, these defaults keep that end of the range unchanged.
            int minR = 0, maxR = 255;
            int minG = 0, maxG = 255;
            int minB = 0, maxB = 255;

            float lovers;
            float highers;
            float accum;
            float previousAccum;
            float current;
            float difLovers;
            float difHighers;
            float sensitivity = (float)Sensitivity;

            // Starts from red bin 0 and walks up by one bin (4 slots). previousAccum and current
            // are the cumulative pixel fractions before and after adding a bin.
            accum = (float)this.histogram[0];
            previousAccum = accum / length;
            for (i = 4; i < 1024; i += 4)
            {
                accum += (float)this.histogram[i];
                current = accum / length;
                lovers = previousAccum - sensitivity;
                highers = current - sensitivity;
                difLovers = lovers >= 0 ? lovers : -lovers;
                difHighers = highers >= 0 ? highers : -highers;
                // Stops at the first bin whose inclusion moves the fraction further from
                // Sensitivity. For example, with sensitivity 0.1 and bins of 5%, 3% and 5%, the
                // fractions go 0.05, 0.08, 0.13. The error goes 0.05, 0.02, 0.03, so minR becomes
                // bin 2.
                if (difLovers < difHighers)
                {
                    minR = i >> 2;
                    break;
                }
                previousAccum = current;
            }

            // Searches the same way from red bin 255 downward to find the upper clip point.
            accum = (float)this.histogram[1020];
            previousAccum = accum / length;
            for (i = 1016; i >= 0; i -= 4)
            {
                accum += (float)this.histogram[i];
                current = accum / length;
                lovers = previousAccum - sensitivity;
                highers = current - sensitivity;
                difLovers = lovers >= 0 ? lovers : -lovers;
                difHighers = highers >= 0 ? highers : -highers;
                if (difLovers < difHighers)
                {
                    maxR = i >> 2;
                    break;
                }
                previousAccum = current;
            }

            // An empty or inverted range falls back to the identity mapping 0..255, which also
            // avoids dividing by zero below.
            int diferenR = maxR - minR;
            if (diferenR <= 0)
            {
                diferenR = 255;
                minR = 0;
                maxR = 255;
            }

            // The green searches repeat the red logic on slots offset by 1.
            accum = (float)this.histogram[1];
            previousAccum = accum / length;
            for (i = 5; i < 1024; i += 4)
            {
                accum += (float)this.histogram[i];
                current = accum / length;
                lovers = previousAccum - sensitivity;
                highers = current - sensitivity;
                difLovers = lovers >= 0 ? lovers : -lovers;
                difHighers = highers >= 0 ? highers : -highers;
                if (difLovers < difHighers)
                {
                    minG = i >> 2;
                    break;
                }
                previousAccum = current;
            }

            accum = (float)this.histogram[1021];
            previousAccum = accum / length;
            for (i = 1017; i >= 0; i -= 4)
            {
                accum += (float)this.histogram[i];
                current = accum / length;
                lovers = previousAccum - sensitivity;
                highers = current - sensitivity;
                difLovers = lovers >= 0 ? lovers : -lovers;
                difHighers = highers >= 0 ? highers : -highers;
                if (difLovers < difHighers)
                {
                    maxG = i >> 2;
                    break;
                }
                previousAccum = current;
            }

            int diferenG = maxG - minG;
            if (diferenG <= 0)
            {
                diferenG = 255;
                minG = 0;
                maxG = 255;
            }

            // The blue searches repeat the red logic on slots offset by 2.
            accum = (float)this.histogram[2];
            previousAccum = accum / length;
            for (i = 6; i < 1024; i += 4)
            {
                accum += (float)this.histogram[i];
                current = accum / length;
                lovers = previousAccum - sensitivity;
                highers = current - sensitivity;
                difLovers = lovers >= 0 ? lovers : -lovers;
                difHighers = highers >= 0 ? highers : -highers;
                if (difLovers < difHighers)
                {
                    minB = i >> 2;
                    break;
                }
                previousAccum = current;
            }

            accum = (float)this.histogram[1022];
            previousAccum = accum / length;
            for (i = 1018; i >= 0; i -= 4)
            {
                accum += (float)this.histogram[i];
                current = accum / length;
                lovers = previousAccum - sensitivity;
                highers = current - sensitivity;
                difLovers = lovers >= 0 ? lovers : -lovers;
                difHighers = highers >= 0 ? highers : -highers;
                if (difLovers < difHighers)
                {
                    maxB = i >> 2;
                    break;
                }
                previousAccum = current;
            }

            int diferenB = maxB - minB;
            if (diferenB <= 0)
            {
                diferenB = 255;
                minB = 0;
                maxB = 255;
            }


            // Builds the lookup table for every value 0..255. Here r, g and b are all that same
            // input value, mapped through each channel's own range.
            for (i = 0; i < 1024; i += 4)
            {
                //mapeo
                int r = i >> 2;
                int rx = r;
                // Values above max are clamped to max, and values below min become 0. Between them
                // the mapping is linear.
                if (rx > maxR)
                    rx = maxR;
                rx -= minR;
                if (rx < 0)
                {
                    rx = 0;
                }
                else
                {
                    // For example, with minR 20 and maxR 220, input 120 gives 100*255/200 = 127,
                    // and input 230 is clamped to 220, giving 255.
                    rx = (rx * 255) / diferenR;
                    if (rx > 255)
                        rx = 255;
                }

                int g = r;
                int gx = g;
                if (gx > maxG)
                    gx = maxG;
                gx -= minG;
                if (gx < 0)
                {
                    gx = 0;
                }
                else
                {
                    gx = (gx * 255) / diferenG;
                    if (gx > 255)
                        gx = 255;
                }

                int b = r;
                int bx = b;
                if (bx > maxB)
                    bx = maxB;
                bx -= minB;
                if (bx < 0)
                {
                    bx = 0;
                }
                else
                {
                    bx = (bx * 255) / diferenB;
                    if (bx > 255)
                        bx = 255;
                }

                // Stores each result pre-shifted into its byte position in the pixel.
                this.lut[i] = (rx << 16);
                this.lut[i + 1] = (gx << 8);
                this.lut[i + 2] = bx;
            }

            for (i = 0; i < length; i++)
            {
                // The progress report continues from 50 to 100 for the remapping pass.
                if (progressCallback != null && i % 2048 == 0)
                    progressCallback(UserInterface, 50 + i * 50 / length, null);

                int rgb = pixels[i];
                // Alpha is kept as is by masking the top byte.
                int a = rgb & (unchecked((int)0xff000000));
                int r = (byte)(rgb >> 16);
                int g = (byte)(rgb >> 8);
                int b = (byte)(rgb);

                // Each lookup fills only its own byte, so combining them with OR builds the full
                // pixel.
                resultPixels[i] = a | this.lut[r << 2] | this.lut[(g << 2) + 1] | this.lut[(b << 2) + 2];
            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }

        /// <summary>
        /// For a constant-color input, the result is filled with that same color, and the histogram
        /// pass is skipped.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            DrawingHelper.Fill(result, (int)color);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
        #endregion
    }
}
