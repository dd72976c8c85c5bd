/*
 * Renders the picture as woven lines from its edges. A grey copy goes into the blue channel of the
 * result buffer and is blurred by the amount set as Direction. An edge detector then writes edge
 * strength into the green channel, and that strength scales each original pixel's colour.
 * Intensity amplifies the edge strength, and Amount blends it back toward full brightness.
 */
using Gallatia.Imaging.Silverlight.Utilities;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class WovenFilter : CacheBaseFilter
    {
        public WovenFilter()
            : base( null )
        {
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";

            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues( this );
        }

        public override bool MustReportProgress
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Woven"; }
        }

        public override string Info
        {
            get { return "Creates image out of woven lines"; }
        }

        [DoubleProperty( Name = "Intensity", DisplayOrder = 0, Min = 1, Max = 200, DefaultValue = 30, Info = "", DisplayFormat="0" )]
        public double Intensity
        { get; set; }

        /// <summary>
        /// Users see this setting as Direction; its value is cast to int and used as the blur size.
        /// </summary>
        [DoubleProperty( Name = "Direction", DisplayOrder = 1, Min = 29, Max = 300, DefaultValue = 100, Info = "", DisplayFormat="0" )]
        public double Thickness
        { get; set; }

        [DoubleProperty( Name = "Amount", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 1, Info = "", DisplayFormat="0.00" )]
        public double Amount
        { get; set; }

        public override BitmapBase Apply( BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback )
        {
            //Init
            var outPixels = result.Pixels;
            int[] inPixels = bitmap.Pixels;

            int length = outPixels.Length;

            // The result is 256 minus Amount*256. Amount 1 gives 0, keeping the edge effect in
            // full; Amount 0 gives 256, which pushes the factor to 255 and leaves the original
            // nearly unchanged.
            int originalInt = (int)(Amount * 256.0);

            originalInt = 256 - originalInt;

            int intensityInt = (int)(Intensity * 256.0);

            Saturation.DesaturateInBlueChannel( inPixels, outPixels );

            var thicknessVar = (int)Thickness;

            // With no blur, the edge buffer is outPixels itself. The loop still works because each
            // index is read from it before outPixels[i] is overwritten.
            var pixelsToBeUsedForEdge = outPixels;

            if( thicknessVar != 0 ) {
                pixelsToBeUsedForEdge = CachedBlurSingle4( outPixels, bitmap.Width, bitmap.Height, thicknessVar ); }

            EdgeDetect.QuadSobelSingleChannelToGreen( pixelsToBeUsedForEdge, bitmap.Width, bitmap.Height ); //Create woven edge from blurred edge

            for( int i = 0; i < length; ++i ) {
                //Report
                if( progressCallback != null ) {
                    if( i % 2048 == 0 ) progressCallback.Invoke( UserInterface, ((float)(i * 100 / length)), null );
                }

                int edgePixel = pixelsToBeUsedForEdge[ i ];

                // The edge value is read from the green channel (bits 8–15), where the edge
                // detector put it.
                int edgeStrength = (byte)(edgePixel >> 8);

                int origPixel = inPixels[ i ];

                byte origA = (byte)(origPixel >> 24);

                int origR = (byte)(origPixel >> 16);
                int origG = (byte)(origPixel >> 8);
                int origB = (byte)(origPixel);

                // Example: edge 5 at Intensity 30 gives 5*7680>>8 = 150. With Amount 0.5
                // (originalInt 128), the blend gives 150 + (105*128>>8) = 202, so each colour is
                // scaled by 202/256.
                edgeStrength = edgeStrength * intensityInt >> 8;

                if( edgeStrength > 255 ) edgeStrength = 255;

                edgeStrength = (edgeStrength) + ((255 - (edgeStrength)) * originalInt >> 8);

                origR = origR * edgeStrength >> 8;
                origG = origG * edgeStrength >> 8;
                origB = origB * edgeStrength >> 8;

                // Alpha is copied unchanged from the original pixel.
                outPixels[ i ] = (origA << 24) | (origR << 16) | (origG << 8) | (origB);
            }

            if( progressCallback != null ) progressCallback.Invoke( UserInterface, 100, null );

            return result;
        }

        public override BitmapBase ApplyOnConstant( BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback )
        {
            // The input is ignored; every result pixel is filled with the given colour.
            var pixels = result.Pixels;
            int length = pixels.Length;

            int colorInt = (int)color;

            for( int i = 0; i < length; ++i ) {
                pixels[ i ] = colorInt; }

            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
