/*
 * Displaces every pixel by a pseudo-random offset read from a 256-by-256 noise table and samples
 * the source bilinearly at the shifted position, giving a scattered copy. The table is created on
 * the first Apply and reused by later calls on the same instance, so the pattern stays the same
 * across runs. Shake scales the offsets. Constant inputs are filled with their colour unchanged.
 */
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Fuzz
    /// </summary>
    public class FuzzFilter : SilverlightFilter
    {
        #region Constructor

        public FuzzFilter() : base(null)
        {
            // setup default values for undo/redo
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }


        #endregion

        #region Overrides

        public override string Name
        {
            get { return "Fuzz"; }
        }

        public override string Info
        {
            get { return "Spreads parts of the image in various directions"; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the amount of shake.
        /// </summary>
        [DoubleProperty(Name = "Amount", DisplayOrder = 0, Min = 2, Max = 100, DefaultValue = 20d, Info = "")]
        public double Shake { get; set; }

        #endregion

        #region Local vars

        /// <summary>
        /// The noise array.
        /// </summary>
        private int[] noise;

        #endregion
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            if (noise == null)
            {
                noise = WriteableBitmapHelper.GetRandomNoiseArray(256, 256);
            }

            int[] srcPixels = bitmap.Pixels;
            int[] resultPixels = result.Pixels;

            int width = bitmap.Width;
            int height = bitmap.Height;

            // Shake is scaled by the image width, and the same factor is used for both axes. For
            // example, Shake 20 on a 400-pixel-wide image gives 0.05, so a component of 127 moves
            // the sample 6.35 pixels and -128 moves it -6.4 pixels.
            float shakeScale = (float)(Shake) / (float)width;                        

            int yi = 0;

            for (int y = 0; y < height; y++)
            {
                // Progress is reported every 16 rows. A true return from the callback stops Apply
                // and returns result with the remaining rows unwritten.
                if (progressCallback != null && y % 16 == 0 && progressCallback(UserInterface, y * 100 / height, null))
                {
                    return result;
                }

                for (int x = 0; x < width; x++)
                {
                    // Doubling x and y and masking to 0..255 uses every other noise cell, so the
                    // pattern repeats every 128 pixels in each direction. The row stride of 256
                    // matches the table width.
                    int noiseValue = noise[((y << 1) & 255) * 256 + ((x << 1) & 255)];
                    // Bits 8..15 of the noise value drive the horizontal offset and bits 0..7 the
                    // vertical one. Subtracting 128 centres each on zero, giving -128..127.
                    int xComponent = (byte)(noiseValue >> 8);
                    int yComponent = (byte)noiseValue;

                    xComponent -= 128;
                    yComponent -= 128;

                    float offsetX = (float)xComponent * shakeScale;
                    float offsetY = (float)yComponent * shakeScale;

                    // yi walks width*height consecutive entries of result, so its pixel array must
                    // hold at least that many.
                    resultPixels[yi++] = ImageMath.GetPixelBilinear(srcPixels, width, height, (float)x + offsetX, (float)y + offsetY);
                }
            }

            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100, null);
            }

            return result;
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            int[] resultPixels = result.Pixels;

            int numPixels = resultPixels.Length;
            int clr = (int)color;

            for (int i = 0; i < numPixels; i++)
            {
                resultPixels[i] = clr;
            }

            return result;
        }

        public override bool ChangesImageDimensions { get { return false; } }
    }    
}
