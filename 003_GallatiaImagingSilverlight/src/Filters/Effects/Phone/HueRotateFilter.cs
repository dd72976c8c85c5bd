/*
 * Recolors an image by passing each pixel's red, green and blue through one color matrix built
 * from Hue and Saturation, then clamping to 0–255 while leaving alpha as it was. The matrix is
 * built once per Apply call, before the pixel loop, so every pixel gets the same transform.
 * Presets exposes named Hue and Saturation pairs. A constant-color input skips the matrix and just
 * fills the result with that color.
 */
namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone {
	using System.Collections.Generic;

	using Gallatia.Imaging;
	using Gallatia.Imaging.Silverlight;
	using Gallatia.Imaging.Silverlight.Utilities;

	using Gallatia.Imaging.FilterProperties;

	public class HueRotateFilter: SilverlightFilter {
        /// <summary>
        /// Three named presets, each holding a Hue and a Saturation value keyed by property name;
        /// the getter returns this same list instance rather than a copy.
        /// </summary>
        List<KeyValuePair<string, Dictionary<string, object>>> _presets = null;

        public HueRotateFilter(): base(null) {
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>() {
                new KeyValuePair<string, Dictionary<string, object>>("Avatar", new Dictionary<string, object>() { {"Hue", 207d }, {"Saturation", 1d}}),
                new KeyValuePair<string, Dictionary<string, object>>("Hulk", new Dictionary<string, object>() { {"Hue", 57d }, {"Saturation", 1.18}}),
                new KeyValuePair<string, Dictionary<string, object>>("blush", new Dictionary<string, object>() { {"Hue", 350d }, {"Saturation", 1d}}),
            };

			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "adjusted";
			TitleResetToOriginal = "original";

			SetPropertyStorageAndInitValues(this);
		}

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets {
            get {
                return _presets;
            }
        }

		public override string Name => "Recolor";

		public override string Info => "Change eye, skin, clothes or other color on part of the image";

		[DoubleProperty(Name = "Hue",
			DisplayOrder = 0,
			Min = 0.0,
			Max = 360.0,
			DefaultValue = 180.0,
			DisplayFormat = "0",
			Info = "")]
		public double Hue {
			get;
			set;
		}
        
		[DoubleProperty(Name = "Saturation",
			DisplayOrder = 1,
			Min = 0.0,
			Max = 2.0,
			DefaultValue = 1.0,
			Info = "")]
		public double Saturation {
			get;
			set;
		}

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback) {
			int[] orig = bitmap.Pixels;
			int[] col = result.Pixels;
			int len = orig.Length;

			// Built per call from the current Hue and Saturation: start from identity, rotate hue,
			// then adjust saturation on the same array.
			float[] rotationMatrix = ColorHelper.MatrixIdentity();
			ColorHelper.MatrixRotateHue(rotationMatrix, (float)Hue);
			ColorHelper.MatrixSaturation(rotationMatrix, (float)Saturation);
			

			for (int pos = 0; pos < len; pos++) {
				// Progress is checked every 2048 pixels; if the callback returns true, the loop
				// stops and pixels from pos onward keep whatever result already held. The percent
				// uses integer math, so pos 4096 of len 10000 reports 40.
				if (progressCallback != null && pos % 2048 == 0) {
					if (progressCallback(UserInterface, (float)(pos * 100 / len), null))
						return result;
				}

				int c = orig[pos];

				// Each (byte) cast keeps the low 8 bits after the shift, pulling one channel out
				// of the packed ARGB int.
				int alpha = (byte)(c >> 24);
				int red = (byte)(c >> 16);
				int green = (byte)(c >> 8);
				int blue = (byte)c;

				// Each output channel is a weighted sum of the input channels, using every fourth
				// matrix entry, plus an offset from entries 12–14.
				float rf = red * rotationMatrix[0] + green * rotationMatrix[4] + blue * rotationMatrix[8] + rotationMatrix[12];
				float g = red * rotationMatrix[1] + green * rotationMatrix[5] + blue * rotationMatrix[9] + rotationMatrix[13];
				float b = red * rotationMatrix[2] + green * rotationMatrix[6] + blue * rotationMatrix[10] + rotationMatrix[14];
				// The cast truncates toward zero before clamping, so 300.7 becomes 255 and -3.2
				// becomes 0.
				red = (int)rf; green = (int)g; blue = (int)b;
				if (red < 0) red = 0;
				if (red > 255) red = 255;

				if (green < 0) green = 0;
				if (green > 255) green = 255;

				if (blue < 0) blue = 0;
				if (blue > 255) blue = 255;

				col[pos] = (alpha << 24) | (red << 16) | (green << 8) | blue;
			}

			// This final 100% report ignores the callback's return value.
			if (progressCallback != null) 
				progressCallback(UserInterface, 100, null);

			return result;
		}
		
		/// <summary>
		/// The constant color is written unchanged; no hue or saturation change is applied to it.
		/// </summary>
		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback) {
			DrawingHelper.Fill(result, (int)color);
			return result;
		}

		public override bool ChangesImageDimensions {
			get {
				return false;
			}
		}
	}
}
