/*
 * Redraws the image as chalk on paper. A cached grain texture decides how much lightened colour
 * each pixel keeps, and luminance differences with neighbours darken outlines. Init builds the
 * grain, and Apply rebuilds it only when the image size changes.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class PastelSketchFilter : SilverlightFilter
	{
		private int _width;
		private int _height;
		private byte[] _grain;

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Pastel"; }
		}

		public override string Info
		{
			get { return "Draws the image in pastel chalk on white paper"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[DoubleProperty(Name = "Pressure", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0.6, Info = "", DisplayFormat = "0.00")]
		public double Pressure { get; set; }

		[DoubleProperty(Name = "Outline", DisplayOrder = 1, Min = 0, Max = 2, DefaultValue = 1, Info = "", DisplayFormat = "0.0")]
		public double Outline { get; set; }

		// Makes the chalk grain for an image of this size: noise smeared along diagonal strokes.
		public void Init(int width, int height)
		{
			_width = width;
			_height = height;
			_grain = new byte[width * height];
			var random = new Random();
			int i = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++, i++)
				{
					int n = random.Next(256);
					// Averaging new noise with three parts of the upper-left value carries values
					// down and to the right, giving diagonal streaks; the first row and column are
					// plain noise.
					_grain[i] = (byte)(x > 0 && y > 0 ? (n + 3 * _grain[i - width - 1]) >> 2 : n);
				}
			}
		}

		// Lightened colors laid where the grain takes chalk (more with Pressure), paper elsewhere; luminance edges darken.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			if (_grain == null || _width != w || _height != h)
				Init(w, h);

			int pressure = (int)(Pressure * 255);
			int outline = (int)(Outline * 256);
			int i = 0;
			for (int y = 0; y < h; y++)
			{
				if (progressCallback != null && y % 32 == 0 && progressCallback(UserInterface, 100 * y / h, null))
					return result;

				for (int x = 0; x < w; x++, i++)
				{
					int c = src[i];
					int a = (byte)(c >> 24);
					// Pressure 0.6 gives 153. Grain 160 adds 96 to reach 249, and grain 100
					// subtracts 84 to reach 69, so the grain spreads coverage around Pressure.
					int cover = Math.Min(Math.Max(pressure + (_grain[i] - 128) * 3, 0), 255);
					int edge = Math.Abs(Luminance(src, w, h, x + 1, y) - Luminance(src, w, h, x - 1, y))
						+ Math.Abs(Luminance(src, w, h, x, y + 1) - Luminance(src, w, h, x, y - 1));
					// Central differences on both axes, scaled by Outline as a fixed-point factor
					// where 256 means 1, and capped at 255.
					int dark = Math.Min(edge * outline >> 8, 255);
					int p = a << 24;
					for (int shift = 0; shift < 24; shift += 8)
					{
						int v = (byte)(c >> shift);
						// Each channel is lightened 30% toward alpha, pulled toward alpha (paper
						// white when premultiplied) by the uncovered share, then darkened. For
						// example, v 100, a 255, cover 249 and no edge give 146, then 149.
						v += (a - v) * 3 / 10;
						v = a - (a - v) * cover / 255;
						p |= v * (255 - dark) / 255 << shift;
					}
					dst[i] = p;
				}
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);
			return result;
		}

		private static int Luminance(int[] pixels, int w, int h, int x, int y)
		{
			// Coordinates are clamped, so neighbours past the border read the edge pixel.
			int c = pixels[Math.Min(Math.Max(y, 0), h - 1) * w + Math.Min(Math.Max(x, 0), w - 1)];
			return ((byte)(c >> 16) * 6966 + (byte)(c >> 8) * 23436 + (byte)c * 2366) >> 15;
		}
	}
}
