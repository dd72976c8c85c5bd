/*
 * Renders a pencil drawing from a photo, using the result array as scratch space. Two helper calls
 * leave a lightness value in the low byte and an edge value in the second byte of each dst entry.
 * CachedSingleMedian and CachedBlurSingle4 then read that buffer, and only after that does the
 * main loop overwrite each pixel in place. Each output pixel starts from the source colour pulled
 * towards gray, is brightened by dividing by the median lightness, is darkened by the inverted
 * blur, and is finally scaled by the edge strength, with alpha set to opaque.
 */
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Simulate pencil sketch
    /// </summary>
    public class PencilSketchFilter : CacheBaseFilter
    {
        public PencilSketchFilter()
            : base(null)
        {
            // the unimportant part
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            SetPropertyStorageAndInitValues(this);
        }

        // The median and blur caches are sized and keyed by radius only: drop them for the new image.
        public void Init(int width, int height)
        {
            ClearCache();
        }

        public override bool MustReportProgress
        {
            get { return true;  }
        }

        public override string Name
        {
            get { return "Pencil Sketch"; }
        }

        public override string Info
        {
            get { return "Simulated pencil sketch"; }
        }

        [DoublePropertyAttribute(Name = "Outline", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0.65, Info = "", DisplayFormat = "0.00")]
        public double Outline
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Pencil Smear", DisplayOrder = 1, Min = 1, Max = 20, DefaultValue = 2, DisplayFormat = "0", Info = "")]
        public double BlurRadius
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Shading Amount", DisplayOrder = 2, Min = 1, Max = 20, DefaultValue = 10, DisplayFormat="0", Info = "")]
        public double MedianRadius
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Color Amount", DisplayOrder = 3, Min = 0, Max = 1, DefaultValue = 0.2, DisplayFormat = "0.00", Info = "")]
        public double ColorAmount
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] dst = result.Pixels;
            int[] src = bitmap.Pixels;
            int n = dst.Length;

            // Must run before the Sobel pass and before the cached median and blur, because they
            // and the loop all read this buffer; the loop takes its low byte as lightness.
            Saturation.DesaturateInBlueChannel(src, dst);
            // The loop later reads the second byte of each dst value as the edge strength for the
            // outline amount.
            EdgeDetect.QuadSobelSingleChannelToGreen(dst, bitmap.Width, bitmap.Height);

            // The radius is truncated to an integer. A null return ends Apply with result still
            // holding the intermediate buffer rather than a sketch.
            int[] med = CachedSingleMedian(dst, bitmap.Width, bitmap.Height, (int)MedianRadius, progressCallback);
            
            if (med == null)
                return result; // stop

            // Taken from dst before the loop writes to it, so both smoothed copies see the
            // unmodified intermediate values.
            int[] blur = CachedBlurSingle4(dst, bitmap.Width, bitmap.Height, (int)BlurRadius);

            // ColorAmount 0.2 gives 205, so colours move about 80% of the way to gray; ColorAmount
            // 1 gives 0 and keeps the source colours.
            int colorMul = 256 - (int)(ColorAmount * 256);
            // Outline 0.65 gives 166; used below to decide how much of the edge darkening is
            // applied.
            int edgeMul = (int)(Outline * 256);

            for (int i = 0; i < n; i++)
            {
                // Reports progress every 2048 pixels; this loop does not act on the callback's
                // return value.
                if (progressCallback != null)
                    if ((i % 2048 == 0))
                        progressCallback(UserInterface, 100 * i / n, null);


                int sobel = dst[i];
                int lightness = (byte)(sobel);
                int rgb = src[i];
                int r = (byte)(rgb >> 16);
                int g = (byte)(rgb >> 8);
                int b = (byte)rgb;
                // color
                r = r + ((lightness - r) * colorMul >> 8);
                g = g + ((lightness - g) * colorMul >> 8);
                b = b + ((lightness - b) * colorMul >> 8);
           


                lightness = (byte)med[i];

                int rr, gg, bb;
                // A median lightness of zero would divide by zero, so the colour-adjusted value is
                // kept as it is.
                if (lightness == 0)
                {
                    rr = r; gg = g; bb = b;
                }
                else
                {   // shading
                    // Divides by the local median lightness: r 100 with median 200 gives 128, and
                    // any channel above the median clamps to 255.
                    rr = (r << 8) / lightness;
                    if (rr > 255) rr = 255;
                    gg = (g << 8) / lightness;
                    if (gg > 255) gg = 255;
                    bb = (b << 8) / lightness;
                    if (bb > 255) bb = 255;
                }

                // outline
                lightness = (byte)blur[i];
                // Inverts the blurred lightness; a fully white blur gives 0, which forces black
                // below.
                lightness = (lightness == 255) ? 0 : 255 - lightness;
                if (lightness == 0)
                {
                    rr = lightness; gg = lightness; bb = lightness;
                }
                else
                {
                    // Burns the shaded value by the inverted blur: a blur of 55 gives 200, so 128
                    // becomes 255 - 127*256/200 = 93. Results below 0 clamp to 0.
                    rr = 255 - (((255 - rr) << 8) / lightness);
                    if (rr < 0) rr = 0;
                    gg = 255 - (((255 - gg) << 8) / lightness);
                    if (gg < 0) gg = 0;
                    bb = 255 - (((255 - bb) << 8) / lightness);
                    if (bb < 0) bb = 0;
                }

                // amount of outline
                lightness = (dst[i] & 0xff00) >> 8;
                lightness = 255 - lightness;
                // Pulls the factor back towards 255 by Outline. Edge 100 gives 155, and with
                // edgeMul 166 the factor becomes 255 - 65 = 190, scaling the channels to about
                // 74%.
                lightness = (255 + ((lightness - 255) * edgeMul >> 8));
                rr = (rr * lightness) >> 8;
                gg = (gg * lightness) >> 8;
                bb = (bb * lightness) >> 8;

                // Storing dst[i] last keeps the in-place loop correct: every read of dst at index
                // i above happens before this store.
                dst[i] = unchecked((int)0xff000000) | (rr << 16) | (gg << 8) | bb;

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
