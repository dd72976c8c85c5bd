/*
 * Quarter turn clockwise: the one-argument Apply makes a Height x Width result for the
 * three-argument one to fill; a one-colour source is only refilled.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	public class RotateRight90Filter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Rotate Right"; }
		}

		public override string Info
		{
			get { return "Turns the image a quarter clockwise"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return true; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, ProgressHandler progressCallback)
		{
			return Apply(bitmap, (BitmapBase)bitmap.Create(bitmap.Height, bitmap.Width), progressCallback);
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					// Source column x becomes result row x and source row y becomes result column
					// h-1-y; with h = 2, the top-left pixel (0, 0) lands at index 1, the top-right
					// of the 2-wide result.
					dst[x * h + h - 1 - y] = src[y * w + x];
				}
			}
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			DrawingHelper.Fill(result, (int)color);
			return result;
		}
	}
}
