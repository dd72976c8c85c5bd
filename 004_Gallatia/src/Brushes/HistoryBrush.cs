/*
 * A sketchy / fur brush that remembers the points of its strokes until Reset. Each new point is
 * joined by faint antialiased lines to earlier points nearer than ActivationDistance, picked at
 * random (nearer ones more often); ReachSource and ReachDest shorten (positive) or extend (negative)
 * those lines at either end. Mode picks the colour (solid, lightened, rainbow); Smear takes it from
 * the picture under the point instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Brushes
{
    public class HistoryBrush : ProceduralBrush, IColorBrush, IHardnessBrush, IModeBrush
    {
        private List<Point> _points = new List<Point>();
        private Random _random = new Random();
        private Color _color = Colors.Black;
        private float _hue;

        public double ActivationChance { get; set; }
        public double ActivationDistance { get; set; }
        public byte Hardness { get; set; }
        public BrushMode Mode { get; set; }
        public bool Smear { get; set; }
        public double ReachDest { get; set; }
        public double ReachSource { get; set; }

        public override Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public void Reset()
        {
            _points.Clear();
        }

        public override void StartStroke(double x, double y)
        {
            base.StartStroke(x, y);
            _points.Add(new Point(x, y));
        }

        public override void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance)
        {
            int w = _surface.Width;
            int h = _surface.Height;
            int[] pixels = _surface.Pixels;
            int r = _color.R, g = _color.G, b = _color.B, a = Hardness;

            if (Smear)
            {
                uint pixel = (uint)pixels[Math.Max(0, Math.Min(h - 1, (int)y)) * w + Math.Max(0, Math.Min(w - 1, (int)x))];
                r = (int)(pixel >> 16) & 0xFF;
                g = (int)(pixel >> 8) & 0xFF;
                b = (int)pixel & 0xFF;
                a = a * (int)(pixel >> 24) / 255;
            }
            else if (Mode == BrushMode.Highlights)
            {
                r += (255 - r) / 2;
                g += (255 - g) / 2;
                b += (255 - b) / 2;
            }
            else if (Mode == BrushMode.Rainbow)
            {
                _hue = (_hue + (float)distance) % 360;
                ColorHelper.HueToColor(_hue, out r, out g, out b);
            }

            uint srb = (uint)(r << 16 | b);
            uint sg = (uint)g;
            DrawLine(pixels, w, h, _prevX, _prevY, x, y, a, srb, sg);

            double maxSquared = ActivationDistance * ActivationDistance;
            foreach (Point p in _points)
            {
                double px = p.X - x;
                double py = p.Y - y;
                double d = px * px + py * py;
                if (d < maxSquared && _random.NextDouble() < ActivationChance * (1 - d / maxSquared))
                {
                    DrawLine(pixels, w, h, x + px * ReachSource, y + py * ReachSource, p.X - px * ReachDest, p.Y - py * ReachDest, a, srb, sg);
                }
            }
            _points.Add(new Point(x, y));
        }

        // Clips the line to the picture less a 1 pixel border (AALine touches the neighbours) and draws it.
        private static void DrawLine(int[] pixels, int w, int h, double x0, double y0, double x1, double y1, int a, uint srb, uint sg)
        {
            double dx = x1 - x0, dy = y1 - y0, t0 = 0, t1 = 1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { x0 - 1, w - 2 - x0, y0 - 1, h - 2 - y0 };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0) return;
                }
                else if (p[i] < 0)
                {
                    t0 = Math.Max(t0, q[i] / p[i]);
                }
                else
                {
                    t1 = Math.Min(t1, q[i] / p[i]);
                }
            }
            if (t0 > t1) return;

            DrawingHelper.AALine(pixels, w, h, (int)Math.Round(x0 + t0 * dx), (int)Math.Round(y0 + t0 * dy),
                (int)Math.Round(x0 + t1 * dx), (int)Math.Round(y0 + t1 * dy), a, srb, sg);
        }
    }
}
