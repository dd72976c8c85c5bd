/*
 * Brightens the image in horizontal stripes: one light amount is worked out per row and added to
 * every colour channel of that row.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class BandsFilter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Bands"; }
		}

		public override string Info
		{
			get { return "Lays bands of light across the image"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[DoubleProperty(Name = "Density", DisplayOrder = 0, Min = 1, Max = 100, DefaultValue = 10, Info = "", DisplayFormat = "0")]
		public double Density { get; set; }

		[DoubleProperty(Name = "Intensity", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 0.3, Info = "", DisplayFormat = "0.00")]
		public double Intensity { get; set; }

		// Density bands down the image; each row gets light added by a cosine, brightest at the top.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			int i = 0;
			for (int y = 0; y < h; y++)
			{
				// light runs from Intensity * 255, where the cosine is 1 (including y = 0), down
				// to 0 halfway between. Intensity 0.3 and Density 10 give 76 at the top and 0 at
				// row h / 20.
				int light = (int)(Intensity * 255 * (0.5 + 0.5 * Math.Cos(2 * Math.PI * Density * y / h)));
				for (int x = 0; x < w; x++, i++)
				{
					int c = src[i];
					int a = (byte)(c >> 24);
					// The added light is scaled by alpha and each channel is capped at alpha, so
					// premultiplied pixels stay valid and fully transparent pixels come out all
					// zero.
					int add = light * a / 255;
					dst[i] = a << 24 | Math.Min((byte)(c >> 16) + add, a) << 16 | Math.Min((byte)(c >> 8) + add, a) << 8 | Math.Min((byte)c + add, a);
				}
			}
			return result;
		}
	}
}
