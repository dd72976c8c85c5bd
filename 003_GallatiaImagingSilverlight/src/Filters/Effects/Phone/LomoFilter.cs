/*
 * Builds one tone curve per color channel from spline control points, where Yin, Yang and
 * Lomomosity each overwrite a single control coordinate. Each curve is sampled into a 256-step
 * lookup table, each pixel's channels are mapped through it, and the result is scaled by a factor
 * that falls off with squared distance from the image center. Alpha is masked through untouched. A
 * constant-color input copies the source unchanged.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.Silverlight.Utilities;

	using Gallatia.Imaging.FilterProperties;

	public class LomoFilter: SilverlightFilter {
		/// <summary>
		/// Interleaved table: the entry for value v and channel c (0 red, 1 green, 2 blue) is at
		/// v*4+c, so 256 × 4 = 1024 bytes, and slot 3 of each group stays zero.
		/// </summary>
		byte[] lut = new byte[1024];

		/// <summary>
		/// Flat control-point arrays passed to SetPoints. Apply overwrites red[6], green[2] and
		/// blue[7] in place, so these arrays carry the last property values between calls.
		/// </summary>
		float[][] controlPoints = new float[][] {
			new float[] { 0.0f, 0.0f, 77.0f, 45.0f, 114.0f, 122.0f, 198.0f, 233.0f, 255.0f, 255.0f },
			new float[] { 0.0f, 0.0f, 77.0f, 45.0f, 114.0f, 122.0f, 198.0f, 233.0f, 255.0f, 255.0f },
			new float[] { 0.0f, 0.0f, 56.0f, 86.0f, 114.0f, 122.0f, 218.0f, 197.0f, 255.0f, 255.0f }
		};

		/// <summary>
		/// One interpolator per channel, reused on every Apply.
		/// </summary>
		SplineInterpolator[] interpolators = new SplineInterpolator[] {
			new SplineInterpolator(),
			new SplineInterpolator(),
			new SplineInterpolator()
		};

		public LomoFilter(): base(null) {		
			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress => true;

		public override string Name => "Lomography";

		public override string Info => "Simulated analog camera photo";

		[DoubleProperty(Name = "Yin",
			DisplayOrder = 0,
			Min = 115.0,
			Max = 250.0,
			DefaultValue = 198.0,
			Info = "")]
		public double Yin {
			get;
			set;
		}

		[DoubleProperty(Name = "Yang",
			DisplayOrder = 1,
			Min = 10.0,
			Max = 100.0,
			DefaultValue = 77.0,
			Info = "")]
		public double Yang {
			get;
			set;
		}

		[DoubleProperty(Name = "Lomomosity",
			DisplayOrder = 2,
			Min = 0.0,
			Max = 255.0,
			DefaultValue = 197.0,
			Info = "")]
		public double Lomomosity {
			get;
			set;
		}

		/// <summary>
		/// The property named Age appears in the UI as "Vignette".
		/// </summary>
		[DoubleProperty(Name = "Vignette",
			DisplayOrder = 3,
			Min = -15.0,
			Max = 10.0,
			DefaultValue = 2.0,
			Info = "")]
		public double Age {
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			int[] orig = bitmap.Pixels;
			int[] col = result.Pixels;

			int width = bitmap.Width, height = bitmap.Height;
			float invWidth = 1.0f / width;
			float invHeight = 1.0f / height;
			// Radius of the bright region in squared-distance units: the default Age of 2 gives
			// 0.42, and the range −15 to 10 maps to 0.25–0.5.
			float maxDist = (float)Age / 100.0f + 0.4f;

			controlPoints[0][6] = (float)Yin;
			controlPoints[1][2] = (float)Yang;
			controlPoints[2][7] = (float)Lomomosity;

			int i;
			for (i = 0; i < 3; i++) {
				SplineInterpolator interpolator = interpolators[i];
				interpolator.SetPoints(controlPoints[i]);
				for (int j = 0; j < 256; j++) {
					double newValue = interpolator.Interpolate(j);
					// Clamping first is needed because a byte cast of an out-of-range double would
					// not saturate at 0 or 255.
					if (newValue < 0.0) newValue = 0.0;
					if (newValue > 255.0) newValue = 255.0;

					lut[(j << 2) + i] = (byte)newValue;
				}
			}

			int index = 0;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++, index++) {
					int rgba = orig[index];
					// Masking keeps alpha in its top-byte position, so it can be ORed back in
					// without shifting.
					int a = rgba & unchecked((int)0xFF000000);
					int r = (byte)(rgba >> 16);
					int g = (byte)(rgba >> 8);
					int b = (byte)rgba;
                          
					r = lut[r << 2];
					g = lut[(g << 2) + 1];
					b = lut[(b << 2) + 2];

					// Offsets from the center as fractions of the image size: 0.5 at the left or
					// top edge, 0 in the middle, and just above −0.5 at the far edge.
					float fltX = 0.5f - x * invWidth;
					float fltY = 0.5f - y * invHeight;
					float distSq = fltX * fltX + fltY * fltY;
					// With the default maxDist of 0.42, the center gets 0.42 × 2.8 ≈ 1.18, a
					// slight brightening. A corner with distSq 0.5 gets (0.42 − 0.5) × 2.8 < 0,
					// which clamps to black. Where distSq equals maxDist, the factor is exactly 0.
					float add = (maxDist - distSq) * 2.8f;

					r = (int)(r * add);
					g = (int)(g * add);
					b = (int)(b * add);
					if (r < 0) r = 0;
					if (r > 255) r = 255;
					if (g < 0) g = 0;
					if (g > 255) g = 255;
					if (b < 0) b = 0;
					if (b > 255) b = 255;

					col[index] = a | (r << 16) | (g << 8) | b;
				}
			}
			// Only this final 100% report is made; the pixel loops have no progress or cancel
			// checks.
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);

			return result;
		}

		/// <summary>
		/// Copies the source pixels unchanged; the given constant color is not used.
		/// </summary>
		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			System.Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}
