/*
 * Simulates a zoom blur. Each output pixel averages samples taken along the line from the chosen
 * centre through that pixel, with the offset scaled outward from 1 up to 1 + Speed*0.2. Colour
 * channels are summed two at a time in packed integers and then divided by 32. Rows are processed
 * top to bottom, with progress reported and cancellation checked every 32 rows.
 */
using Gallatia.Imaging.Silverlight.Utilities;
using Gallatia.Imaging.FilterProperties;


namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class ZoomBlurFilter : SilverlightFilter
    {
        public ZoomBlurFilter()
            : base( null )
        {
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";

            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues( this );
        }

        public override string Name
        {
            get { return "Zoom Motion"; }
        }

        public override string Info
        {
            get { return "Simulates fast zooming motion"; }
        }

        public override bool MustReportProgress
        {
            get { return true; }
        }

        //center - the center of the zoom motion, relative to the picture size
        [PositionProperty( Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.3, Info = "" )]
        public System.Windows.Point Center
        { get; set; }

        [DoubleProperty( Name = "Speed", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 0.5, Info = "" )]
        public double ZoomBlur
        {get; set;}

        public override BitmapBase Apply( BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback )
        {
            int[] inPixels = bitmap.Pixels;

            int[] outPixels = result.Pixels;
            int width = result.Width;
            int height = result.Height;
            int index = 0;
            int x, y, x1, y1;
            float adjuster, amount, stepdegree;
            int sample, alphaGreenSum, redBlueSum, k;
            float s;
            int sx, sy;

            var center = Center;

            // Center holds fractions of the picture size; for example, 0.5, 0.3 on a 200×100 image
            // gives pixel (100, 30).
            x = (int)(center.X * width);
            y = (int)(center.Y * height);

            adjuster = 0.2f;
            amount = (float)ZoomBlur * adjuster;
            // Speed 0.5 gives amount 0.1 and a step of 0.1/31, so s runs 1, 1.0032, … up to 1.1,
            // 32 samples. With Speed 0 all 32 samples are the pixel itself.
            stepdegree = (amount * 1f) / 31;

            for( sy = 0; sy < height; sy++ ) {
                if( progressCallback != null && sy % 32 == 0 ) {
                    // A true return from the callback stops early and returns the partly filled
                    // result.
                    if( progressCallback.Invoke( UserInterface, (float)(sy * 100 / height), null ) ) return result; }

                for( sx = 0; sx < width; sx++ ) {
                    x1 = sx;
                    y1 = sy;

                    x1 -= x;
                    y1 -= y;

                    sample = 0;
                    alphaGreenSum = 0;
                    redBlueSum = 0;

                    for( s = 1f, k = 0; k < 32; s += stepdegree, k++ ) {
                        // Sample positions move outward from the centre and are clamped to the
                        // image edges.
                        int tx = (int)(x1 * s + x);
                        int ty = (int)(y1 * s + y);

                        if( tx < 0 ) {
                            tx = 0; }
                        else if( tx >= width ) {
                            tx = width - 1; }

                        if( ty < 0 ) {
                            ty = 0; }
                        else if( ty >= height ) {
                            ty = height - 1; }

                        sample = (inPixels[ tx + width * ty ]);
                        // Masking with 0x00FF00FF keeps two 8-bit channels in separate 16-bit
                        // lanes. Thirty-two samples of 255 sum to 8160, so the lanes never carry
                        // into each other.
                        alphaGreenSum += (sample >> 8) & 0x00FF00FF;
                        redBlueSum += (sample & 0x00FF00FF);
                    }

                    // Shifting by 5 divides the sums by 32. The mask drops bits that spilled below
                    // each lane, and alpha and green shift back into place.
                    alphaGreenSum >>= 5;
                    alphaGreenSum = (alphaGreenSum & 0x00FF00FF) << 8;

                    redBlueSum >>= 5;
                    redBlueSum = (redBlueSum & 0x00FF00FF);

                    outPixels[ index ] = alphaGreenSum|redBlueSum;

                    index++;
                }
            }

            if( progressCallback != null )
                progressCallback.Invoke( UserInterface, 100, null );

            return result;
        }

        public override BitmapBase ApplyOnConstant( BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback )
        {
            // The input is ignored; the whole result is filled with the given colour.
            DrawingHelper.Fill( result, (int)color );
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
