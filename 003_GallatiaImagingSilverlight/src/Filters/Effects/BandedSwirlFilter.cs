/*
 * Swirls the image around Center in concentric bands whose turning direction alternates; the class
 * only supplies the per-pixel source point that DisplacementBaseFilter samples.
 */
using System;
using System.Windows;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class BandedSwirlFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Banded Swirl"; }
		}

		public override string Info
		{
			get { return "Twists rings around a point, each ring the other way"; }
		}

		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center { get; set; }

		[DoubleProperty(Name = "Strength", DisplayOrder = 1, Min = -20, Max = 20, DefaultValue = 4, Info = "", DisplayFormat = "0.0")]
		public double Strength { get; set; }

		[DoubleProperty(Name = "Band Distance", DisplayOrder = 2, Min = 0.01, Max = 0.5, DefaultValue = 0.1, Info = "", DisplayFormat = "0.00")]
		public double BandDistance { get; set; }

		// Turns by Strength times the distance (of the image size), the sign changing every BandDistance.
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double cx = Center.X * w, cy = Center.Y * h;
			double dx = x - cx, dy = y - cy;
			// r is the distance divided by the longer side, so Strength 4 at r 0.15 gives a turn
			// of 0.6 radians.
			double r = Math.Sqrt(dx * dx + dy * dy) / Math.Max(w, h);
			double angle = Strength * r;
			// The band index is r / BandDistance truncated. With BandDistance 0.1, r 0.15 is in
			// band 1 and turns by -0.6, while r 0.25 is in band 2 and turns by +1.0. The angle
			// therefore jumps sign at each band edge.
			if (((int)(r / BandDistance) & 1) == 1)
				angle = -angle;
			Rotate(cx, cy, dx, dy, angle, out sx, out sy);
		}
	}
}
