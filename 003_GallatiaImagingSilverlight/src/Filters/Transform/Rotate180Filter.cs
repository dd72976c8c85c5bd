/*
 * Turns the image 180 degrees by reversing the flat pixel array, which reverses both the row order
 * and each row; the result keeps the source size.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	public class Rotate180Filter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Rotate 180"; }
		}

		public override string Info
		{
			get { return "Turns the image upside down"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int last = src.Length - 1;
			for (int i = 0; i <= last; i++)
			{
				// With 6 pixels, index 0 goes to 5 and index 5 to 0.
				dst[last - i] = src[i];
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
