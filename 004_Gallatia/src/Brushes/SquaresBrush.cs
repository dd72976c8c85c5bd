/*
 * Draws each stroke segment as a closed four-corner outline running from the previous pointer
 * position to the current one, widened sideways by half of the movement vector turned a quarter
 * turn. The outline is stroked with a black-white-black linear gradient and rendered into the
 * surface bitmap.
 */
using System;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;

namespace Gallatia.Brushes
{
    public class SquaresBrush : ProceduralBrush, IColorBrush
    {
        LinearGradientBrush _brush = new LinearGradientBrush();
        System.Random _random = new Random();

        public SquaresBrush()
            : base()
        {
            _brush.GradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 0.0 });
            _brush.GradientStops.Add(new GradientStop { Color = Colors.White, Offset = 0.5 });
            _brush.GradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 1.0 });
        }

        public override Color Color
        {
            // Only the first gradient stop follows Color; the white middle stop and the black end
            // stop keep their constructor values.
            get { return _brush.GradientStops[0].Color; }
            set { _brush.GradientStops[0].Color = value; }
        }

        public override void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance)
        {
            double angle = Math.PI / 2;
            
            double cosA = Math.Cos(angle);
            double sinA = Math.Sin(angle);

            // Rotating by π/2 gives roughly xRot = -dy and yRot = dx. For example, with dx=10 and
            // dy=0 the offset is (0,10), and halving it makes the outline 10 pixels wide across
            // the movement.
            double xRot = cosA * dx - sinA * dy;
            double yRot = sinA * dx + cosA * dy;

            xRot /= 2;
            yRot /= 2;

            Polyline polyline = new Polyline();
            // The four corners sit half a width to each side of the previous point and the current
            // point. The fifth point repeats the first to close the outline.
            polyline.Points.Add(new Point(_prevX - xRot, _prevY - yRot));
            polyline.Points.Add(new Point(_prevX + xRot, _prevY + yRot));
            polyline.Points.Add(new Point(x + xRot, y + yRot));
            polyline.Points.Add(new Point(x - xRot, y - yRot));
            polyline.Points.Add(new Point(_prevX - xRot, _prevY - yRot));

            polyline.Stroke = _brush;

            _surface.Bitmap.Render(polyline, null);
        }
    }
}
