/*
 * Erases along the stroke: every pixel within RADIUS of the segment from the previous point
 * becomes transparent. Its colour is only kept.
 */
using System;
using System.Windows.Media;

namespace Gallatia.Brushes
{
    public class EraserBrush : ProceduralBrush
    {
        private const double RADIUS = 10;

        private Color _color;

        public override Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public override void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance)
        {
            int w = _surface.Width;
            int h = _surface.Height;
            int[] pixels = _surface.Pixels;
            int left = Math.Max(0, (int)(Math.Min(_prevX, x) - RADIUS));
            int right = Math.Min(w - 1, (int)(Math.Max(_prevX, x) + RADIUS));
            int top = Math.Max(0, (int)(Math.Min(_prevY, y) - RADIUS));
            int bottom = Math.Min(h - 1, (int)(Math.Max(_prevY, y) + RADIUS));
            double lengthSquared = distance * distance;

            for (int j = top; j <= bottom; j++)
            {
                for (int i = left; i <= right; i++)
                {
                    // distance from the pixel's centre to the nearest point of the segment
                    double px = i + 0.5 - _prevX;
                    double py = j + 0.5 - _prevY;
                    double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (px * dx + py * dy) / lengthSquared));
                    px -= t * dx;
                    py -= t * dy;
                    if (px * px + py * py <= RADIUS * RADIUS)
                    {
                        pixels[j * w + i] = 0;
                    }
                }
            }
        }
    }
}
