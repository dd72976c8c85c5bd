/*
 * Lowers red in pixels that look like flash red-eye while keeping green, blue and alpha. A pixel
 * changes only when its red is more than 1.5 times the mean of green and blue, both of those are
 * under 100, and its hue lies within Sensitivity degrees of red on either side of the colour
 * wheel. In that case red is replaced by the mean.
 */
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;


namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// This can be used to reduce red in closeup images
    /// </summary>
    public class RedEyesFixFilter : SilverlightFilter
    {
        public RedEyesFixFilter()
            : base(null)
        {
            // the unimportant part
            TitlePaintEffect = "restore";
            TitleEraseEffect = "remove red";
            TitleResetToEffect = "adjusted";
            TitleResetToOriginal = "original";


            // It is better not to start from wrong start
            ApplyEffectOnStartup = false;
            HasInvertedPaintControl = true;
            ShowControlsOnStartup = true;
            OverrideBrushSize = 30;



            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Fix Red Eyes"; }
        }

        public override string Info
        {
            get { return "Reduce red eyes due to camera flash (hopefully not due to too much work!)"; }
        }


        [DoublePropertyAttribute(Name = "Sensitivity", DisplayOrder = 0, Min = 0, Max = 360, DefaultValue = 100, Info = "Paint on the eyes to reduce red\nChange brush size from options on top of the screen. Pinch to zoom in for more precision.")]
        public double Sensitivity
        {
            get;
            set;
        }



        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] src = bitmap.Pixels;
            int[] dst = result.Pixels;
            int n = src.Length;
            float redDominance = 1.5f;


            int sensitivity = (int)Sensitivity;



            for (int i = 0; i < n; i++)
            {
                // Checked every 2048 pixels; a true return stops and leaves the rest of result
                // unwritten.
                if (progressCallback != null)
                    if ((i % 2048) == 0)
                        if (progressCallback(UserInterface, 100 * i / n, null))
                            return result;

                int rgb = src[i];
                int a = (byte)(rgb >> 24);
                int r = (byte)(rgb >> 16);
                int g = (byte)(rgb >> 8);
                int b = (byte)(rgb);


                // red dominance test
                int average = (g + b) >> 1;
                if (average == 0)
                {
                    r = 0;
                }
                else
                {
                    // Worked example: r 200, g 40, b 60 gives a mean of 50 and a ratio of 4,
                    // passing the dominance and darkness tests; if the hue check also passes, red
                    // becomes 50.
                    float redRatio = r / (float)average;
                    if (redRatio > redDominance && g < 100 && b<100)
                    {
                        // Hue conversion & analysis
                        int hue = ColorHelper.GetHue(r, g, b);
                        // Hue is compared as degrees with red at both 0 and 360. The default 100
                        // accepts hues under 100 or over 260, and larger values widen the band.
                        if (hue < sensitivity || hue > 360 - sensitivity)
                        {
                            // Red detection
                            r = average;
                        }
                    }

                    

                }



                dst[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }


        /// <summary>
        /// The constant case fills with the colour unchanged, without the red test.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            DrawingHelper.Fill(result, (int)color);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false;  }
        }
    }
}
