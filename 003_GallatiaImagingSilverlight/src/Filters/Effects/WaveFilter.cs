/*
 * Wave distortion. Map shifts each pixel along the Direction angle by Amplitude times a sine, and
 * the sine's phase advances perpendicular to that shift.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class WaveFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Wave"; }
		}

		public override string Info
		{
			get { return "Shifts the image back and forth along sine waves"; }
		}

		[DoubleProperty(Name = "Amplitude", DisplayOrder = 0, Min = 0, Max = 50, DefaultValue = 10, Info = "", DisplayFormat = "0")]
		public double Amplitude { get; set; }

		[DoubleProperty(Name = "Wavelength", DisplayOrder = 1, Min = 4, Max = 400, DefaultValue = 80, Info = "", DisplayFormat = "0")]
		public double Wavelength { get; set; }

		[DoubleProperty(Name = "Direction", DisplayOrder = 2, Min = 0, Max = 180, DefaultValue = 0, Info = "", DisplayFormat = "0°")]
		public double Direction { get; set; }

		// Pixels move along Direction (degrees) by Amplitude times the sine of their place across it.
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double a = Direction * Math.PI / 180;
			double c = Math.Cos(a), s = Math.Sin(a);
			// The phase direction (s, c) is perpendicular to the shift (c, -s); with Direction 0,
			// d = Amplitude x sin(2πy / Wavelength) and each row slides sideways, while at 90 the
			// columns slide up and down.
			double d = Amplitude * Math.Sin(2 * Math.PI * (x * s + y * c) / Wavelength);
			sx = x + d * c;
			sy = y - d * s;
		}
	}
}
