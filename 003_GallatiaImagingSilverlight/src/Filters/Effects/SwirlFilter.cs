/*
 * Swirl distortion. Map measures each pixel's offset from Center, where Center is given as
 * fractions of the image size. It hands that offset to the inherited Rotate with an angle that is
 * Strength at the centre and falls quadratically to zero at the radius.
 */
using System;
using System.Windows;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class SwirlFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Swirl"; }
		}

		public override string Info
		{
			get { return "Twists the image around a point"; }
		}

		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center { get; set; }

		[DoubleProperty(Name = "Strength", DisplayOrder = 1, Min = -10, Max = 10, DefaultValue = 3, Info = "", DisplayFormat = "0.0")]
		public double Strength { get; set; }

		[DoubleProperty(Name = "Radius", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0.4, Info = "", DisplayFormat = "0.00")]
		public double Radius { get; set; }

		// Turns by Strength radians at the center, fading to none at Radius (of the image size).
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double cx = Center.X * w, cy = Center.Y * h;
			double dx = x - cx, dy = y - cy;
			// t is 1 at the centre and 0 at Radius times the longer side; e.g. Radius 0.4 on
			// 500x300 gives 200 pixels, so a pixel 100 away gets t = 0.5 and, at Strength 3, angle
			// 3 x 0.25 = 0.75.
			double t = 1 - Math.Sqrt(dx * dx + dy * dy) / (Radius * Math.Max(w, h));
			Rotate(cx, cy, dx, dy, t > 0 ? Strength * t * t : 0, out sx, out sy);
		}
	}
}
