/*
 * Sharpens an image with a fixed 3x3 kernel whose center weight of 1.8, less its four 0.2
 * neighbors, sums to 1, so flat areas keep their color while edges get stronger. Apply hands the
 * whole convolution to a utility and reports progress only once, at 100. ApplyOnConstant writes
 * the given color to every pixel.
 */
using Gallatia.Imaging.FilterProperties;
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class SharpenFilter : SilverlightFilter
    {
        private static float[] sharpenMatrix = {
            0f,-0.2f,0f, 
            -0.2f, 1.8f, -0.2f,  
            0f,-0.2f,0f}; 
        
        
        
        
        public SharpenFilter()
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

        

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            Utilities.ConvolutionSlow.ConvolveClampEdges(sharpenMatrix, 3, 3, bitmap.Pixels, result.Pixels, bitmap.Width, bitmap.Height);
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
            // Because the kernel sums to 1, a uniform image stays uniform under it, so filling
            // with the color gives the same result that the convolution would.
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
