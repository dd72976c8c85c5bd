/*
 * Mirrors top to bottom by copying whole rows, source row y to result row h-1-y, so result must
 * have the source's size; ApplyOnConstant only refills the result with the colour.
 */
using System;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	public class FlipVerticalFilter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Flip Vertical"; }
		}

		public override string Info
		{
			get { return "Mirrors the image top to bottom"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int w = bitmap.Width;
			int h = bitmap.Height;
			for (int y = 0; y < h; y++)
			{
				// One Array.Copy per row; with h = 3, row 0 goes to row 2 and the middle row stays
				// put.
				Array.Copy(bitmap.Pixels, y * w, result.Pixels, (h - 1 - y) * w, w);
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
