/*
 * Draws each stroke step as the outline of a four-sided shape joining the previous pointer
 * position to the current one, with sides tilted at a random angle near a right angle, and renders
 * it onto the surface bitmap with a gradient pen.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows;
using Gallatia.Imaging.Silverlight;
using Gallatia.Brushes;
using Gallatia.Tools;

namespace Gallatia.Brushes
{
	public class IrregularSquaresBrush : ProceduralBrush, IColorBrush
	{
		public IrregularSquaresBrush()
		{
			_brush.GradientStops.Add(new GradientStop() { Color = Colors.Black, Offset = 0 });
			_brush.GradientStops.Add(new GradientStop() { Color = Colors.White, Offset = 0.5 });
			_brush.GradientStops.Add(new GradientStop() { Color = Colors.Black, Offset = 1});
		}

        private LinearGradientBrush _brush = new LinearGradientBrush();
        private Random _random = new Random();

		public override System.Windows.Media.Color Color
		{
			get
			{
				return _brush.GradientStops[0].Color;
			}
			set
			{
				// Only the stop at offset 0 is replaced; the white middle stop and the black stop
				// at offset 1 keep their colors.
				_brush.GradientStops[0].Color = value;
			}
		}

		public override void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance)
		{
			// The denominator lies in [1.75, 2.25), so the angle falls between about 80 and 103
			// degrees; NextDouble 0.5 gives exactly PI/2.
			double angle = Math.PI/(2+(_random.NextDouble()-.5)/2);
			double pdx = Math.Cos(angle) * dx - Math.Sin(angle) * dy;
			double pdy = Math.Sin(angle) * dx + Math.Cos(angle) * dy;

			// Halving splits the rotated step across both sides; for dx=4, dy=0 at PI/2, the
			// offsets are (0, 2), so the shape is 4 wide.
			pdx /= 2;
			pdy /= 2;

			Polyline line = new Polyline();
			line.Points.Add(new Point(_prevX - pdx, _prevY - pdy));
			line.Points.Add(new Point(_prevX + pdx, _prevY + pdy));
			line.Points.Add(new Point(x + pdx, y + pdy));
			line.Points.Add(new Point(x - pdx, y - pdy));
			line.Points.Add(new Point(_prevX - pdx, _prevY - pdy));
			
			line.Stroke = _brush;
			_surface.Bitmap.Render(line, null);

		}

	}
}
