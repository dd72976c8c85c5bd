/*
 * Blends pixels outside an elliptical zone around Center toward FilterColor, or, when IsLight is
 * set, toward an overlay of that colour, producing a coloured vignette. Apply builds a per-channel
 * lookup table from the colour, takes the inner and outer radii from Size and Smoothness, and
 * optionally reduces the effect strength per pixel with cached noise scaled by Variance. Distances
 * are measured in coordinates normalised separately by width and height, so the clear zone
 * stretches with the image's aspect ratio. Pixels inside the inner radius and all alpha values
 * pass through untouched. ApplyOnConstant only copies the input.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

#endregion

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary> 
    ///     Applies a radial, colored vignette around a spot of an image.
    /// </summary> 
    public class SpotlightFilter : CacheBaseFilter
    {
        private List<KeyValuePair<string, Dictionary<string, Object>>> _presets;
        private Color _color;
        /// <summary>
        /// Holds 256 entries of 4 bytes each; bytes 0 to 2 of each entry hold red, green and blue,
        /// and the fourth byte is never written.
        /// </summary>
        private byte[] lut;

        public SpotlightFilter()
            : base(null)
        {
            // Each preset sets all five vignette properties by name. Center is given as fractions
            // of width and height, and Variance 0.0 turns the noise off.
            _presets = new List<KeyValuePair<string, Dictionary<string, Object>>>() {
                new KeyValuePair<string,Dictionary<string,object>>("soft", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.5,0.5) },
                    { "Size", 0.5 },
                    { "Smoothness", 0.63 },
                    { "Variance", 0.0 },
                    { "FilterColor", Color.FromArgb(255,0,0,0) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("strong", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.5,0.5) },
                    { "Size", 0.35 },
                    { "Smoothness", 0.9 },
                    { "Variance", 0.0 },
                    { "FilterColor", Color.FromArgb(255,0,0,0) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("dirty", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.5,0.5) },
                    { "Size", 0.35 },
                    { "Smoothness", 0.9 },
                    { "Variance", 0.72 },
                    { "FilterColor", Color.FromArgb(255,0,0,0) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("sky", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.25,0.79) },
                    { "Size", 0.5 },
                    { "Smoothness", 1.0 },
                    { "Variance", 0.8 },
                    { "FilterColor", Color.FromArgb(255,0,0,180) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("fluffy dream", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.77,0.78) },
                    { "Size", 0.5 },
                    { "Smoothness", 1.0 },
                    { "Variance", 0.8 },
                    { "FilterColor", Color.FromArgb(255,255,236,182) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("keyhole", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.5,0.5) },
                    { "Size", 0.36 },
                    { "Smoothness", 0.11 },
                    { "Variance", 0.0 },
                    { "FilterColor", Color.FromArgb(255,0,0,0) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("sunny", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.1,0.9) },
                    { "Size", 1.0 },
                    { "Smoothness", 0.4 },
                    { "Variance", 0.5 },
                    { "FilterColor", Color.FromArgb(255,251,255,65) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Mia's world", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.5,0.5) },
                    { "Size", 0.5 },
                    { "Smoothness", 1.0 },
                    { "Variance", 0.8 },
                    { "FilterColor", Color.FromArgb(255,255,255,255) }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("passion", new Dictionary<string, object>()
                {
                    { "Center", new Point(0.5,0.5) },
                    { "Size", 0.5 },
                    { "Smoothness", 1.0 },
                    { "Variance", 0.8 },
                    { "FilterColor", Color.FromArgb(255,247,33,0) }
                })
            };

            // Allocated once and refilled on every Apply call, because the table depends on the
            // current colour.
            lut = new byte[256 * 4];
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }

        public override bool MustReportProgress
        {
            get { return true; }
        }

        public override List<KeyValuePair<string, Dictionary<string, Object>>> Presets
        {
            get
            {
                return _presets;
            }
        }

        /// <summary> 
        ///     This filter's name
        /// </summary> 
        public override string Name
        {
            get { return @"Classic Vignette"; }
        }

        /// <summary> 
        ///     This filter's info
        /// </summary> 
        public override string Info
        {
            get { return @"Soft vignette"; }
        }

        [PositionProperty(Name="center",DisplayOrder=0,X=0.5,Y=0.5, Info="")]
        public Point Center
        { get; set; }

        [DoubleProperty(Name = "Size", DisplayOrder = 1, Min = 0, Max = 2, DefaultValue = 0.56, Info = "")]
        public double Size
        { get; set; }

        [DoubleProperty(Name = "Smoothness", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0.46, Info = "")]
        public double Smoothness
        { get; set; }

        [DoubleProperty(Name = "Variance", DisplayOrder = 3, Min = 0, Max = 1, DefaultValue = 0.0, Info = "")]
        public double Variance
        { get; set; }

        /// <summary>
        /// This property has no property attribute, unlike the others; Apply takes the overlay
        /// branch only when it is true, and it defaults to false.
        /// </summary>
        public bool IsLight
        { get; set; }

        [ColorProperty(Name = "Color", DisplayOrder = 4, DefaultValue = 0xFF000000, Info = "")]
        public Color FilterColor
        {
            get { return _color; }
            set { _color = value; }
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            // Canvas size
            int[] inPixels = bitmap.Pixels;
            int[] outPixels = result.Pixels;
            int width = bitmap.Width;
            int height = bitmap.Height;

            float roundBase = width > height ? height : width;
            float scale = 1f / roundBase;

            // Dividing by width and height separately maps both axes to 0..1, so a radius of 0.5
            // from the centre reaches the left and right edges and the top and bottom edges alike.
            float formerScaleX = 1f / width;
            float formerScaleY = 1f / height;

            // Filter Color
            int color = ColorHelper.IntFromColor(_color);
            // Splits the packed colour into channels for the plain blend branch.
            int filterColorR = (color >> 16) & 0xff;
            int filterColorG = (color >> 8) & 0xff;
            int filterColorB = color & 0xff;

            // Make up LUT for blending
            int v;
            // Entry i holds the result of combining an opaque gray pixel of level i with the
            // filter colour using PixelUtils.Overlay. The red, green and blue bytes are stored so
            // that each channel can later look up its own level.
            for (int i = 0; i < 256; ++i)
            {
                v = PixelUtils.CombinePixels(unchecked((int)0xFF000000) | (i << 16) | (i << 8) | i, color, PixelUtils.Overlay);
                lut[i << 2] = (byte)(v >> 16);
                lut[(i << 2) + 1] = (byte)(v >> 8);
                lut[(i << 2) + 2] = (byte)v;
            }

            // Basic setting
            int centerX = (int)(width * Center.X);
            int centerY = (int)(height * Center.Y);

            float smooth = (float)(Smoothness);
            float xsize = (float)(Size);

            // Example: Size 0.5 and Smoothness 0.63 give an outer radius of 0.185 and an inner
            // radius of 0.815. Pixels closer than 0.185 are left alone, and the effect ramps up
            // across the 0.63-wide band beyond it.
            float extRadius = (1 - smooth) * xsize;
            float intRadius = (1 + smooth) * xsize;

            float extRadiusSquare = extRadius * extRadius;

            float region = intRadius - extRadius;
            // With Smoothness 0 the band width is 0 and this becomes infinity; the ramp factor
            // then exceeds 1 and is clamped, which gives a hard edge.
            float regionDvd = 1 / region;

            bool isLight = IsLight;

            // Prepare noise
            int noise = (int)(Variance * 256);
            byte[] noiseResult = null;
            if (noise > 0)
            {
                // The noise buffer is read by pixel index, so it must hold at least width*height
                // bytes. If it is null, Apply returns before writing any pixel of result.
                noiseResult = GetCachedNoise(width, height, noise, 4, progressCallback);
                if (noiseResult == null)
                    return result;
            }

            int index = 0;
            for (int row = 0; row < height; ++row)
            {
                for (int cl = 0; cl < width; ++cl)
                {
                    // Alpha Effect
                    int pixelIn = inPixels[index];
                    // Keeps only the source alpha; the colour channels are added back after
                    // blending.
                    int newPixel = pixelIn & unchecked((int)0xFF000000);
                    int red = (byte)(pixelIn >> 16);
                    int green = (byte)(pixelIn >> 8);
                    int blue = (byte)pixelIn;

                    // Get point distance
                    float distX = centerX - cl;
                    float distY = centerY - row;

                    distX *= formerScaleX;
                    distY *= formerScaleY;

                    float distVct = distX * distX + distY * distY;

                    // Compares squared distances so the square root is only taken for pixels the
                    // effect reaches; closer pixels are copied unchanged.
                    if (distVct > extRadiusSquare)
                    {
                        float distRdu = ImageMath.SqrtFast(distVct);
                        // Example continued: at distance 0.5 the factor is (0.5 - 0.185) / 0.63 =
                        // 0.5, squaring gives 0.25, and without noise the weight is 64 out of 256.
                        float factorAlpha = (distRdu - extRadius) * regionDvd;

                        factorAlpha = factorAlpha * factorAlpha;
                        if (factorAlpha > 1f)
                            factorAlpha = 1f;

                        int na;
                        if (noise == 0) na = 256;
                        else
                        {
                            // Noise bytes below 64 count as 0, and the rest are scaled by 4. The
                            // result is mixed so that full strength stays 256 and the lowest value
                            // is 256 - noise. Example with noise 128 and byte 96: (96-64)*4 = 128,
                            // (128*128)>>8 = 64, and 64 + 256 - 128 = 192.
                            na = noiseResult[index];
                            na -= 64;
                            if (na < 0)
                                na = 0;
                            na *= 4;
                            na = ((na * noise) >> 8) + 256 - noise;

                            // Caps the value so that the final blend weight never exceeds 256.
                            if (na > 256)
                                na = 256;
                        }

                        // The final blend weight ranges from 0 to 256, where 256 replaces the
                        // channel entirely with the target.
                        int a = (int)(factorAlpha * na);
                        if (isLight)
                        {
                            // Each channel indexes the table at its own level and takes its own
                            // channel's byte from the overlay result.
                            int f2 = lut[red << 2];
                            int f3 = lut[(green << 2) + 1];
                            int f4 = lut[(blue << 2) + 2];

                            red = red + (((f2 - red) * a) >> 8);
                            green = green + (((f3 - green) * a) >> 8);
                            blue = blue + (((f4 - blue) * a) >> 8);
                        }
                        else
                        {
                            // Linear blend toward the flat filter colour; the arithmetic right
                            // shift rounds toward negative infinity when the difference is
                            // negative.
                            red = red + (((filterColorR - red) * a) >> 8);
                            green = green + (((filterColorG - green) * a) >> 8);
                            blue = blue + (((filterColorB - blue) * a) >> 8);
                        }

                        pixelIn=newPixel | (red << 16) | (green << 8) | blue;
                    }
                    outPixels[index++] = pixelIn;
                }
            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);
            return result;
        }

        /// <summary>
        /// Returns an unaltered copy of the input pixels; the color argument is not used.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
