/*
 * Turns the image into a grey relief. A luminance copy is compared between two diagonal neighbours
 * of each pixel, and the difference offsets mid grey.
 */
using System;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class EmbossFilter : SilverlightFilter
	{
		public override string Name
		{
			get { return "Emboss"; }
		}

		public override string Info
		{
			get { return "Makes the image look like a grey relief lit from the top left"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[DoubleProperty(Name = "Amount", DisplayOrder = 0, Min = 0, Max = 5, DefaultValue = 1, Info = "", DisplayFormat = "0.0")]
		public double Amount { get; set; }

		[DoubleProperty(Name = "Width", DisplayOrder = 1, Min = 1, Max = 10, DefaultValue = 1, Info = "", DisplayFormat = "0")]
		public double Width { get; set; }

		// Mid grey plus the luminance rise from top left to bottom right across 2 * Width pixels; alpha kept.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			// Width is truncated to whole pixels, and Amount becomes a fixed-point factor where
			// 256 means 1.
			int d = (int)Width;
			int amount = (int)(Amount * 256);
			int[] lum = new int[src.Length];
			Saturation.DesaturateInBlueChannel(src, lum);
			for (int y = 0; y < h; y++)
			{
				int above = Math.Max(y - d, 0) * w;
				int below = Math.Min(y + d, h - 1) * w;
				for (int x = 0; x < w; x++)
				{
					// Neighbours past the border are clamped to the edge row or column.
					int rise = lum[below + Math.Min(x + d, w - 1)] - lum[above + Math.Max(x - d, 0)];
					// With Amount 1, a rise of 40 gives 168 and a fall of 40 gives 88. The clamp
					// holds 0..255, and Amount 0 gives a flat 128.
					int v = Math.Min(Math.Max(128 + (rise * amount >> 8), 0), 255);
					int c = src[y * w + x];
					int a = (byte)(c >> 24);
					dst[y * w + x] = (a << 24) | (v * a / 255) * 0x10101;
				}
			}
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			int a = (int)(color >> 24);
			// A flat image has no rise, so only premultiplied mid grey remains.
			DrawingHelper.Fill(result, (a << 24) | (128 * a / 255) * 0x10101);
			return result;
		}
	}
}
