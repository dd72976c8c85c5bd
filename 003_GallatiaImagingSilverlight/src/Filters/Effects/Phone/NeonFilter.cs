/*
 * Makes a desaturated working copy in result, optionally blurs it by Thickness, and runs a Sobel
 * edge pass whose strength lands in bits 8–15. Each source color is then scaled by that edge
 * factor: Intensity boosts the factor, and a lower Amount lifts it toward 255. Alpha comes from
 * the source. A constant-color input fills the result with that color unchanged.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.Silverlight.Utilities;

	using Gallatia.Imaging.FilterProperties;

	public class NeonFilter : CacheBaseFilter {
		public NeonFilter() : base(null) {
			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress {
			get {
				return true;
			}
		}

		public override string Name {
			get {
				return "Neon";
			}
		}

		public override string Info {
			get {
				return "Neon edges on dark background";
			}
		}

		[DoubleProperty(Name = "Intensity",
			DisplayOrder = 0,
			Min = 1.0f,
			Max = 20.0f,
			DefaultValue = 1.0f,
			Info = "",
			DisplayFormat = "0.0")]
		public double Intensity {
			get;
			set;
		}

		[DoubleProperty(Name = "Thickness",
			DisplayOrder = 1,
			Min = 0.0f,
			Max = 10.0f,
			DefaultValue = 0.0f,
			Info = "",
			DisplayFormat = "0.0")]
		public double Thickness {
			get;
			set;
		}

		[DoubleProperty(Name = "Amount",
			DisplayOrder = 2,
			Min = 0.0f,
			Max = 1.0f,
			DefaultValue = 1.0f,
			Info = "",
			DisplayFormat = "0.00")]
		public double Amount {
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			int[] destPixels = result.Pixels;
			int[] sourcePixels = bitmap.Pixels;
			int length = destPixels.Length;
            
			// The inverted weight: Amount 1 gives 0 and leaves edges alone, while Amount 0 gives
			// 256 and pushes every factor to 255.
			int a = (int)(Amount * 256.0);
			a = (256 - a);

			int intens = (int)(Intensity * 256.0);
			Saturation.DesaturateInBlueChannel(sourcePixels, destPixels);
			int thick = (int)Thickness;
			int[] matrix;

			// When Thickness is 0, the edge pass writes into destPixels itself. This works because
			// the loop reads matrix[i] before writing destPixels[i] at the same index.
			if (thick == 0)
				matrix = destPixels;
			else
				matrix = CachedBlurSingle4(destPixels, bitmap.Width, bitmap.Height, thick);

			EdgeDetect.QuadSobelSingleChannelToGreen(matrix, bitmap.Width, bitmap.Height);
			
			for (int i = 0; i < length; i++) {
				if (progressCallback != null && i % 2048 == 0) {
					progressCallback(UserInterface, (float)(i * 100 / length), null);
				}

				int edgeColor = matrix[i];

				int factor = (byte)(edgeColor >> 8);

				int srcColor = sourcePixels[i];

				byte sA = (byte)(srcColor >> 24);
				int sR = (byte)(srcColor >> 16);
				int sG = (byte)(srcColor >> 8);
				int sB = (byte)srcColor;

				// Example: an edge of 40 with Intensity 2 (intens 512) gives 80, and Amount 0.5
				// (a=128) lifts it to 80 + 87 = 167, so a red value of 200 becomes 130.
				factor = (factor * intens) >> 8;
				if (factor > 255) factor = 255;
				factor += ((255 - factor) * a) >> 8;

				sR = (factor * sR) >> 8;
				sG = (factor * sG) >> 8;
				sB = (factor * sB) >> 8;
				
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
		/// Fills every pixel with the given color unchanged.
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
