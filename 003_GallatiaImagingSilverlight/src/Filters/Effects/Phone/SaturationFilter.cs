/*
 * Blends every pixel toward its own weighted gray value, so the Saturation setting runs from fully
 * gray at 0 to the unchanged image at 1, and each pixel keeps its alpha. Apply first copies the
 * input into the result and then rewrites the result in place. It reports progress every 2048
 * pixels and once more at 100. ApplyOnConstant fills the result with the given color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.FilterProperties;
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class SaturationFilter : SilverlightFilter
    {
        public SaturationFilter()
            : base(null)
        {
            TitlePaintEffect = "paint orig";
            TitleEraseEffect = "paint effect";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            HasInvertedPaintControl = true;

            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Colorize"; }
        }

        public override string Info
        {
            get { return "Brush color with your finger";}
        }

        [DoublePropertyAttribute(Name = "Saturation",
            DisplayOrder = 1,
            Min = 0,
            Max = 1,
            DefaultValue = 0,
            DisplayFormat = "0%",
            Info = "")]
        public double Saturation
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
            int[] px = result.Pixels;
            // Maps Saturation onto a signed factor in 256ths: 0 gives -256, 0.5 gives -128 and 1
            // gives 0.
            int sat = (int)(Saturation * 256);
            sat -= 256;

            // The three weights sum to 32768, so shifting the weighted sum right by 15 gives a
            // gray level in 0..255 that weighs green most.
            int redScale = 6966;
            int grScale = 23436;
            int blScale = 2366;

            int length = px.Length;

            for (int i = 0; i < length; i++)
            {
                if (progressCallback != null)
                {
                    if (i % 2048 == 0)
                    {
                        progressCallback(UserInterface, (float)(i * 100 / length), null);
                    }
                }


                int cg = px[i];
                int ca = (byte)(cg >> 24);
                int cr = (byte)(cg >> 16);
                int cgr = (byte)(cg >> 8);
                int cb = (byte)(cg);

                int gray = (cr * redScale + cgr * grScale + cb * blScale) >> 15;
                // Each channel moves by sat/256 of its distance from gray: with sat -256, cr 200
                // and gray 120 it becomes 200 + (80 * -256 >> 8) = 120, while sat 0 leaves it at
                // 200.
                cr = cr + ((cr - gray) * sat >> 8);
                cgr = cgr + ((cgr - gray) * sat >> 8);
                cb = cb + ((cb - gray) * sat >> 8);
                
                // Inside the 0..1 property range the result lies between the channel and gray, but
                // a Saturation above 1 makes sat positive and can push channels past 0 or 255,
                // which these clamps catch.
                if (cr < 0) { cr = 0; }
                if (cr > 255) { cr = 255; }
                if (cgr < 0) { cgr = 0; }
                if (cgr > 255) { cgr = 255; }
                if (cb < 0) { cb = 0; }
                if (cb > 255) { cb = 255; }
                
           
                px[i] = ca << 24 | cr << 16 | cgr << 8 | cb;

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
