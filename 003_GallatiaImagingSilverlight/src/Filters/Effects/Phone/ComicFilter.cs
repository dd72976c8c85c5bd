/*
 * Builds a soft comic look from three passes: a cached blur of the source, a grayscale edge map
 * written into result, and a per-pixel combination. The loop darkens the source by taking the
 * lower of it and the blur in each channel. It darkens further where edges are strong, then blends
 * with the source by Amount. result's pixel array holds the edge map, and the loop reads each
 * index before overwriting it.
 */
using System.Windows;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	public class ComicFilter : CacheBaseFilter
	{
		public ComicFilter() : base(null)
		{
			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Comic"; }
		}

		public override string Info
		{
			get { return "Soft comic filter"; }
		}

		[DoubleProperty(Name = "Sensitivity", DisplayOrder = 0, Min = 1.0, Max = 200.0, DefaultValue = 8.0, Info = "", DisplayFormat = "0")]
		public double Radius { get; set; }

		[DoubleProperty(Name = "Amount", DisplayOrder = 1, Min = 0.0, Max = 1.0, DefaultValue = 1.0, Info = "", DisplayFormat = "0.00")]
		public double Amount { get; set; }

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] target = result.Pixels;
			int[] source = bitmap.Pixels;

			// The blur is fetched first, because the next two calls overwrite target, which the
			// loop then reads as the edge map.
			int[] blurred = CachedFastBlur(source, target, result.Width, result.Height, (int)Radius, progressCallback);

			// Amount 1.0 gives 256 (full effect), 0.5 gives 128, and 0 leaves the source pixel
			// unchanged.
			int shade = (int)(Amount * 256.0);

			int count = target.Length;

			Saturation.DesaturateInBlueChannel(source, target);
			EdgeDetect.QuadSobelSingleChannelToGreen(target, bitmap.Width, bitmap.Height);

			for (int i = 0; i < count; i++)
			{
				if (progressCallback != null && i % 2048 == 0)
					progressCallback(UserInterface, (float)(i * 100 / count), null);

				int blur = blurred[i];
				// Output alpha comes from the blurred pixel, not the source.
				byte a = (byte)(blur >> 24);
				int r = (byte)(blur >> 16);
				int g = (byte)(blur >> 8);
				int b = (byte)blur;

				int s = source[i];
				byte sR = (byte)(s >> 16);
				byte sG = (byte)(s >> 8);
				byte sB = (byte)s;
				if (sR < r) r = sR;
				if (sG < g) g = sG;
				if (sB < b) b = sB;

				// The green byte of target holds the edge strength: 0 leaves the color as is, and
				// 255 scales it to 1/256, nearly black.
				var inverseEdge = 256 - (byte)(target[i] >> 8);
				r = r * inverseEdge >> 8;
				g = g * inverseEdge >> 8;
				b = b * inverseEdge >> 8;

				r = sR + (((r - sR) * shade) >> 8);
				g = sG + (((g - sG) * shade) >> 8);
				b = sB + (((b - sB) * shade) >> 8);

				target[i] = (a << 24) | (r << 16) | (g << 8) | b;
			}
			if (progressCallback != null) progressCallback(UserInterface, 100, null);

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			var target = result.Pixels;
			var count = target.Length;
			var fillColor = (int)color;
			for (int i = 0; i < count; i++)
				target[i] = fillColor;
			return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}
