/*
 * Turns an image into a mostly black-and-white stencil. Each pixel's weighted gray level is pushed
 * to black below one cutoff and to a lightened gray at or above another, and the pixel keeps its
 * original color between them. The thresholded pixels are then blurred slightly through the
 * cached-blur base class. Every channel then runs through a lookup table built once from a spline
 * curve, and every output pixel is made opaque. Presets supply named sets of property values, and
 * ApplyOnConstant fills the result with the given color.
 */
using System;
using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class ThresholdFilter : CacheBaseFilter
    {
        



        public ThresholdFilter()
            : base(null)
        {
            // Preset keys match the property names, not their display names: "stencil" zeroes
            // Original and GreyLevels, and "creation" sets all three settings.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>> 
            {
               new KeyValuePair<string, Dictionary<string, object>>("stencil", new Dictionary<string, object>()
                    { 
                     { "Original", 0d },
                     
                     { "GreyLevels", 0d }
                    }),
              

              new KeyValuePair<string, Dictionary<string, object>>("creation", new Dictionary<string, object>()
                    { 
                     { "Threshold", 0.22 },
                     { "Original", 0.14 },
                     { "GreyLevels", 0.6 }
                    })     

            };

            // These are the ten values passed to the spline interpolator that shapes the final
            // tone table.
            _sCurve = new float[] { 0f, 0f, 84f, 47f, 174f, 203f, 230f, 253f, 255f, 255f };


            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }


        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }


        public override string Name
        {
            get { return "Stencil/Threshold"; }
        }

        public override string Info
        {
            get { return "Converts the image to primarily black and white"; }
        }


        [DoublePropertyAttribute(
            Name = "Threshold",
            DisplayOrder = 0,
            Min = 0,
            Max = 1,
            DefaultValue = 0.3,
            Info = "",
            DisplayFormat = "0%")]
        public double Threshold
        {
            get;
            set;
        }

        [DoublePropertyAttribute(
            Name = "Original",
            DisplayOrder = 1,
            Min = 0,
            Max = 0.5,
            DefaultValue = 0.04,
            Info = "",
            DisplayFormat = "0.00")]
        public double Original
        {
            get;
            set;
        }


        [DoublePropertyAttribute(
            Name = "Grey Levels",
            DisplayOrder = 2,
            Min = 0,
            Max = 1,
            DefaultValue = 0.5,
            Info = "",
            DisplayFormat = "0%")]
        public double GreyLevels
        {
            get;
            set;
        }

        private float[] _sCurve;
        
        /// <summary>
        /// Built from _sCurve on the first Apply and then reused for every later call.
        /// </summary>
        private byte[] _lut;

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            if (_lut == null)
            {
                _lut = new byte[256];
                Utilities.SplineInterpolator si = new Utilities.SplineInterpolator();
                si.SetPoints(_sCurve);
                for (int i = 0; i < 256; i++)
                {
                    double temp = si.Interpolate(i);

                    // Clamps the spline value into 0..255 before the byte cast, which would
                    // otherwise wrap.
                    if (temp < 0) { temp = 0; }
                    if (temp > 255) { temp = 255; }
                    

                    _lut[i] = (byte)(temp);

                }
            }
            Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
            int[] px = result.Pixels;
            int width = result.Width;
            int height = result.Height;
            int threshold = (int)(Threshold * 256);
            int original = (int)(Original * 256);
            // Original widens a band around Threshold in which pixels keep their color. With the
            // defaults of 0.3 and 0.04, threshold 76 and original 10 give thresholdLow 86 and
            // thresholdHigh 66, and a pixel whose gray is 70 is left as it was. With Original 0,
            // as in the stencil preset, both cutoffs are equal and no pixel keeps its color.
            int thresholdLow = threshold + original;
            int thresholdHigh = threshold - original;
            int greyLevels = (int)(GreyLevels * 256);
            // Inverted so that GreyLevels 1 leaves the gray level unchanged and GreyLevels 0 lifts
            // every bright pixel to 255.
            greyLevels = 256 - greyLevels;

            int l = px.Length;
            int cg, ca, cr, cgr, cb, btm;
            for (int i = 0; i < l; i++)
            {
                if (progressCallback != null)
                {
                    if (i % 2048 == 0)
                    {
                        progressCallback(UserInterface, (float)(i * 100 / l), null);
                    }
                }

                cg = px[i];
                ca = (byte)(cg >> 24);

                cr = (byte)(cg >> 16);
                cgr = (byte)(cg >> 8);
                cb = (byte)(cg);

                btm = cr * 6966 + cgr * 23436 + cb * 2366 >> 15;

                if (btm >= thresholdLow)
                {
                    // Lightens the gray toward white by greyLevels/256 of the remaining gap: gray
                    // 100 with the default 0.5 (greyLevels 128) gives 100 + (155 * 128 >> 8) =
                    // 177.
                    btm = btm + (((255 - btm) * greyLevels) >> 8);
                	cr = btm;
                	cgr = btm;
                	cb = btm;
                }
                else if (btm < thresholdHigh)
                {
                    cr = 0;
                    cgr = 0;
                    cb = 0;
                }
                

                px[i] = ca << 24 | cr << 16 | cgr << 8 | cb;
                

            }

          




            // The blur input is rewritten on every call, so the cache is reset before blurring
            // with radius 1.
            ResetCachedFastBlur();
            int[] outPixels = CachedFastBlur(px, width, height, 1, progressCallback);



            for (int i = 0; i < l; i++)
            {



                int src = outPixels[i];
                int sr = (byte)(src >> 16);
                int sgr = (byte)(src >> 8);
                int sb = (byte)(src);
                sr = _lut[sr];
                sgr = _lut[sgr];
                sb = _lut[sb];

                // Alpha is forced to 255 here, so the alpha kept in the first pass does not reach
                // the output.
                px[i] = unchecked((int)(0xff000000)) | sr << 16 | sgr << 8 | sb;
            }

            


            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100f, null);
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
