/*
 * Inverts each pixel's red, green and blue as 255 minus the value, keeping alpha. A constant-color
 * input is handled with XOR 0x00FFFFFF, which flips the low 24 bits; that equals 255 − c for each
 * color channel, so 0xFF102030 becomes 0xFFEFDFCF.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight.Utilities;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.FilterProperties;

	public class NegativeFilter: SilverlightFilter {
		public NegativeFilter(): base(null) {
			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

		public override string Name {
			get {
				return "Negative";
			}
		}

		public override string Info {
			get {
				return "Inverts the colors of the image";
			}
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			// The source is copied into result first, and the inversion then runs in place on
			// result.
			System.Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);

			int[] dest = result.Pixels;
			int len = dest.Length;
			for (int i = 0; i < len; i++) {
				if (progressCallback != null && i % 2048 == 0)
					progressCallback(UserInterface, (float)(i * 100 / len), null);

				int c = dest[i];
				int a = (byte)(c >> 24);
				int r = (byte)(c >> 16);
				int g = (byte)(c >> 8);
				int b = (byte)c;

				r = 255 - r;
				g = 255 - g;
				b = 255 - b;

				// Alpha was reduced to 0–255 by the byte cast, so shifting it by 24 restores the
				// top byte, including the sign bit.
				dest[i] = (a << 24) | (r << 16) | (g << 8) | b;
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			DrawingHelper.Fill(result, (int)(color ^ 0x00FFFFFF));
			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}
