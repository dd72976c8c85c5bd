/*
 * Pushes pixels in and out along rays from Center by a sine of their distance, for
 * DisplacementBaseFilter to sample.
 */
using System;
using System.Windows;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class RippleFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Ripple"; }
		}

		public override string Info
		{
			get { return "Spreads circular waves around a point"; }
		}

		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center { get; set; }

		[DoubleProperty(Name = "Amplitude", DisplayOrder = 1, Min = 0, Max = 0.1, DefaultValue = 0.01, Info = "", DisplayFormat = "0.000")]
		public double Amplitude { get; set; }

		[DoubleProperty(Name = "Frequency", DisplayOrder = 2, Min = 1, Max = 100, DefaultValue = 20, Info = "", DisplayFormat = "0")]
		public double Frequency { get; set; }

		[DoubleProperty(Name = "Phase", DisplayOrder = 3, Min = 0, Max = 360, DefaultValue = 0, Info = "", DisplayFormat = "0°")]
		public double Phase { get; set; }

		// The distance from the center moves by the wave: Frequency waves and Amplitude are per image size.
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double cx = Center.X * w, cy = Center.Y * h;
			double dx = x - cx, dy = y - cy;
			double r = Math.Sqrt(dx * dx + dy * dy);
			double n = Math.Max(w, h);
			// The source distance is r plus Amplitude * n * sin(...). On a 1000 px image,
			// Amplitude 0.01 moves pixels up to 10 px, Frequency 20 gives a 50 px wavelength, and
			// Phase (degrees) slides the waves. At r 0, k stays 1 to avoid dividing by zero.
			double k = r == 0 ? 1 : 1 + Amplitude * n * Math.Sin(2 * Math.PI * Frequency * r / n + Phase * Math.PI / 180) / r;
			sx = cx + dx * k;
			sy = cy + dy * k;
		}
	}
}
