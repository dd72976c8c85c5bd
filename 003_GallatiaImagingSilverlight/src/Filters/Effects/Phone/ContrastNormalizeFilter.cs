/*
 * Stretches contrast by shifting each pixel's red, green and blue by one amount chosen from its
 * grey. Grey values spanning min..max then come out spanning about 0..255, while the differences
 * between channels remain. A first pass finds the grey range and stores each grey in
 * result.Pixels. A 256 x 256 table then maps (grey, channel) to the new channel, and the second
 * pass applies it.
 */
using System.Windows;
using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;
    
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	public class ContrastNormalizeFilter : SilverlightFilter
	{
		public ContrastNormalizeFilter()
			: base(null)
		{
			TitlePaintEffect = "paint orig";
			TitleEraseEffect = "paint effect";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			HasInvertedPaintControl = true;

			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Stretch contrast"; }
		}

		public override string Info
		{
			get { return "Improves image contrast and makes very light color fixes"; }
		}

		/// <summary>
		/// Indexed [grey, channel value] and rebuilt on every Apply.
		/// </summary>
		private int[,] lut = new int[256, 256];

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] source = bitmap.Pixels;
			int[] target = result.Pixels;

			int count = source.Length;

			int min = 255;
			int max = 0;
			int r, g, b, pixel, gray;
			for (int i = 0; i < count; i++)
			{
				pixel = source[i];

				r = (byte)(pixel >> 16);
				g = (byte)(pixel >> 8);
				b = (byte)pixel;
				gray = (r * 6966 + g * 23436 + b * 2366) >> 15;

				if (min > gray)
					min = gray;
				if (max < gray)
					max = gray;

				target[i] = gray;
			}

			float xmin = min / 255f;
			float xmax = max / 255f;
			// Holds (max - min) / 255. It is zero when every pixel has the same grey, and that
			// case takes the identity branch.
			float xcenter = xmax - xmin;
			if (xcenter > 0)
			{
				float offset = xmin / xcenter;
				float scale = (1 - xcenter) / xcenter;

				for (int i = 0; i < 256; i++)
				{
					for (int j = 0; j < 256; j++)
					{
						float t = (float)i / 255;
						float c = t * scale - offset;
						// The shift is linear in grey. With min 50 and max 200, grey 50 shifts
						// every channel down 50 and grey 200 shifts every channel up 55. Results
						// are clamped to 0..255.
						int index = (int)(c * 255 + j);
						if (index < 0) index = 0; else if (index > 255) index = 255;
						lut[i, j] = index;
					}
				}
			}
			else
			{
				for (int i = 0; i < 256; i++)
				{
					for (int j = 0; j < 256; j++)
						lut[i, j] = j;
				}
			}

			// Second pass.
			for (int i = 0; i < count; i++)
			{
				if (progressCallback != null && i % 2048 == 0)
					progressCallback(UserInterface, (float)(i * 100 / count), null);

				var original = source[i];
				// target still holds the grey from the first pass here, so it must be read before
				// it is overwritten.
				var t = target[i];
				int a = original & unchecked((int)0xff000000);
				r = (byte)(original >> 16);
				g = (byte)(original >> 8);
				b = (byte)original;
				target[i] = a | (lut[t, r] << 16) | (lut[t, g] << 8) | lut[t, b];
			}
			if (progressCallback != null) progressCallback(UserInterface, 100, null);

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			DrawingHelper.Fill(result, (int)color);
			return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}
