/*
 * Blurs the source into result, overlay-blends each source channel with its blurred value, then
 * mixes that blend back into the source by Amount. Alpha comes from the source. The blurred buffer
 * is overwritten pixel by pixel as the loop runs, because each index is read before it is written.
 * A constant-color input fills the result with that color unchanged.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using System.Windows.Media;

	using Gallatia.Imaging;
	using Gallatia.Imaging.FilterProperties;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.Silverlight.Utilities;

	public class LifeLikeColorsFilter: CacheBaseFilter {
		public LifeLikeColorsFilter(): base(null) {
			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

		public override string Name => "Lifelike Colors";

		public override string Info => "Image color enhancement inspired by common image improvements tutorials online";
        
		[DoubleProperty(Name = "Amount",
			DisplayOrder = 0,
			Min = 0.0f,
			Max = 1.0f,
			DefaultValue = .35f,
			Info = "",
			DisplayFormat = "0.00")]
		public double Amount {
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			int[] destPixels = result.Pixels;
			int[] srcPixels = bitmap.Pixels;

			// After this call, destPixels holds the blurred image; the loop below reads each
			// blurred pixel and replaces it with the final color.
			CachedFastBlur(srcPixels, destPixels, bitmap.Width, bitmap.Height, 2, progressCallback);

			// Amount becomes an 8.8 fixed-point weight: 0.35 gives 89 out of 256.
			int a = (int)(Amount * 256.0);
			int len = destPixels.Length;
			for (int i = 0; i < len; i++) {
				if (progressCallback != null && i % 2048 == 0) {
					// The callback's return value is ignored here, so this loop cannot be
					// cancelled.
					progressCallback(UserInterface, (float)(i * 100 / len), null);
				}

				int srcColor = srcPixels[i];

				byte sA = (byte)(srcColor >> 24);
				byte sR = (byte)(srcColor >> 16);
				byte sG = (byte)(srcColor >> 8);
				byte sB = (byte)srcColor;

				int blurredColor = destPixels[i];

				byte dR = (byte)(blurredColor >> 16);
				byte dG = (byte)(blurredColor >> 8);
				byte dB = (byte)(blurredColor);

				// Overlay blend: multiplying by 32897 and shifting right by 23 approximates
				// dividing by 255. For example, sR=100 and dR=100 give 20000/255, which is 78.
				// Splitting on 128 keeps each factor at or below 127, so the product stays within
				// int range.
				if (sR < 128)
					dR = (byte)((2 * sR * dR * 32897) >> 23);
				else
					dR = (byte)(255 - ((2 * (255 - sR) * (255 - dR) * 32897) >> 23));

				if (sG < 128)
					dG = (byte)((2 * sG * dG * 32897) >> 23);
				else
					dG = (byte)(255 - ((2 * (255 - sG) * (255 - dG) * 32897) >> 23));

				if (sB < 128)
					dB = (byte)((2 * sB * dB * 32897) >> 23);
				else
					dB = (byte)(255 - ((2 * (255 - sB) * (255 - dB) * 32897) >> 23));

				// Linear mix toward the blend: s + (d − s)·a/256. With s=100, d=180 and a=89 this
				// gives 100 + 27 = 127.
				sR = (byte)(sR + (((dR - sR) * a) >> 8));
				sG = (byte)(sG + (((dG - sG) * a) >> 8));
				sB = (byte)(sB + (((dB - sB) * a) >> 8));

				destPixels[i] = (sA << 24) |
								(sR << 16) |
								(sG << 8) |
								sB;
			}

			if (progressCallback != null) {
				progressCallback(UserInterface, 100, null);
			}

			return result;
		}

		/// <summary>
		/// Fills every pixel with the given color exactly, with no blur or blend.
		/// </summary>
		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			int[] destPixels = result.Pixels;

			int length = destPixels.Length;
			int c = (int)color;

			for (int i = 0; i < length; i++) {
				destPixels[i] = c;
			}

			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}
