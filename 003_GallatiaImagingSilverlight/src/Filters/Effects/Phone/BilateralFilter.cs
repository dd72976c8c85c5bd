/*
 * Smooths an image in CIE Lab space with a bilateral filter and blends the result back over the
 * original. Apply converts the source to Lab and filters the three channels through the cached
 * helpers of CacheBaseFilter, so repeated runs with unchanged Radius, Strength and size skip both
 * steps. Each output pixel takes its lightness from the filtered L channel and its chroma from a
 * mix of original and filtered a/b set by ColorToneSmooth. That color is converted back to RGB and
 * mixed with the source RGB by Amount. Cancellation at any stage returns result unfinished.
 */
using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Bilateral filter.
    /// </summary>
    public class BilateralFilter : CacheBaseFilter
    {
        /// <summary>
        /// Named settings keyed by property name; only "natural" includes ColorToneSmooth.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;

        public BilateralFilter()
            : base(null)
        {
            this._presets = new List<KeyValuePair<string, Dictionary<string, object>>>
            {
                new KeyValuePair<string, Dictionary<string, object>>("soft light", new Dictionary<string, object>()
                    {
                        { "Amount", 0.7 },
                        { "Radius", 0.03 },
                        { "Strength", 50.0 },
                    }),
                new KeyValuePair<string, Dictionary<string, object>>("flood", new Dictionary<string, object>()
                    {
                        { "Amount", 0.7 },
                        { "Radius", 0.22 },
                        { "Strength", 60.0 },
                    }),
                new KeyValuePair<string, Dictionary<string, object>>("natural", new Dictionary<string, object>()
                    {
                        { "Amount", 0.7 },
                        { "ColorToneSmooth", 0.0 },
                        { "Radius", 0.03 },
                        { "Strength", 15.0 },
                    }),
            };

            this.TitlePaintEffect = "paint orig";
            this.TitleEraseEffect = "paint effect";
            this.TitleResetToEffect = "effect";
            this.TitleResetToOriginal = "original";

            // The paint titles above are swapped relative to the other filters here, pairing
            // painting with the original and erasing with the effect.
            this.HasInvertedPaintControl = true;

            this.SetPropertyStorageAndInitValues(this);
        }

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return this._presets; }
        }

        public override string Name
        {
            get { return "Beauty Reveal"; }
        }

        public override string Info
        {
            get { return "Smooths areas of the image while preserving details"; }
        }

        public override bool MustReportProgress
        {
            get
            {
                return true;
            }
        }

        [DoublePropertyAttribute(Name = "Amount", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0.7, Info = "")]
        public double Amount { get; set; }

        [DoublePropertyAttribute(Name = "Smooth Color Tone (Front Page Look)", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 1, Info = "", DisplayFormat = "0%")]
        public double ColorToneSmooth { get; set; }

        [DoublePropertyAttribute(Name = "Coarseness", DisplayOrder = 2, Min = 0.01, Max = 0.6, DefaultValue = 0.03, Info = "")]
        public double Radius { get; set; }

        [DoublePropertyAttribute(Name = "Color Spread (Soft Light)", DisplayOrder = 3, Min = 0, Max = 100, DefaultValue = 15, Info = "", DisplayFormat = "0")]
        public double Strength { get; set; }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            // Prepares the tables the Lab conversions below use, so it runs before either
            // conversion.
            Utilities.ColorHelper.InitColorSpaceTablesIfNeeded();

            int[] source = bitmap.Pixels;
            int[] dest = result.Pixels;

            int w = result.Width;
            int h = result.Height;

            // Inverted so that it weights the original. Amount 0.7 gives 256 - 179 = 77, leaving
            // about 30% original and 70% smoothed. Amount 1 gives 0, a fully smoothed pixel.
            int amount = 256 - (int)(Amount * 256);

            // 0 keeps the original a/b chroma; 256 takes the filtered chroma.
            int colorToneSmooth = (int)(ColorToneSmooth * 256);

            byte[] inL, inA, inB;
            // Both helpers return true on cancellation, and their arrays may then be incomplete,
            // so the blend loop is skipped.
            if (CachedRGBToCieLAB(out inL, out inA, out inB, source, progressCallback))
            {
                return result;
            }

            byte[] bilateralL, bilateralA, bilateralB;
            // Radius is passed as the spatial sigma. Strength, scaled from 0..100 to about
            // 0..0.39, is passed as the range sigma. The output is cached in the base class.
            if (CachedBilateral(out bilateralL, out bilateralA, out bilateralB, inL, inA, inB, progressCallback, Radius, Strength / 255.0, w, h))
            {
                return result;
            }

            int len = source.Length;
            byte cr, cg, cb;
            byte fa;
            byte fb;
            for (int i = 0; i < len; i++)
            {
                if (progressCallback != null && i % 2048 == 0 && progressCallback(UserInterface, i * 100 / len, null))
                {
                    return result;
                }

                int col = source[i];
                int a = (byte)(col >> 24);
                int r = (byte)(col >> 16);
                int g = (byte)(col >> 8);
                int b = (byte)col;

                // Only the chroma is interpolated; lightness always comes from the filtered L.
                fa = (byte)(inA[i] + (((bilateralA[i] - inA[i]) * colorToneSmooth) >> 8));
                fb = (byte)(inB[i] + (((bilateralB[i] - inB[i]) * colorToneSmooth) >> 8));
                Utilities.ColorHelper.RGBFromCIELab(bilateralL[i], fa, fb, out cr, out cg, out cb);

                // Moves from the smoothed color back toward the source in proportion to amount;
                // with amount 77, cr = 100 and r = 200 give 100 + (100*77>>8) = 130.
                r = cr + ((r - cr) * amount >> 8);
                g = cg + ((g - cg) * amount >> 8);
                b = cb + ((b - cb) * amount >> 8);

                // Alpha is copied from the source.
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
