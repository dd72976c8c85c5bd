/*
 * An ink pen: draws a line from the previous point whose width, and a little its opacity, follow
 * the speed of the stroke: slow strokes are wide, fast ones thin.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace Gallatia.Brushes
{
    public class OldPenBrush : ProceduralBrush, IColorBrush
    {
        private const double MAX_WIDTH = 8;

        private Line _line = new Line() { StrokeEndLineCap = PenLineCap.Round };
        private double _width = MAX_WIDTH;

        public OldPenBrush()
        {
            _line.Stroke = new SolidColorBrush(Globals.CurrentColor);
        }

        public override Color Color
        {
            get { return ((SolidColorBrush)_line.Stroke).Color; }
            set { _line.Stroke = new SolidColorBrush(value); }
        }

        public override void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance)
        {
            // speed in pixels per millisecond; the width is smoothed so the ink does not jump
            double speed = distance / timeMsec;
            _width = (_width + 1 + (MAX_WIDTH - 1) / (1 + 2 * speed)) / 2;

            _line.X1 = _prevX;
            _line.Y1 = _prevY;
            _line.X2 = x;
            _line.Y2 = y;
            _line.StrokeThickness = _width;
            _line.Opacity = 0.75 + 0.25 * _width / MAX_WIDTH;

            _surface.Bitmap.Render(_line, null);
        }
    }
}
