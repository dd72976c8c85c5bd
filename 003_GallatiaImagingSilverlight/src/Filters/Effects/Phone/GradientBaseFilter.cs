/*
 * Fills the result bitmap with a linear gradient on the UI thread, built from the `Gradient` stop
 * list and the `StartStop` vector. These two properties carry attribute defaults and are filled by
 * `SetPropertyStorageAndInitValues` in the constructor. `UiThreadPreprocess` reuses one rectangle,
 * brush and stop collection across calls, syncs them to the current property values, and renders
 * the rectangle into the result. Input pixels are not read, so the output is the gradient alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Gallatia.Imaging.Silverlight.Utilities;
using Gallatia.Imaging.FilterProperties;
using System.Collections.Generic;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public abstract class GradientBaseFilter : CacheBaseFilter
    {
        /// <summary>
        /// The shape, stops, brush and both points are kept between calls, so each run only updates
        /// values instead of building new objects.
        /// </summary>
        private Rectangle _rect = new Rectangle();
        private GradientStopCollection _gradients = new GradientStopCollection();
        private LinearGradientBrush _linearBrush = new LinearGradientBrush();
        private Point _start = new Point(0.0, 0.0);
        private Point _stop = new Point(1.0, 1.0);

        public GradientBaseFilter()
            : base(null)
        {
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            // Runs after the titles are set, passing this instance so the attributed properties
            // below get their storage and defaults.
            SetPropertyStorageAndInitValues(this);

            HasUiThreadStepNotEncouraged = true;
        }
        
        /// <summary>
        /// With the defaults, the gradient runs from opaque red at offset 0 to opaque yellow at
        /// offset 1.
        /// </summary>
        [GradientProperty(Name = "Gradient", DisplayOrder = 0, Offsets = new float[] { 0.0f, 1.0f }, Colors = new uint[] { 0xFFFF0000, 0xFFFFFF00 }, Info = "")]
        public virtual List<GradientInfo> Gradient { get; set; }

        /// <summary>
        /// The defaults (0,0) to (1,1) make a diagonal from the top-left to the bottom-right
        /// corner.
        /// </summary>
        [VectorProperty(Name = "start & stop", DisplayOrder = 1, X1 = 0, Y1 = 0, X2 = 1, Y2 = 1, Info = "")]
        public virtual Vector2 StartStop { get; set; }

        public override void UiThreadPreprocess(SilverlightBitmap bitmap, SilverlightBitmap result)
        {
            var gradient = Gradient;
            var gradientStopCount = gradient.Count;
            // Trims and then pads the reused collection until its count matches the property. An
            // empty list leaves the brush with no stops.
            while (_gradients.Count > gradientStopCount)
            {
                _gradients.RemoveAt(_gradients.Count - 1);
            }

            while (_gradients.Count < gradientStopCount)
            {
                _gradients.Add(new GradientStop());
            }

            // Copies values by position, so the stops keep the order of the property list rather
            // than being sorted here.
            for (int i = 0; i < gradientStopCount; i++)
            {
                global::System.Windows.Media.GradientStop gradientStop = _gradients[i];
                var info = gradient[i];
                gradientStop.Offset = info.Offset;
                gradientStop.Color = info.Color;
            }

            // `LinearGradientBrush` treats these points as fractions of the filled shape by
            // default, so 0 and 1 map to the bitmap edges whatever its pixel size.
            var startStop = StartStop;
            _start.X = startStop.X1;
            _start.Y = startStop.Y1;
            _stop.X = startStop.X2;
            _stop.Y = startStop.Y2;

            _linearBrush.GradientStops = _gradients;
            _linearBrush.StartPoint = _start;
            _linearBrush.EndPoint = _stop;

            _rect.Fill = _linearBrush;
            // Sizing the rectangle to the result makes the gradient cover the whole output, with
            // no change of dimensions.
            _rect.Width = result.Width;
            _rect.Height = result.Height;
            result.Bitmap.Render(_rect, null);
            // `Render` only queues the element. `Invalidate` makes its pixels appear in the
            // bitmap.
            result.Bitmap.Invalidate();
        }

        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            // The constant color is ignored because the output never depends on input pixels.
            return Apply(bitmap, result, progressCallback);
        }

        public override bool ChangesImageDimensions
        {
            get
            {
                return false;
            }
        }

        private void LinearGradient(float x1, float y1, float x2, float y2, List<GradientInfo> gradients, int[] pixels, int width, int height)
        {
            var dx = x2 - x1;
            var dy = y2 - y1;
            var d2 = dx * x1 + dy * y1;
            var d1 = dx * x2 + dy * y2;

            if (d2 > d1)
            {
                float swap = d2;
                d2 = d1;
                d1 = swap;
            }

            var dd = d1 - d2;

            //step 1: Sort the gradients in ascending order
            gradients.Sort(SortGradients);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {

                }
            }

        }

        /// <summary>
        /// Orders stops by ascending `Offset`. Equal offsets compare as 0, so `List.Sort` may leave
        /// them in any order.
        /// </summary>
        private int SortGradients(GradientInfo a, GradientInfo b)
        {
            if (a.Offset < b.Offset)
            {
                return -1;
            }
            else if (a.Offset > b.Offset)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
