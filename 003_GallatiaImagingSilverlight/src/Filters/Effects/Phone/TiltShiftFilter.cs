/*
 * Fakes a miniature look by keeping a horizontal band of rows sharp and blending the rows above
 * and below it toward a blurred copy of the image, more strongly the farther they are from the
 * band. The blurred copy is cached in a field across calls and is rebuilt only when it is missing
 * or the pixel count changes. ClearCache drops the cached arrays. FocusCenter and FocusSize, as
 * fractions of the height, decide where the band and the blend ramps lie. ApplyOnConstant fills
 * the result with the given color.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class TiltShiftFilter : SilverlightFilter
    {
        /// <summary>
        /// Caps each blend ramp at 30% of the image height.
        /// </summary>
        private const float MaxFallOffFactor = 0.3f;

        public TiltShiftFilter()
            : base(null)
        {
            TitlePaintEffect = "paint min";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "miniature";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Tilt/Shift"; }
        }

        public override string Info
        {
            get { return "Make objects on image look like toys"; }
        }

        [DoublePropertyAttribute(
            Name = "Focus Center",
            DisplayOrder = 0,
            Min = 0,
            Max = 1,
            DefaultValue = 0.5,
            Info = "")]
        public double FocusCenter
        {
            get;
            set;
        }

        [DoublePropertyAttribute(
            Name = "Focus Size (Radius)",
            DisplayOrder = 1,
            Min = 0,
            Max = 1,
            DefaultValue = 0.2,
            Info = "")]
        public double FocusSize
        {
            get;
            set;
        }

        int[] _blurred;

        int[] _contrasted;

        public override void ClearCache()
        {
            base.ClearCache();
            _blurred = null;
            _contrasted = null;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int l = bitmap.Pixels.Length;

            if (_blurred == null || _blurred.Length != l)
            {
                _blurred = new int[l];
                
                Array.Copy(bitmap.Pixels, _blurred, l);
                // The radius is fixed at 7, so the cached blur stays valid whatever the focus
                // settings are.
                Utilities.FastBlur.Blur(_blurred, bitmap.Width, bitmap.Height, 7);
            }

            int[] px = bitmap.Pixels;

            if (_contrasted == null || _contrasted.Length != l)
            {
                _contrasted = new int[l];
                for (int i = 0; i < l; i++)
                {
                    int c = px[i];
                    int red = (byte)(c >> 16);
                    int green = (byte)(c >> 8);
                    int blue = (byte)(c);

                    red = ((red * 282) >> 8) - 13;

                    if (red < 0) { red = 0; }
                    if (red > 255) { red = 255; }

                    green = ((green * 282) >> 8) - 13;

                    if (green < 0) { green = 0; }
                    if (green > 255) { green = 255; }

                    blue = ((blue * 282) >> 8) - 13;

                    if (blue < 0) { blue = 0; }
                    if (blue > 255) { blue = 255; }

                    _contrasted[i] = (unchecked((int)(0xff000000)) | red << 16 | green << 8 | blue);
                }
            }

            // The focus region spans FocusCenter plus or minus FocusSize as a fraction of the
            // height, clamped to 0..1.
            double fallOffFactorUp = FocusCenter - FocusSize;
            double fallOffFactorDown = FocusCenter + FocusSize;

            if (fallOffFactorUp < 0) { fallOffFactorUp = 0; }
            if (fallOffFactorUp > 1) { fallOffFactorUp = 1; }

            if (fallOffFactorDown < 0) { fallOffFactorDown = 0; }
            if (fallOffFactorDown > 1) { fallOffFactorDown = 1; }

            // An empty region, as with FocusSize 0, leaves nothing sharp, so the whole result is
            // the blurred copy.
            if (fallOffFactorUp >= fallOffFactorDown)
            {
                Array.Copy(_blurred, result.Pixels, _blurred.Length);
                return result;
            }


            int height = bitmap.Height;
            int width = bitmap.Width;
            



            // Example for height 1000 with the defaults of 0.5 and 0.2: start is 300, end is 700
            // and falloffSize is 200. The sharp band shrinks to row 500 alone, and the rows blend
            // over 200 rows on each side of it.
            int startOfFalloff = (int)(fallOffFactorUp * height);
            int endOfFalloff = (int)(fallOffFactorDown * height);
            int falloffSize = (endOfFalloff - startOfFalloff) >> 1;

            int topInfocus = startOfFalloff + falloffSize;
            int bottomInfocus = topInfocus;
            int bottomInfocus2 = topInfocus;

            // When the ramps would exceed the cap, they are shortened and the sharp band widens:
            // FocusSize 0.5 on height 1000 gives start 0, end 1000, ramps of 300 rows, and rows
            // 300..700 kept sharp.
            if (falloffSize > height * MaxFallOffFactor)
            {
                falloffSize = (int)(height * MaxFallOffFactor);
                bottomInfocus = startOfFalloff + falloffSize;
                bottomInfocus2 = endOfFalloff - falloffSize;
            }




            // If the region is a single row, falloffSize is 0 and inv becomes float infinity, so
            // every blended row clamps to fully blurred.
            float inv = 1.0f / falloffSize;
            






            int[] pixels_out = result.Pixels;
            int k = 0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int cForeground = px[k];

                    if (i < bottomInfocus || i > bottomInfocus2)
                    {
                        int cBackground = _blurred[k];

                        if (i > startOfFalloff || i < endOfFalloff)
                        {
                            byte br = (byte)(cBackground >> 16);
                            byte bg = (byte)(cBackground >> 8);
                            byte bb = (byte)(cBackground);


                            int resRed = (byte)(cForeground >> 16);
                            int resGreen = (byte)(cForeground >> 8);
                            int resBlue = (byte)(cForeground);

                            float fFactor = 0;
                            // Rows above the middle measure their distance from the top of the
                            // sharp band, and rows below measure it from the bottom. At the
                            // default settings, row 400 gets a factor of 100/200 = 0.5, a half
                            // blend, and rows 200 or more rows away reach 1, fully blurred.
                            if (i < topInfocus)
                            {
                                fFactor = (float)(bottomInfocus - i);
                            }
                            else { fFactor = (float)(i - bottomInfocus2); }
                            fFactor = fFactor * inv;
                            if (fFactor > 1) { fFactor = 1; }

                            // Blends linearly from the sharp pixel at factor 0 to the blurred one
                            // at factor 1, with alpha forced opaque.
                            cBackground = (unchecked((int)(0xff000000)) |
                                (byte)((((float)(br - resRed)) * fFactor) + resRed) << 16 |
                                (byte)((((float)(bg - resGreen)) * fFactor) + resGreen) << 8 |
                                (byte)((((float)(bb - resBlue)) * fFactor) + resBlue)
                                );

                        }
                        pixels_out[k] = cBackground;
                    }
                    else
                    {
                        // Rows inside the sharp band copy the input pixel with its own alpha.
                        pixels_out[k] = cForeground;
                    }

                    k++;
                }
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
