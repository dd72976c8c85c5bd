/*
 * A colour wheel (hue by angle, saturation by distance from the centre) over a strip that darkens
 * the wheel's colour from full brightness to black, in the coordinates of CompositeColor. Picking
 * with the mouse raises ColorSelected; setting Color only moves the marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight
{
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Wheel radius in pixels; the wheel bitmap is 2*RADIUS = 290 pixels square.
        /// </summary>
        private const int RADIUS = 145;
        /// <summary>
        /// Length of the brightness strip in pixels: 0 is full brightness and 290 is black.
        /// </summary>
        private const int FINE_WIDTH = 290;

        public delegate void ColorSelectedHandler(Color c);
        public event ColorSelectedHandler ColorSelected;

        private Color _color;
        /// <summary>
        /// Mark positions in pixels: _x and _y on the wheel, _fineX on the strip.
        /// </summary>
        private int _x, _y, _fineX;
        /// <summary>
        /// The wheel or strip that holds mouse capture during a drag; null otherwise.
        /// </summary>
        private UIElement _dragged;

        public ColorPicker()
        {
            InitializeComponent();

            WriteableBitmap wheel = new WriteableBitmap(2 * RADIUS, 2 * RADIUS);
            for (int y = 0; y < 2 * RADIUS; y++)
            {
                for (int x = 0; x < 2 * RADIUS; x++)
                {
                    double h, s;
                    if (ToHueSaturation(x, y, out h, out s))
                    {
                        Color c = ColorHelper.ConvertHsvToRgb((float)h, (float)s, 1);
                        // Points outside the circle stay 0, which is fully transparent; points
                        // inside become an opaque 0xFFRRGGBB pixel.
                        wheel.Pixels[y * 2 * RADIUS + x] = unchecked((int)0xFF000000) | (c.R << 16) | (c.G << 8) | c.B;
                    }
                }
            }
            imgWheel.Source = wheel;
            // Going through the setter places the marks, and ColorSelected is not raised.
            Color = Colors.Black;
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                CompositeColor cc = CompositeColor.GetColor(value);
                _x = cc.X;
                _y = cc.Y;
                _fineX = cc.FineX;
                ShowMarks();
            }
        }

        // Hue in degrees and saturation 0..1 at a wheel point; false outside the wheel.
        private static bool ToHueSaturation(double x, double y, out double h, out double s)
        {
            // dy is flipped so angles grow counter-clockwise: (290,145) gives 0 degrees and
            // (145,0) gives 90, both with s = 1.
            double dx = x - RADIUS, dy = RADIUS - y;
            h = Math.Atan2(dy, dx) * 180 / Math.PI;
            // Atan2 returns -180..180; this step moves the angle into 0..360.
            if (h < 0)
                h += 360;
            s = Math.Sqrt(dx * dx + dy * dy) / RADIUS;
            return s <= 1;
        }

        // The colour of the wheel mark at brightness v (0..1).
        private Color ColorAt(double v)
        {
            double h, s;
            ToHueSaturation(_x, _y, out h, out s);
            // s is clamped because a rounded rim point can lie just past RADIUS.
            return ColorHelper.ConvertHsvToRgb((float)h, (float)Math.Min(1, s), (float)v);
        }

        private void ShowMarks()
        {
            Canvas.SetLeft(markWheel, _x - 3);
            Canvas.SetTop(markWheel, _y - 3);
            Canvas.SetLeft(markFine, _fineX - 1);
            // The strip's bright end shows the wheel colour at full brightness.
            stopFine.Color = ColorAt(1);
        }

        private void Pick(MouseEventArgs e)
        {
            // The position is relative to the dragged element, so wheel points fall in its own
            // 290-pixel square.
            Point p = e.GetPosition(_dragged);
            if (_dragged == imgWheel)
            {
                double h, s;
                if (!ToHueSaturation(p.X, p.Y, out h, out s))
                {
                    // Outside the wheel: the nearest point of its rim.
                    p.X = RADIUS + (p.X - RADIUS) / s;
                    // Here s is over 1 and never 0; for example, (435,145) has s = 2 and moves to
                    // (290,145).
                    p.Y = RADIUS + (p.Y - RADIUS) / s;
                }
                _x = (int)Math.Round(p.X);
                _y = (int)Math.Round(p.Y);
            }
            else
            {
                // Clamped to 0..FINE_WIDTH.
                _fineX = (int)Math.Max(0, Math.Min(FINE_WIDTH, p.X));
            }
            ShowMarks();
            // Brightness falls linearly along the strip: _fineX 0 gives 1, 145 gives 0.5 and 290
            // gives black.
            _color = ColorAt(1 - (double)_fineX / FINE_WIDTH);
            if (ColorSelected != null)
                ColorSelected(_color);
        }

        private void part_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragged = (UIElement)sender;
            // Capturing the mouse keeps move and up events coming even when the drag leaves the
            // element.
            _dragged.CaptureMouse();
            Pick(e);
        }

        private void part_MouseMove(object sender, MouseEventArgs e)
        {
            // Only the element that started the drag picks, so moving over the other element does
            // nothing.
            if (_dragged == sender)
                Pick(e);
        }

        private void part_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A button-up with no matching button-down on this control is ignored.
            if (_dragged == null)
                return;
            Pick(e);
            _dragged.ReleaseMouseCapture();
            _dragged = null;
        }
    }
}
