using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class WaveWarperFilter : DisplacementBaseFilter
	{
		public override string Name
		{
			get { return "Wave Warper"; }
		}

		public override string Info
		{
			get { return "Warps the whole image with crossing waves"; }
		}

		[DoubleProperty(Name = "Wave Size", DisplayOrder = 0, Min = 0.02, Max = 0.5, DefaultValue = 0.1, Info = "", DisplayFormat = "0.00")]
		public double WaveSize { get; set; }

		[DoubleProperty(Name = "Phase", DisplayOrder = 1, Min = 0, Max = 360, DefaultValue = 0, Info = "", DisplayFormat = "0°")]
		public double Phase { get; set; }

		// x waves with y and y with x; the wavelength is WaveSize of the image, the amplitude an eighth of it.
		protected override void Map(int w, int h, int x, int y, out double sx, out double sy)
		{
			double length = WaveSize * Math.Max(w, h);
			double phase = Phase * Math.PI / 180;
			sx = x + length / 8 * Math.Sin(2 * Math.PI * y / length + phase);
			sy = y + length / 8 * Math.Sin(2 * Math.PI * x / length + phase);
		}
	}
}
