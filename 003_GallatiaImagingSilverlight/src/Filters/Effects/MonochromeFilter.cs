/*
 * Replaces every pixel by the grey of its luminance; a constant image gets the same conversion as
 * a single fill.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class MonochromeFilter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Grayscale"; }
		}

		public override string Info
		{
			get { return "Turns the colors into shades of gray"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			for (int i = 0; i < src.Length; i++)
			{
				dst[i] = Gray(src[i]);
			}
			return result;
		}

		// The luminance as grey, alpha kept.
		private static int Gray(int c)
		{
			// Rec. 709 luma weights scaled to 2^15. As a weighted average, the value never exceeds
			// the largest channel, so premultiplied pixels stay valid.
			int y = ((byte)(c >> 16) * 6966 + (byte)(c >> 8) * 23436 + (byte)c * 2366) >> 15;
			// 0x10101 copies y into red, green and blue.
			return (c & unchecked((int)0xff000000)) | y * 0x10101;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			DrawingHelper.Fill(result, Gray((int)color));
			return result;
		}
	}
}
