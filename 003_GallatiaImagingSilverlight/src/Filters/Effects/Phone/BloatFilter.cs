/*
 * Magnifies a round or oval region by inverse mapping: every output pixel samples the source at a
 * point pulled toward the center, by an amount that fades to zero at the radius. Distances are
 * measured in image-relative units, normalized by the width horizontally and by the height times
 * AspectRatio vertically, so AspectRatio stretches the region vertically. Samples are bilinearly
 * interpolated from four neighbors, clamped at the borders, and written fully opaque. Progress is
 * reported, and cancellation honored, every 32 rows.
 */
using System;
using Gallatia.Imaging.FilterProperties;
using System.Windows;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Generic bloatus, with position, strength and oval shape.
    /// </summary>
    public class BloatFilter : SilverlightFilter
    {
        public BloatFilter() : base(null)
        {
            this.TitlePaintEffect = "paint effect";
            this.TitleEraseEffect = "paint orig";
            this.TitleResetToEffect = "effect";
            this.TitleResetToOriginal = "original";
            this.SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Bloat"; }
        }

		public override string Info
		{
			get { return "Bloats parts of the image."; }
		}

		public override bool MustReportProgress
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Fractions of width and height; (0.5, 0.5) is the image center.
		/// </summary>
		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center
		{
			get;
			set;
		}

		[DoubleProperty(Name = "Strength", DisplayOrder = 1, Min = 0, Max = 2, DefaultValue = 0.3, DisplayFormat = "0.00", Info = "")]
		public double Strength
		{
			get;
			set;
		}

		[DoubleProperty(Name = "Radius", DisplayOrder = 2, Min = 0, Max = 2, DefaultValue = 0.6, DisplayFormat = "0.00", Info = "")]
		public double Radius
		{
			get;
			set;
		}

		[DoubleProperty(Name = "Oval Shape", DisplayOrder = 3, Min = 0.2, Max = 5, DefaultValue = 1, DisplayFormat = "0", Info = "")]
		public double AspectRatio
		{
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            var pixelsSrc = bitmap.Pixels;
            var pixelsDst = result.Pixels;
            var width = result.Width;
            var height = result.Height;

            int pos = 0;

            float bumpAmount = (float)Strength;
            float bumpRadius = (float)Radius;

            var center = Center;
            int imageCenterX = (int)(center.X * width);
            int imageCenterY = (int)(center.Y * height);
            float normalizationFactorX;
            float normalizationFactorY;
            normalizationFactorX = 1.0f / width;

            // A larger AspectRatio shrinks vertical distances, so the affected area reaches
            // further up and down.
            normalizationFactorY = (float)(1.0 / (height * AspectRatio));

            for (int y = 0; y < height; y++)
            {
                if (progressCallback != null && y % 32 == 0)
                {
                    if (progressCallback(UserInterface, y * 100 / height, null))
                        return result;
                }
                for (int x = 0; x < width; x++)
                {
                    // Vector from the pixel to the center; sampling along it moves inward, which
                    // magnifies what lies near the center.
                    int deltaX = imageCenterX - x;
                    int deltaY = imageCenterY - y;

                    float normalizedDeltaX = deltaX * normalizationFactorX;
                    float normalizedDeltaY = deltaY * normalizationFactorY;

                    float distance = (float)Math.Sqrt(normalizedDeltaX * normalizedDeltaX + normalizedDeltaY * normalizedDeltaY);

                    // The sign of Radius is ignored.
                    float scale = bumpRadius;

                    if (scale < 0)
                    {
                        scale = -scale;
                    }

                    // The tiny addend avoids dividing by zero at Radius 0, where only the exact
                    // center keeps factor 1. Trace: on a 100x100 image with the center at (0.5,
                    // 0.5), pixel x = 60, y = 50 has distance 0.1, and Radius 0.6 gives factor 1 -
                    // 0.1/0.6, about 0.833.
                    float factor = 1.0f - distance / (scale + 0.000001f);

                    if (factor < 0)
                        factor = 0;
                    else if (factor > 1)
                        factor = 1;

                    // Continuing the example with Strength 0.3: sx = 60 - 10*0.833*0.3 = 57.5.
                    // Where factor * Strength exceeds 1, the sample lands past the center, on the
                    // opposite side.
                    float sx = (x + deltaX * factor * bumpAmount);
                    float sy = (y + deltaY * factor * bumpAmount);

                    // Clamping keeps the sample on the image before its integer parts index the
                    // array.
                    if (sx < 0)
                        sx = 0;
                    if (sy < 0)
                        sy = 0;

                    if (sx >= width)
                        sx = width - 1;
                    if (sy >= height)
                        sy = height - 1;

                    int x2 = (int)sx;
                    int y2 = (int)sy;

                    // The fractional offsets are the bilinear weights; 57.5 gives x2 = 57 and xoff
                    // = 0.5.
                    float xoff = sx - x2;
                    float yoff = sy - y2;

                    int x3 = x2 + 1;
                    int y3 = y2 + 1;

                    // At the last row or column the second neighbor repeats the first, so no read
                    // goes past the edge.
                    if (y3 >= height)
                        y3 = y2;
                    if (x3 >= width)
                        x3 = x2;

                    int pixel1 = pixelsSrc[y2 * width + x2];
                    int pixel2 = pixelsSrc[y2 * width + x3];
                    int pixel3 = pixelsSrc[y3 * width + x2];
                    int pixel4 = pixelsSrc[y3 * width + x3];

                    // Red is interpolated across x in the top and bottom rows, then between those
                    // rows across y; green and blue follow the same pattern.
                    float tbx = (byte)(pixel1 >> 16) + xoff * ((int)(byte)(pixel2 >> 16) - (int)(byte)(pixel1 >> 16));
                    float tby = (byte)(pixel3 >> 16) + xoff * ((int)(byte)(pixel4 >> 16) - (int)(byte)(pixel3 >> 16));

                    byte nr = (byte)(tbx + yoff * (tby - tbx));

                    tbx = (byte)(pixel1 >> 8) + xoff * ((int)(byte)(pixel2 >> 8) - (int)(byte)(pixel1 >> 8));
                    tby = (byte)(pixel3 >> 8) + xoff * ((int)(byte)(pixel4 >> 8) - (int)(byte)(pixel3 >> 8));

                    byte ng = (byte)(tbx + yoff * (tby - tbx));

                    tbx = (byte)pixel1 + xoff * ((int)(byte)pixel2 - (int)(byte)pixel1);
                    tby = (byte)pixel3 + xoff * ((int)(byte)pixel4 - (int)(byte)pixel3);

                    byte nb = (byte)(tbx + yoff * (tby - tbx));

                    // Alpha is forced to opaque regardless of the source.
                    pixelsDst[pos] = unchecked((int)0xff000000) | nr << 16 | ng << 8 | nb;

                    pos++;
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
            Utilities.DrawingHelper.Fill(result, (int)color);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
