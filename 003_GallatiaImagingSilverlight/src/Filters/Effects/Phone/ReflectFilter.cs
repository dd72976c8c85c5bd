/*
 * Mirrors one side of the image onto the other across a line placed by Offset. Orientation
 * Horizontal uses Offset.Y and reflects rows across a horizontal line; Vertical uses Offset.X and
 * reflects columns across a vertical line. Apply first copies the whole source into result, then
 * overwrites only the side being replaced, reading from the other side of the same buffer, which
 * the loop never writes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class ReflectFilter : SilverlightFilter
    {
        /// <summary>
        /// A single preset whose keys spell the Offset and MirrorOrientation property names.
        /// </summary>
        List<KeyValuePair<string, Dictionary<string, object>>> _presets;

        public ReflectFilter()
            : base(null)
        {

            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
            {
                new KeyValuePair<string, Dictionary<string, object>>("horizontal", new Dictionary<string,object>(){{"Offset", new Point(0.5, 0.5)}, {"MirrorOrientation", Orientation.Horizontal}}),
            };

            // the unimportant part
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            SetPropertyStorageAndInitValues(this);
        }

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }

        public override string Name
        {
            get { return "Mirror"; }
        }

        public override string Info
        {
            get { return "Mirror an image horizontally or vertically"; }
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }


        Point _offset;
        [PositionPropertyAttribute(Name = "location", DisplayOrder = 1, X = 0.5, Y = 0.5, Info = "")]
        public Point Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }



        Orientation _mirrorOrientation;
        [OrientationPropertyAttribute(Name = "Orientation", DisplayOrder = 0, DefaultValue = Orientation.Vertical, Info = "")]
        public Orientation MirrorOrientation
        {
            get { return _mirrorOrientation; }
            set { _mirrorOrientation = value; }
        }



        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            double pos;
            if (_mirrorOrientation == Orientation.Horizontal) // Actually inverted
                pos = Offset.Y;
            else
                pos = Offset.X;

            // Chooses which side is replaced. Above 0.5 the part past the line is overwritten from
            // the part before it; at 0.5 or below, the part before the line is overwritten from
            // the part after it. So the replaced side is never the larger one.
            bool mirrorUpper = pos > 0.5;


            // The copy keeps the untouched side and supplies the pixels the loop reads back out of
            // dst.
            Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
            int[] dst = result.Pixels;
            int w = bitmap.Width;



            bool isHorizontalMirror = _mirrorOrientation == Orientation.Horizontal;


            bool hide = false;


            int posX;
            int posY;
            int st1 = 0;
            int st2 = 0;

            int p1 = 0;
            int pos2;
            int h2 = bitmap.Height;
            int w2 = bitmap.Width;



            // The loop bounds, rows st2..h2 and columns st1..w2, cover only the replaced side, and
            // p1 starts at the first row of that range.
            if (isHorizontalMirror)
            {
                // Truncated line position: on a height of 100, a position of 0.3 gives 30, so rows
                // 0..29 are replaced.
                pos2 = (int)(bitmap.Height * pos);

                if (mirrorUpper)
                {
                    p1 = pos2 * bitmap.Width;
                    st2 = pos2;
                }
                else
                    h2 = pos2;
            }
            else
            {
                pos2 = (int)(w * pos);

                if (mirrorUpper)
                    st1 = pos2;
                else
                    w2 = pos2;
            }


            for (posY = st2; posY < h2; posY++)
            {


                for (posX = st1; posX < w2; posX++)
                {
      
                    int h3 = isHorizontalMirror ? posY : posX;


                    hide = h3 >= pos2;


                    // Reflects across the boundary between pos2-1 and pos2; the source index is
                    // pos2 + diff2 = 2*pos2 - h3 - 1. With pos2 30, row 29 takes row 30 and row 0
                    // takes row 59. With pos2 70 on a height of 100, row 70 takes row 69 and row
                    // 99 takes row 40.
                    int diff2 = pos2 - h3 - 1;  // Mirror to

                    bool shouldHide = mirrorUpper ? !hide : hide;
                    if (!shouldHide)
                    {
                        int tp;
                        if (isHorizontalMirror)
                            tp = ((pos2 + diff2) * w + posX);
                        else
                            tp = (posY * w + (pos2 + diff2));
                        dst[p1 + posX] = dst[tp];
                    }
                }

                // p1 tracks the start of row posY in dst.
                p1 += w;
    
            }

            return result;
        }


        /// <summary>
        /// The constant case only fills result with the given colour.
        /// </summary>
        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            DrawingHelper.Fill(result, (int)color);
            return result;
        }

    }
}
