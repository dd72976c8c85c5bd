/*
 * Mixes a source image into the pixels already held by the result bitmap and exposes the settings
 * and named presets for that mix. Apply reads each source pixel and the pixel at the same index in
 * result, then blends their colour channels by Amount. It writes the mix back into result, so
 * result must already hold the content to be mixed in before Apply runs. The preset dictionaries
 * use the same keys as the property names Gradient, StartStop and Amount. The constructor fills
 * the preset list, and Presets hands back that list.
 */
using System.Collections.Generic;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using System.Windows.Media;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Gradient Filter
    /// </summary>
    public class GradientFilter : GradientBaseFilter
    {
        /// <summary>
        /// Named presets, each a map from property name to value; the constructor fills it, and
        /// Presets returns this same list rather than a copy.
        /// </summary>
        List<KeyValuePair<string, Dictionary<string, object>>> _presets;

        /// <summary>
        /// Collection of Preset values
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get
            {
                // Returns the list built in the constructor, so changes a caller makes to it
                // change the presets this filter reports.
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
                return "Gradient";
            }
        }
        /// <summary>
        /// Return string of Filter Info
        /// </summary>
        public override string Info
        {
            get
            {
                return "Solid gradient";
            }
        }
        #region Filter Properties
        /// <summary>
        /// Default gradient is six stops; the offsets are the same six used by the rainbow preset,
        /// and each offset pairs with the colour at the same index.
        /// </summary>
        [GradientProperty(Name = "Gradient", DisplayOrder = 0,
            Offsets = new float[] { 0, 0.2134146f, 0.4329268f, 0.6036586f, 0.7804878f, 0.9634146f }, 
            Colors = new uint[] { 4294936712u,4294901635u,4287102858u,4287167487u,4287011071u,4292904959u},
            Info = "")]
        public override List<GradientInfo> Gradient
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults run from (0,0) to (1,1), the same values the diagonal preset uses.
        /// </summary>
        [VectorProperty(Name = "start & stop", DisplayOrder = 1, X1 = 0.00, Y1 = 0.00, X2 = 1.00, Y2 = 1.00, Info = "")]
        public override Vector2 StartStop
        {
            get;
            set;
        }

        /// <summary>
        /// Amount
        /// </summary>
        [DoubleProperty(Name = "Amount", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 1, DisplayFormat = "0%", Info = "")]
        public double Amount
        {
            // Bounded 0 to 1 by its attribute; Apply scales it to a weight of 0 to 256 given to
            // the result pixel.
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Blends in place: each result pixel becomes a mix of itself and the source pixel at the
        /// same index, and the same result object is returned.
        /// </summary>
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] pixels = bitmap.Pixels;
            int[] resultPixels = result.Pixels;
            // The loop runs over result's length and also indexes the source array, so the source
            // must have at least as many pixels as result.
            int totalPixels = resultPixels.Length;
            // Scales to 0..256 so the blend can use shifts; for example, Amount 1 gives 256 (all
            // result colour), and the preset value 0.64 gives 163.84, which truncates to 163.
            int amount = (int)(Amount * 256);
            for (int k = 0; k < totalPixels; k++)
            {
                // Reports progress once every 2048 pixels as a whole-number percent of the pass.
                if ((progressCallback != null) && ((k % 2048) == 0))
                {
                    progressCallback(UserInterface, (k * 100) / totalPixels, null);
                }
                int imagePixel = pixels[k];
                // Each channel is cut to one byte by the cast, so the shifted sign bits of the
                // packed int do not leak into the value.
                int alpha = (byte)(imagePixel >> 24);
                int red = (byte)(imagePixel >> 16);
                int green = (byte)(imagePixel >> 8);
                int blue = (byte)(imagePixel);

                // The result pixel's own alpha is not read; only its colour channels take part in
                // the mix.
                int gradientPixel = resultPixels[k];
                int gradientRed = (byte)(gradientPixel >> 16);
                int gradientGreen = (byte)(gradientPixel >> 8);
                int gradientBlue = (byte)(gradientPixel);

                // Weighted mix with weights amount/256 and (256-amount)/256; for amount 163,
                // result red 200 and source red 100, this gives (32600>>8)=127 plus (9300>>8)=36,
                // so 163. Each term is shifted on its own, so the sum can come out a little below
                // the exact mix.
                red = ((gradientRed * amount) >> 8) + ((red * (256 - amount)) >> 8);
                green = ((gradientGreen * amount) >> 8) + ((green * (256 - amount)) >> 8);
                blue = ((gradientBlue * amount) >> 8) + ((blue * (256 - amount)) >> 8);

                // Alpha comes from the source pixel, so the output keeps the source image's
                // transparency.
                resultPixels[k] = ((alpha << 24) | red << 16 | green << 8 | blue);

            }
            //stop callback
            if (progressCallback != null)
            { progressCallback(UserInterface, 100, null); }
            // Progress is reported once more at 100 after the loop, so a caller sees completion
            // even when the last multiple of 2048 fell short of the end.
            return result;
        }
        /// <summary>
        /// Builds the preset list once per instance.
        /// </summary>
        public GradientFilter()
            : base()
        {
            // Each preset sets Gradient, StartStop and Amount together; only the color mist preset
            // uses an Amount below 1, which leaves about a third of the source colour showing.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
	        {
		         new KeyValuePair<string, Dictionary<string, object>>("diagonal", new Dictionary<string, object>()
                            {
                                {"Gradient", new List<GradientInfo>(){new GradientInfo(0,Color.FromArgb(255,151,166,255)),new GradientInfo(1,Color.FromArgb(255,63,95,132))} },
                                {"StartStop", new Vector2(0,0,1,1)},
                                {"Amount", 1d }
                            }),
		         new KeyValuePair<string, Dictionary<string, object>>("top-bottom", new Dictionary<string, object>() 
                            {
                                {"Gradient", new List<GradientInfo>(){new GradientInfo(0,Color.FromArgb(255,238,247,119)),new GradientInfo(1,Color.FromArgb(255,140,138,69))} },
                                {"StartStop", new Vector2(0.547169811320755,0,0.5,1)},
                                {"Amount", 1d }
                            }),  		                       
		         new KeyValuePair<string, Dictionary<string, object>>("left-right", new Dictionary<string, object>() 
                            {
                                {"Gradient", new List<GradientInfo>(){new GradientInfo(0,Color.FromArgb(255,238,247,119)),new GradientInfo(1,Color.FromArgb(255,140,138,69))}},
                                {"StartStop", new Vector2(0,0,1,0)},
                                {"Amount", 1d }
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
                                {"Amount", 1d }
                            }),                
		         new KeyValuePair<string, Dictionary<string, object>>("color mist", new Dictionary<string, object>()
                            {
                                {"Gradient", new List<GradientInfo>(){
                                    new GradientInfo(0,Color.FromArgb(255,137,0,0)), 
                                    new GradientInfo(0.2134146f,Color.FromArgb(255,146,148,0)), 	                                      
                                    new GradientInfo(0.4329268f,Color.FromArgb(255,0,145,3)), 
                                    new GradientInfo(0.6036586f,Color.FromArgb(255,0,135,140)),
                                    new GradientInfo(0.9634146f,Color.FromArgb(255,105,0,142)),
                                    new GradientInfo(0.7804878f,Color.FromArgb(255,0,21,142))}
                                },
                                {"StartStop", new Vector2(0.13,0,1,1)},
                                {"Amount", 0.64 }
                            }),     
       	         new KeyValuePair<string, Dictionary<string, object>>("thinbow", new Dictionary<string, object>()
                            {
                                {"Gradient", new List<GradientInfo>(){
                                    new GradientInfo(0.1097561f, Color.FromArgb(255,255,0,0)), 
                                    new GradientInfo(0.2865854f,Color.FromArgb(255,252,255,0)), 	                                      
                                    new GradientInfo(0.4329268f,Color.FromArgb(255,0,255,5)), 
                                    new GradientInfo(0.5731707f,Color.FromArgb(255,0,247,255)),
                                    new GradientInfo(0.9695122f,Color.FromArgb(255,208,197,212)),
                                    new GradientInfo(0.7195122f,Color.FromArgb(255,0,38,255)),
                                    new GradientInfo(0.902439f,Color.FromArgb(255,207,100,234)),
                                    new GradientInfo(0.02439024f,Color.FromArgb(255,147,147,147))}
                                },
                                {"StartStop", new Vector2(0.5,0,0.764150943396226,0.339622641509434)},
                                {"Amount", 1d }
                            }),    
		                new KeyValuePair<string, Dictionary<string, object>>("superwoman", new Dictionary<string, object>()
                            {
                                {"Gradient", new List<GradientInfo>(){ 
                                    new GradientInfo(-0.02439024f,Color.FromArgb(255,46,45,45)), 
                                    new GradientInfo(0.1707317f,Color.FromArgb(255,255,48,192)), 	                                      
                                    new GradientInfo(0.6158537f,Color.FromArgb(255,123,106,106))} 
                                },   
                                {"StartStop", new Vector2(0.405660377358491,0.716981132075472,1,1)},
                                {"Amount", 1d }
                            }),
		                new KeyValuePair<string, Dictionary<string, object>>("laser", new Dictionary<string, object>()
                            {
                                {"Gradient", new List<GradientInfo>(){ 
                                    new GradientInfo(-0.02439024f,Color.FromArgb(255,46,45,45)), 
                                    new GradientInfo(0.2926829f,Color.FromArgb(255,255,0,0)), 	                                      
                                    new GradientInfo(0.6158537f,Color.FromArgb(255,123,106,106))} 
                                },   
                                {"StartStop", new Vector2(0.330188679245283,0.471698113207547,0.556603773584906,0.132075471698113)},
                                {"Amount", 1d }
                            }),			                	                	
	        };      
        }       
    }
}
