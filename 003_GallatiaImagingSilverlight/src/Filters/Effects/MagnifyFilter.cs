/*
 * Enlarges a circular region around Center by mapping each pixel inside it to a point nearer the
 * centre, for DisplacementBaseFilter to sample.
 */
using System;
using System.Windows;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class MagnifyFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Magnify"; }
		}

		public override string Info
		{
			get { return "Enlarges a circle around a point, as through a lens"; }
		}

		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center { get; set; }

		[DoubleProperty(Name = "Radius", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 0.2, Info = "", DisplayFormat = "0.00")]
		public double Radius { get; set; }

		[DoubleProperty(Name = "Magnification", DisplayOrder = 2, Min = 1, Max = 5, DefaultValue = 2, Info = "", DisplayFormat = "0.0")]
		public double Magnification { get; set; }

		// Inside Radius (of the image size) the offset from the center shrinks by Magnification.
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double cx = Center.X * w, cy = Center.Y * h;
			double dx = x - cx, dy = y - cy;
			// Radius is a share of the longer side. With Magnification 2, a pixel 40 px out
			// samples at 20 px, so the disc within Radius / Magnification fills the circle. The
			// ring between that and Radius is not shown.
			double k = Math.Sqrt(dx * dx + dy * dy) < Radius * Math.Max(w, h) ? 1 / Magnification : 1;
			sx = cx + dx * k;
			sy = cy + dy * k;
		}
	}
}
