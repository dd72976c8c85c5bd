/*
 * Motion-blurs the image by averaging, for each pixel, n samples on a straight line centred on it.
 * The sample offsets are built into tables once per call.
 */
using System;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class DirectionalBlurFilter : SilverlightFilter
	{
		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Directional Blur"; }
		}

		public override string Info
		{
			get { return "Blurs the image along a direction, as if moved"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[DoubleProperty(Name = "Angle", DisplayOrder = 0, Min = 0, Max = 180, DefaultValue = 0, Info = "", DisplayFormat = "0°")]
		public double Angle { get; set; }

		[DoubleProperty(Name = "Length", DisplayOrder = 1, Min = 2, Max = 100, DefaultValue = 20, Info = "", DisplayFormat = "0")]
		public double Length { get; set; }

		// Each pixel averages the pixels on a line of Length through it at Angle (degrees, counterclockwise from the x axis).
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			// Length is halved and truncated, so Length 20 and 21 both give r 10 and 21 samples.
			int r = (int)(Length / 2);
			int n = 2 * r + 1;
			double angle = Angle * Math.PI / 180;
			int[] dx = new int[n];
			int[] dy = new int[n];
			for (int k = 0; k < n; k++)
			{
				dx[k] = (int)Math.Round((k - r) * Math.Cos(angle));
				// Negated because image y grows downward, so a positive angle points up and to the
				// right; Angle 90 gives offsets straight up and down.
				dy[k] = -(int)Math.Round((k - r) * Math.Sin(angle));
			}

			for (int y = 0; y < h; y++)
			{
				// Progress is reported every row; a true return stops the blur and leaves later
				// rows of the result unwritten.
				if (progressCallback != null && progressCallback(UserInterface, 100 * y / h, null))
					return result;

				for (int x = 0; x < w; x++)
				{
					int a = 0, cr = 0, g = 0, b = 0;
					for (int k = 0; k < n; k++)
					{
						// Samples past the border repeat the edge pixel.
						int sx = Math.Min(Math.Max(x + dx[k], 0), w - 1);
						int sy = Math.Min(Math.Max(y + dy[k], 0), h - 1);
						int c = src[sy * w + sx];
						a += (byte)(c >> 24);
						cr += (byte)(c >> 16);
						g += (byte)(c >> 8);
						b += (byte)c;
					}
					// Each channel is averaged on its own with integer division, which rounds
					// down.
					dst[y * w + x] = (a / n << 24) | (cr / n << 16) | (g / n << 8) | (b / n);
				}
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// Averaging a single colour gives that colour back.
			DrawingHelper.Fill(result, (int)color);
			return result;
		}
	}
}
