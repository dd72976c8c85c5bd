/*
 * Blurs the image with the binomial blur helper at an integer radius and reports only completion,
 * because the blur call takes no progress callback; a constant-color image is returned as that
 * color.
 */
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Fast binomial blur.
    /// </summary>
    public class BlurFilter : SilverlightFilter
    {
        public BlurFilter()
            : base(null)
        {
            this.TitlePaintEffect = "paint effect";
            this.TitleEraseEffect = "paint orig";
            this.TitleResetToEffect = "effect";
            this.TitleResetToOriginal = "original";

            this.SetPropertyStorageAndInitValues(this);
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
            get { return "Blur"; }
        }

        public override string Info
        {
            get { return "Makes the image look blurry"; }
        }

        [DoublePropertyAttribute(Name = "Radius", DisplayOrder = 0, Min = 1, Max = 30, DefaultValue = 6, Info = "", DisplayFormat = "0")]
        public double Radius
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            // The radius is truncated, so 6.9 blurs like 6. Only the source dimensions are passed
            // for both arrays, so result must have the same size.
            BinomialBlur.Blur4(bitmap.Pixels, result.Pixels, bitmap.Width, bitmap.Height, (int)Radius);
            if (progressCallback != null)
            {
                // Progress jumps straight to 100 once the blur finishes.
                progressCallback(UserInterface, 100, null);
            }
            return result;
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            var pixels = result.Pixels;
            int len = pixels.Length;
            for (int i = 0; i < len; i++)
            {
                pixels[i] = (int)color;
            }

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
}
