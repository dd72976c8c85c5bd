/*
 * Magnifies around Center with a smooth falloff, giving DisplacementBaseFilter a source point per
 * pixel.
 */
using System;
using System.Windows;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class SmoothMagnifyFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Smooth Magnify"; }
		}

		public override string Info
		{
			get { return "Enlarges a circle around a point, fading out to its rim"; }
		}

		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center { get; set; }

		[DoubleProperty(Name = "Inner Radius", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 0.15, Info = "", DisplayFormat = "0.00")]
		public double InnerRadius { get; set; }

		[DoubleProperty(Name = "Outer Radius", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0.3, Info = "", DisplayFormat = "0.00")]
		public double OuterRadius { get; set; }

		[DoubleProperty(Name = "Magnification", DisplayOrder = 3, Min = 1, Max = 5, DefaultValue = 2, Info = "", DisplayFormat = "0.0")]
		public double Magnification { get; set; }

		// Magnified inside InnerRadius, unchanged beyond OuterRadius (of the image size), smoothstep between.
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double cx = Center.X * w, cy = Center.Y * h;
			double dx = x - cx, dy = y - cy;
			double r = Math.Sqrt(dx * dx + dy * dy) / Math.Max(w, h);
			// When OuterRadius is not above InnerRadius, the middle branch is never reached, so
			// there is no division by zero and the edge becomes a hard step.
			double t = r <= InnerRadius ? 0 : r >= OuterRadius ? 1 : (r - InnerRadius) / (OuterRadius - InnerRadius);
			// k runs from 1 / Magnification to 1. Inner 0.15, Outer 0.3, Magnification 2 and r
			// 0.225 give t 0.5, smoothstep 0.5 and k 0.75.
			double k = 1 / Magnification + (1 - 1 / Magnification) * t * t * (3 - 2 * t);
			sx = cx + dx * k;
			sy = cy + dy * k;
		}
	}
}
