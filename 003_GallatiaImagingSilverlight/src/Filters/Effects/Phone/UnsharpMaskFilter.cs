/*
 * Sharpens an image by unsharp masking. It blurs a copy into the result, then for each channel
 * pushes the original away from the blurred value by a gain set by Amount, keeping the original
 * alpha. Differences smaller than the public Threshold field are left untouched. Progress is
 * reported only once, at 100, and ApplyOnConstant writes the given color to every pixel.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class UnsharpMaskFilter : SilverlightFilter
    {
        /// <summary>
        /// The minimum absolute channel difference between the original and the blur that gets
        /// amplified; at 1, every nonzero difference is amplified. It is a plain field, not one of
        /// the displayed properties.
        /// </summary>
        public int Threshold = 1;

        public UnsharpMaskFilter()
            : base(null)
        {
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }

        public override bool MustReportProgress
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get { return "Sharpen"; }
        }

        public override string Info
        {
            get { return "Increase image sharpness"; }
        }

        [DoublePropertyAttribute(
            Name = "Radius",
            DisplayOrder = 0,
            Min = 1,
            Max = 14,
            DefaultValue = 4,
            Info = "",
            DisplayFormat="0")]
        public double Radius
        {
            get;
            set;
        }

       
        [DoublePropertyAttribute(
            Name = "Amount",
            DisplayOrder = 2,
            Min = 0,
            Max = 1,
            DefaultValue = 0.3,
            Info = "")]
        public double Amount
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] src = bitmap.Pixels;
            int[] dst = result.Pixels;
            // The blur works in place on dst, so the input is copied there first and src stays the
            // unblurred reference.
            Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);

            Utilities.FastBlur.Blur(dst, result.Width, result.Height, (int)Radius);


            int thresh = Threshold;
            int l = dst.Length;
            // Amount 0..1 becomes a gain of 0..4, so the default of 0.3 gives 1.2.
            float af = (float)(4.0 * Amount);

            for (int i = 0; i < l; i++)
            {
                int argb1 = src[i];
                int r1 = (argb1 >> 16) & 0xff;
                int g1 = (argb1 >> 8) & 0xff;
                int b1 = argb1 & 0xff;

                int argb2 = dst[i];
                int r2 = (argb2 >> 16) & 0xff;
                int g2 = (argb2 >> 8) & 0xff;
                int b2 = argb2 & 0xff;

                int tmp = r1 - r2;
                if (Math.Abs(tmp) >= thresh)
                {
                    // Equivalent to r1 + af * (r1 - r2): with a gain of 1.2, an original of 150
                    // and a blur of 130, the result is 2.2 * 20 + 130 = 174. Below the threshold,
                    // the original channel passes through unchanged.
                    r1 = (int)((af + 1) * tmp + r2);
                }

                if (r1 < 0) { r1 = 0; }
                if (r1 > 255) { r1 = 255; }

                tmp = g1 - g2;
                if (Math.Abs(tmp) >= thresh)
                {   
                    g1 = (int)((af + 1) * tmp + g2);
                }

                if (g1 < 0) { g1 = 0; }
                if (g1 > 255) { g1 = 255; }

                tmp = b1 - b2;
                if (Math.Abs(tmp) >= thresh)
                {
                    b1 = (int)((af + 1) * tmp + b2);
                }

                if (b1 < 0) { b1 = 0; }
                if (b1 > 255) { b1 = 255; }

                // Masking argb1 with 0xff000000 and casting back to int keeps the source alpha in
                // the top byte.
                dst[i] = ((int)(argb1 & 0xff000000)) | (r1 << 16) | (g1 << 8) | b1;
            }


            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100f, null);
            }
            return result;



        }


        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            int[] px = result.Pixels;

            int length = px.Length;
            int col = ((int)color);
            for (int i = 0; i < length; i++)
            {
                px[i] = col;
            }

            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
