/*
 * Turns each pixel into a weighted lightness value and multiplies it by each tint channel, giving
 * a one-hue image scaled by the tint. Pixel alpha is multiplied by the tint's alpha. Apply can be
 * cancelled through the callback. ApplyOnConstant runs the same math once on the given color and
 * fills the result.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using System.Windows.Media;
	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.FilterProperties;

	public class ManagedTintFilter: SilverlightFilter {
		Color _color;

		public ManagedTintFilter(): base(null) {
			TitlePaintEffect = "paint color";
			TitleEraseEffect = "paint tint";
			TitleResetToEffect = "tinted";
			TitleResetToOriginal = "original";
			HasInvertedPaintControl = true;
			SetPropertyStorageAndInitValues(this);
		}

		public override string Name {
			get {
				return "Sepia/Tint";
			}
		}

		public override string Info {
			get {
				return "Change the tint of the image";
			}
		}

		[ColorProperty(Name = "Tint",
			DisplayOrder = 1,
			DefaultValue = 4288842341,
			Info = "")]
		public Color FilterColor {
			get {
				return _color;
			}
			set {
				_color = value;
			}
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			int[] orig = bitmap.Pixels;
			int[] dest = result.Pixels;

			byte a = _color.A;
			byte r = _color.R;
			byte g = _color.G;
			byte b = _color.B;

			int len = dest.Length;
			for (int i = 0; i < len; i++) {
				if (progressCallback != null && i % 2048 == 0) {
					// A true return from the callback stops the loop, so pixels from i onward keep
					// whatever result already held.
					if (progressCallback(UserInterface, (float)(i * 100 / len), null))
						return result;
				}

				int c = orig[i];

				byte A = (byte)(c >> 24);
				byte R = (byte)(c >> 16);
				byte G = (byte)(c >> 8);
				byte B = (byte)c;

				// The weights 6966 + 23436 + 2366 add up to 32768 (2^15), so the shift normalizes
				// them. White stays 255, and lightness always stays within 0–255.
				int lightness = (R * 6966 + G * 23436 + B * 2366) >> 15;

				// x·y·32897 >> 23 approximates x·y/255: a tint channel of 255 keeps the value, and
				// 0 zeroes it. Lightness 200 with r=128 gives 100.
				A = (byte)((A * a * 32897) >> 23);
				R = (byte)((lightness * r * 32897) >> 23);
				G = (byte)((lightness * g * 32897) >> 23);
				B = (byte)((lightness * b * 32897) >> 23);

				dest[i] = (A << 24) | (R << 16) | (G << 8) | B;
			}

			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);

			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			int[] dest = result.Pixels;

			byte a = _color.A;
			byte r = _color.R;
			byte g = _color.G;
			byte b = _color.B;

			int len = dest.Length;

			// The constant color is split into channels and put through the same lightness and
			// tint math as in Apply.
			byte A = (byte)(color >> 24);
			byte R = (byte)(color >> 16);
			byte G = (byte)(color >> 8);
			byte B = (byte)color;

			int lightness = (R * 6966 + G * 23436 + B * 2366) >> 15;

			A = (byte)((A * a * 32897) >> 23);
			R = (byte)((lightness * r * 32897) >> 23);
			G = (byte)((lightness * g * 32897) >> 23);
			B = (byte)((lightness * b * 32897) >> 23);

			int c = (A << 24) | (R << 16) | (G << 8) | B;

			for (int i = 0; i < len; i++) {
				dest[i] = c;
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
