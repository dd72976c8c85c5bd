/*
 * Builds an edge map in result.Pixels with two helpers, then turns the green byte they leave into
 * premultiplied grey at the source alpha.
 */
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class EdgeFilter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Edge Detect"; }
		}

		public override string Info
		{
			get { return "Shows the edges of the image in white on black"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		// Sobel magnitude of the luminance, alpha kept.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			Saturation.DesaturateInBlueChannel(src, dst);
			EdgeDetect.QuadSobelSingleChannelToGreen(dst, bitmap.Width, bitmap.Height);
			for (int i = 0; i < dst.Length; i++)
			{
				int a = (byte)(src[i] >> 24);
				// Scaling by alpha keeps the grey no brighter than alpha; 0x10101 copies the byte
				// into red, green and blue.
				int edge = (byte)(dst[i] >> 8) * a / 255;
				dst[i] = (a << 24) | edge * 0x10101;
			}
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// A flat image has no edges, so the result is black at the colour's alpha.
			DrawingHelper.Fill(result, (int)(color & 0xff000000));
			return result;
		}
	}
}
