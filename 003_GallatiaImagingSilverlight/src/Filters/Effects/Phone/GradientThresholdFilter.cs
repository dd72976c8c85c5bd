/*
 * Turns the source image into a smoothed brightness mask and uses it to fade the pixels already
 * held by the result bitmap toward white. Apply first computes a brightness value for every source
 * pixel and marks it 255 or 0 against Threshold, with a negative Threshold reversing which side is
 * kept. The mask is passed through CachedBlurSingle4. A second pass then mixes each result pixel
 * with white by its mask value. Named presets share their keys with the Gradient, StartStop and
 * Threshold properties.
 */
using System.Collections.Generic;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using System.Windows.Media;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Gradient Threshold Filter
    /// </summary>
    public class GradientThresholdFilter : GradientBaseFilter
    {
        /// <summary>
        /// Named presets, each a map from property name to value, built in the constructor and
        /// returned by Presets.
        /// </summary>
        List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        public GradientThresholdFilter()
            : base()
        {
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
            {
                    new KeyValuePair<string, Dictionary<string, object>>("parchment", new Dictionary<string, object>()
                    {
                        {"Gradient", new List<GradientInfo>(){
                            new GradientInfo(0,Color.FromArgb(255,177,166,117)), new GradientInfo(1,Color.FromArgb(255,23,24,23))} 
                        },   
                        {"StartStop", new Vector2(0,0,1,1)},
                        {"Threshold", -0.3}
                    }),
                    new KeyValuePair<string, Dictionary<string, object>>("cool river", new Dictionary<string, object>()
                    {
                        {"Gradient", new List<GradientInfo>(){
                            new GradientInfo(0,Color.FromArgb(255,0,38,255)), new GradientInfo(1,Color.FromArgb(255,0,255,0))} 
                        },   
                        {"StartStop", new Vector2(0,0,1,1)},
                        {"Threshold", -0.5}
                    }),
                    new KeyValuePair<string, Dictionary<string, object>>("skybound", new Dictionary<string, object>()
                    {
                        {"Gradient", new List<GradientInfo>(){
                            new GradientInfo(0,Color.FromArgb(255,151,166,255)), new GradientInfo(1,Color.FromArgb(255,0,0,0))} 
                        },   
                        {"StartStop", new Vector2(0,0,1,1)},
                        {"Threshold", -0.3}
                    }),                     
                    new KeyValuePair<string, Dictionary<string, object>>("rainbow", new Dictionary<string, object>()
                    {
                        {"Gradient", new List<GradientInfo>(){
                            new GradientInfo(0,Color.FromArgb(255,255,0,0)), 
                            new GradientInfo(0.2134146f,Color.FromArgb(255,252,255,0)), 	                                      
                            new GradientInfo(0.4329268f,Color.FromArgb(255,0,255,5)), 
                            new GradientInfo(0.6036586f,Color.FromArgb(255,0,247,255)),
                            new GradientInfo(0.9634146f,Color.FromArgb(255,188,0,255)),
                            new GradientInfo(0.7804878f,Color.FromArgb(255,0,38,255))} 
                        },   
                        {"StartStop", new Vector2(0.13,0,1,1)},
                        {"Threshold", -0.3}
                    }),    
                    new KeyValuePair<string, Dictionary<string, object>>("laser", new Dictionary<string, object>()
                    {
                        {"Gradient", new List<GradientInfo>(){ 
                            new GradientInfo(-0.02439024f,Color.FromArgb(255,46,45,45)), 
                            new GradientInfo(0.2926829f,Color.FromArgb(255,255,0,0)), 	                                      
                            new GradientInfo(0.6158537f,Color.FromArgb(255,123,106,106))} 
                        },   
                        {"StartStop", new Vector2(0.330188679245283,0.471698113207547,0.556603773584906,0.132075471698113)},
                        {"Threshold", -0.3}
                    }),	
            };
            // Sets the inherited TitleDefaultSettings to a name that differs from every preset in
            // the list above.
            TitleDefaultSettings = "fire and ice";
        }    

        /// <summary>
        /// Collection of Preset values
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get
            {
                return _presets;
            }
        }  
        /// <summary>
        /// Name of Filter
        /// </summary>
        public override string Name
        {
            get
            {
                return "Ridge";
            }
        }
        /// <summary>
        /// Return string of Filter Info
        /// </summary>
        public override string Info
        {
            get
            {
                return "Gradient Threshold";
            }
        }
        #region Filter Property

        /// <summary>
        /// Default gradient of five stops; each offset pairs with the colour at the same index.
        /// </summary>
        [GradientProperty(Name = "Gradient", DisplayOrder = 0,
            Offsets = new float[] { 0f,0.4023438f,0.609375f,0.78125f,0.96875f}, 
            Colors = new uint[] {4278200063u,4286449660u,4293336079u,4293473303u,4294219833u},
            Info = "")]
        public override List<GradientInfo> Gradient
        {
            get;
            set;
        }

        [VectorProperty(Name = "start & stop", DisplayOrder = 1, X1 = 0.00, Y1 = 0.00, X2 = 1.00, Y2 = 1.00, Info = "")]
        public override Vector2 StartStop
        {
            get;
            set;
        }

        /// <summary>
        /// Threshold
        /// </summary>
        [DoubleProperty(Name = "Threshold", DisplayOrder = 2, Min = -1, Max = 1, DefaultValue = -0.55, DisplayFormat = "0%", Info = "")]
        public double Threshold
        {
            // Bounded −1 to 1; the sign picks the direction of the test and the size picks the
            // cut-off, so the default −0.55 keeps the darker pixels.
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Result must already hold the content to be faded, since the second pass reads and
        /// rewrites resultPixels in place.
        /// </summary>
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] pixels = bitmap.Pixels;
            int[] resultPixels = result.Pixels;
            int[] mask;


            int width = bitmap.Width;
            int height = bitmap.Height;
            int TotalPixels = resultPixels.Length;
            // Truncates toward zero: the default −0.55 gives −140.8, which becomes −140, then 140
            // with reverse set.
            int thresholdvalue = (int)(Threshold * 256);

            bool reverse;
            if (thresholdvalue < 0)
            {
                reverse = true;
                thresholdvalue = -thresholdvalue;
            }
            else
            {
                reverse = false;
            }
            //create temp array
            mask = GetTempArray(width, height);

            //populate temp arry in grayscale for thresholding
            for (int k = 0; k < TotalPixels; k++)
            {
                if ((progressCallback != null) && ((k % 2048) == 0))
                {
                    progressCallback(UserInterface, (k * 100) / TotalPixels, null);
                }
                int pixel = pixels[k];
                byte redImg = (byte)(pixel >> 16);
                byte greenImg = (byte)(pixel >> 8);
                byte blueImg = (byte)(pixel);

                // The three weights add to 32768, so shifting right by 15 keeps the brightness in
                // 0..255; white gives 255 and black gives 0.
                int value = (redImg * 6966 + greenImg * 23436 + blueImg * 2366) >> 15;
                if (reverse)
                {
                    // In reverse mode a pixel passes when it is at or below the cut-off; with
                    // threshold 140, brightness 140 passes and 141 does not. Threshold −1 gives
                    // 256, so every pixel passes.
                    if (value <= thresholdvalue) 
                    {
                        mask[k] = 255;
                    }
                    else
                    {
                        mask[k] = 0;
                    }
                }
                else if (value >= thresholdvalue) 
                {
                    mask[k] = 255;
                }
                else
                {
                     mask[k] = 0;
                }
            }
            ResetCachedBlurSingle4();
            // The blurred copy is used in place of the hard 0/255 mask, so the edges between kept
            // and faded areas get values in between.
            int[] mask2 = CachedBlurSingle4(mask, width, height, 1);

            for (int k = 0; k < TotalPixels; k++)
            {
                // Progress runs from 0 toward 100 again in this second pass, so callers see the
                // percent restart once.
                if ((progressCallback != null) && ((k % 2048) == 0))
                {
                    progressCallback(UserInterface, (k * 100) / TotalPixels, null);
                }
                // The cast keeps only the low byte of the blurred value.
                int m = (byte)mask2[k]; //result mask
                int pixel = resultPixels[k];
                //get alpha
                int alpha = (byte)(pixel >> 24);
                int redImg2 = (byte)(pixel >> 16);
                int greenImg2 = (byte)(pixel >> 8);
                int blueImg2 = (byte)(pixel);
                // Mixes toward white by the mask: m 0 gives 0 plus (65280>>8)=255, so pure white,
                // and m 255 with red 200 gives (51000>>8)=199 plus (255>>8)=0, so 199, close to
                // the original.
                redImg2 = (redImg2 * m >> 8) + (255 * (256 - m) >> 8);
                greenImg2 = (greenImg2 * m >> 8) + (255 * (256 - m) >> 8);
                blueImg2 = (blueImg2 * m >> 8) + (255 * (256 - m) >> 8);
                // Alpha is taken from the result pixel itself, unlike the channel mix, which also
                // draws on white.
                resultPixels[k] = (alpha << 24 | redImg2 << 16 | greenImg2 << 8 | blueImg2);

            }
            if (progressCallback != null)
            { progressCallback(UserInterface, 100, null); }
            return result;
        }


    }
}
