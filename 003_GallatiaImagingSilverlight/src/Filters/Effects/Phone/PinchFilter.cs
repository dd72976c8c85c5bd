/*
 * Warps the image around a centre point by inverse mapping. For each output pixel it computes
 * where in the source to sample, then reads that point with bilinear interpolation. The
 * displacement is the pixel's offset from the centre, scaled by Strength and by a linear falloff
 * that is 1 at the centre and 0 at Radius; vertical distance is measured against the Oval Shape
 * factor. Output is written in raster order with alpha forced opaque, and src is indexed with the
 * result's width and height.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// This will squeeze the image around given point
    /// </summary>
    public class PinchFilter : SilverlightFilter
    {
        public PinchFilter()
            : base(null)
        {
            // the unimportant part
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get { return "Pinch"; }
        }

        public override string Info
        {
            get { return "Pinches parts of the image."; }
        }

        public override bool MustReportProgress
        {
            get { return true; }
        }

        [PositionPropertyAttribute(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
        public Point Center
        {
            get;
            set;
        }

      
        [DoublePropertyAttribute(Name = "Strength", DisplayOrder = 1, Min = -2, Max = 0.0, DefaultValue = -0.3, DisplayFormat = "0.00", Info = "")]
        public double Strength
        {
            get;
            set;
        }

        [DoublePropertyAttribute(Name = "Radius", DisplayOrder = 2, Min = 0, Max = 2.0, DefaultValue = 0.6, DisplayFormat = "0.00", Info = "")]
        public double Radius
        {
            get;
            set;
        }


        [DoublePropertyAttribute(Name = "Oval Shape", DisplayOrder = 3, Min = 0.2, Max = 5.0, DefaultValue = 1, DisplayFormat = "0", Info = "")]
        public double AspectRatio
        {
            get;
            set;
        }


        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] src = bitmap.Pixels;
            int[] dst = result.Pixels;
            int w = result.Width, h = result.Height;
            int i = 0;


            float strength = (float)Strength;

            float rad = (float)Radius;



            int x; int y;
            {
                // Center is a 0..1 fraction of the image; truncation gives a pixel position, so
                // 0.5 on a 101-wide image gives 50.
                Point p = Center;
                x = (int)(p.X * w);
                y = (int)(p.Y * h);
            }



            // Horizontal distance is measured in widths and vertical distance in height *
            // AspectRatio units. An AspectRatio above 1 therefore shrinks dy and stretches the
            // affected area vertically into an oval; the 0.2 minimum keeps this divisor non-zero.
            float ilen = 1 / (float)w;
            float iaspectRatio = 1 / (float)(h * AspectRatio);


            for (int py = 0; py < h; py++)
            {

                // Progress is reported every 32 rows; the return value is not checked here.
                if (progressCallback != null)
                    if ((py % 32) == 0)
                        progressCallback(UserInterface, 100 * py / h, null);

                for (int px = 0; px < w; px++)
                {




                    {   // pinch
                        int x1 = x - px;
                        int y1 = y - py;

                        float dx = x1 * ilen;
                        float dy = y1 * iaspectRatio;
                        float len = (float)Math.Sqrt(dx * dx + dy * dy);


                        // Only the magnitude of Radius matters. The tiny constant keeps a Radius
                        // of 0 from dividing by zero, which makes diff 0 everywhere except the
                        // centre itself.
                        float wave = rad;
                        if (wave < 0)
                            wave = -wave;

                        // Linear falloff: at half the radius diff is 0.5, and at or beyond the
                        // radius it is 0, which leaves those pixels unmoved.
                        float diff = 1 - len / (wave + 0.000001f);
                        if (diff < 0)
                            diff = 0;
                        else if (diff > 1)
                            diff = 1;

                        // Worked example on a 100×100 image with centre 50,50, Radius 0.6 and
                        // Strength -0.3: pixel (40,50) has x1 10, len 0.1 and diff 0.833, so it
                        // samples x 37.5. A negative strength samples farther from the centre than
                        // the pixel itself, drawing the picture inwards.
                        float px2 = px + x1 * diff * strength;
                        float py2 = py + y1 * diff * strength;

                        // Clamps the sample point inside the image, so strong warps repeat border
                        // pixels instead of indexing outside src.
                        if (px2 < 0) px2 = 0;
                        if (py2 < 0) py2 = 0;
                        if (px2 >= w) px2 = w - 1;
                        if (py2 >= h) py2 = h - 1;

                        int ix1 = (int)px2; int iy1 = (int)py2;
                        float fx = px2 - ix1; float fy = py2 - iy1;

                        // On the last row or column the second neighbour falls back to the first,
                        // which keeps all four reads in bounds.
                        int ix2 = ix1 + 1;
                        int iy2 = iy1 + 1;
                        if (iy2 >= h) iy2 = iy1;
                        if (ix2 >= w) ix2 = ix1;

                        int rgb1 = src[iy1 * w + ix1];
                        int rgb2 = src[iy1 * w + ix2];
                        int rgb3 = src[iy2 * w + ix1];
                        int rgb4 = src[iy2 * w + ix2];



                        // Each channel is interpolated along x on the upper and lower rows, then
                        // between those along y; the byte casts truncate.
                        float tx;
                        float ty;

                        // r
                        tx = (byte)(rgb1 >> 16) + fx * ((byte)(rgb2 >> 16) - (byte)(rgb1 >> 16));
                        ty = (byte)(rgb3 >> 16) + fx * ((byte)(rgb4 >> 16) - (byte)(rgb3 >> 16));
                        byte r = (byte)(tx + fy * (ty - tx));

                        // g
                        tx = (byte)(rgb1 >> 8) + fx * ((byte)(rgb2 >> 8) - (byte)(rgb1 >> 8));
                        ty = (byte)(rgb3 >> 8) + fx * ((byte)(rgb4 >> 8) - (byte)(rgb3 >> 8));
                        byte g = (byte)(tx + fy * (ty - tx));

                        // b
                        tx = (byte)(rgb1) + fx * ((byte)(rgb2) - (byte)(rgb1));
                        ty = (byte)(rgb3) + fx * ((byte)(rgb4) - (byte)(rgb3));
                        byte b = (byte)(tx + fy * (ty - tx));

                        // i advances once per pixel, so it stays equal to py * w + px.
                        dst[i++] = unchecked((int)0xff000000) | (r << 16) | (g << 8) | b;
                    }
                }
            }


            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }


        /// <summary>
        /// A warp of a single colour is that same colour, so the constant case only fills.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            DrawingHelper.Fill(result, (int)color);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false;  }
        }
    }
}
