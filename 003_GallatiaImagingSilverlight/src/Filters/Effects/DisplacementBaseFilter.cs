using System;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	// Moves pixels: each result pixel is sampled (bilinear, clamped) at the source point Map gives.
	public abstract class DisplacementBaseFilter : SilverlightFilter
	{
		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		// The source point (sx, sy) of result pixel (x, y) in a w x h image.
		protected abstract void Map(int w, int h, int x, int y, out double sx, out double sy);

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			int i = 0;
			for (int y = 0; y < h; y++)
			{
				if (progressCallback != null && y % 32 == 0 && progressCallback(UserInterface, 100 * y / h, null))
					return result;

				for (int x = 0; x < w; x++)
				{
					double sx, sy;
					Map(w, h, x, y, out sx, out sy);
					float fx = (float)Math.Min(Math.Max(sx, 0), w - 1);
					float fy = (float)Math.Min(Math.Max(sy, 0), h - 1);
					int x0 = (int)fx, y0 = (int)fy;
					int x1 = Math.Min(x0 + 1, w - 1), y1 = Math.Min(y0 + 1, h - 1);
					dst[i++] = ImageMath.BilinearInterpolate(fx - x0, fy - y0, src[y0 * w + x0], src[y0 * w + x1], src[y1 * w + x0], src[y1 * w + x1]);
				}
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);
			return result;
		}

		// Rotates (dx, dy) about (cx, cy) by angle (radians).
		protected static void Rotate(double cx, double cy, double dx, double dy, double angle, out double sx, out double sy)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			sx = cx + dx * c - dy * s;
			sy = cy + dx * s + dy * c;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			DrawingHelper.Fill(result, (int)color);
			return result;
		}
	}
}
