/*
 * Mirrors left to right into a result of the same size, writing source column x to column w-1-x of
 * the same row; ApplyOnConstant only refills the result, since a flip leaves a one-colour image as
 * it is.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	public class FlipHorizontalFilter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Flip Horizontal"; }
		}

		public override string Info
		{
			get { return "Mirrors the image left to right"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			// row steps through the start index of each row in the flat pixel array; with w = 4,
			// index row+0 goes to row+3.
			for (int row = 0; row < src.Length; row += w)
			{
				for (int x = 0; x < w; x++)
				{
					dst[row + w - 1 - x] = src[row + x];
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
