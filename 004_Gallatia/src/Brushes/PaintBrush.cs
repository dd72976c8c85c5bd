/*
 * Paints strokes by rendering one reused Line shape into the image bitmap, first at the stroke's
 * start point and then as a segment from the previous point to each new point. Color, size and
 * hardness are written straight into that shared Line, so a change applies to the next segment
 * drawn. Each render sits between a BeginDraw and EndDraw call on the image.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace Gallatia.Brushes
{
    public class PaintBrush : ProceduralBrush, IColorBrush, IHardnessBrush, ISizeBrush
    {
        private double _size = 10;

        private SolidColorBrush _brushColor;

        private Line _tempLine;

        public byte Hardness
        {
            get
            {
                // Hardness is the line's opacity scaled to 0-255; the default opacity of 0.1 reads
                // back as 25 after truncation.
                return (byte)(_tempLine.Opacity * 255);
            }

            set
            {
                _tempLine.Opacity = value / 255.0;
            }
        }

        public double Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                _tempLine.StrokeThickness = value;
            }
        }

        public override System.Windows.Media.Color Color
        {
            get
            {
                return _brushColor.Color;
            }
            set
            {
                // A new brush object is built and assigned to the line, so later renders use the
                // new color.
                _brushColor = new SolidColorBrush(value);
                _tempLine.Stroke = _brushColor;
            }
        }

        public override void StartStroke(double x, double y)
        {
            base.StartStroke(x, y);

            var bmp = _image.BeginDraw();

            _tempLine.X1 = x;
            _tempLine.Y1 = y;
            _tempLine.X2 = x;
            _tempLine.Y2 = y;

            bmp.Bitmap.Render(_tempLine, null);

            _image.EndDraw();

        }

        public override void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance)
        {
            var bmp = _image.BeginDraw();

            _tempLine.X1 = _prevX;
            _tempLine.Y1 = _prevY;
            _tempLine.X2 = x;
            _tempLine.Y2 = y;

            bmp.Bitmap.Render(_tempLine, null);

            _image.EndDraw();
        }

        public PaintBrush()
        {
            // The starting color comes from the global current color, and opacity 0.1 is the
            // default hardness.
            _brushColor = new SolidColorBrush(Globals.CurrentColor);
            _tempLine = new Line() { StrokeThickness = _size, Opacity = 0.1 };
        }

    }
}
