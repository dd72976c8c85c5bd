/*
 * Recolors pixels whose hue lies near FromColor, turning their hue by the same step that takes
 * FromColor's hue to ToColor's hue. Pixels outside the tolerance are left untouched. Apply
 * computes both reference hues once. For each pixel it then derives an integer hue and its
 * circular distance to the From hue. Inside Tolerance it builds a new color with the rotated hue,
 * scaled into the pixel's own min..max channel range. A weight rising with the squared distance
 * blends from the full swap at the exact hue back to the original at the tolerance edge.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	public class ColorSwapFilter : SilverlightFilter
	{
		private List<KeyValuePair<string, Dictionary<string, object>>> _presets;

		public ColorSwapFilter()
			: base(null)
		{
			// Presets give FromColor and Tolerance values; none of them includes ToColor.
			_presets = new List<KeyValuePair<string, Dictionary<string, object>>>
			{
				new KeyValuePair<string, Dictionary<string, object>>("earth", new Dictionary<string, object> { {"FromColor", Color.FromArgb(0xFF, 0xFF, 0x2E, 0x0E) }, { "Tolerance", 36.0 }  }),
				new KeyValuePair<string, Dictionary<string, object>>("sun", new Dictionary<string, object> { {"FromColor", Color.FromArgb(0xFF, 0xF5, 0xFF, 0x6D) }, { "Tolerance", 22.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("grass", new Dictionary<string, object> { {"FromColor", Color.FromArgb(0xFF, 0x41, 0x6C, 0x00) }, { "Tolerance", 24.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("sky", new Dictionary<string, object> { {"FromColor", Color.FromArgb(0xFF, 0x8A, 0xED, 0xFF) }, { "Tolerance", 36.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("lipstick", new Dictionary<string, object> { {"FromColor", Color.FromArgb(0xFF, 0xFF, 0x24, 0xDE) }, { "Tolerance", 36.0 } })
			};

			TitlePaintEffect = "paint effect";
			TitleEraseEffect = "paint orig";
			TitleResetToEffect = "effect";
			TitleResetToOriginal = "original";
			ShowControlsOnStartup = true;

			SetPropertyStorageAndInitValues(this);
		}

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
		{
			get { return _presets; }
		}

		public override string Name
		{
			get { return "Color Swap"; }
		}

		public override string Info
		{
			get { return "Changes eye, dress, hair or other color"; }
		}

		[ColorProperty(Name = "From", DisplayOrder = 0, DefaultValue = 0xFF0000FF, Info = "Tap and hold on image to choose from color")]
		public Color FromColor { get; set; }

		/// <summary>
		/// Truncated to whole degrees in Apply. At 0 the distance test never passes, so every pixel
		/// is copied unchanged and the division by the squared tolerance is never reached.
		/// </summary>
		[DoubleProperty(Name = "Tolerance", DisplayOrder = 1, Min = 0, Max = 360, DefaultValue = 36.0, Info = "", DisplayFormat = "0")]
		public double Tolerance { get; set; }

		[ColorProperty(Name = "To", DisplayOrder = 2, DefaultValue = 0xFF00FFFF, Info = "")]
		public Color ToColor { get; set; }

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] source = bitmap.Pixels;
			int[] target = result.Pixels;
			int count = source.Length;

			Color fromC = FromColor;
			int fromC_ColorSelection = ColorHelper.GetHue(fromC.R, fromC.G, fromC.B);
			int fromC_fR, fromC_fG, fromC_fB;
			ColorHelper.HueToColor(fromC_ColorSelection, out fromC_fR, out fromC_fG, out fromC_fB);
			int fromC_fTolerance = (int)Tolerance;
			Color toC = ToColor;
			// Only the difference between this hue and the From hue matters; it is applied as a
			// rotation to each matching pixel.
			int toC_ColorSelection = ColorHelper.GetHue(toC.R, toC.G, toC.B);
			for (int i = 0; i < count; i++)
			{
				if (progressCallback != null && i % 2048 == 0)
					progressCallback(UserInterface, (float)(i * 100 / count), null);

				int sourcePixel = source[i];
				int targetPixelAlpha = sourcePixel & unchecked((int)0xff000000);

				int r = (byte)(sourcePixel >> 16);
				int g = (byte)(sourcePixel >> 8);
				int b = (byte)sourcePixel;

				// Integer hue: sector base 0/120/240 plus 60 times the difference of the other two
				// channels over max−min.
				int max, min, h, d;
				if (r > g)
				{
					if (r > b)
					{
						max = r;
						min = g > b ? b : g;
						d = g - b;
						h = 0;
					}
					else
					{
						max = b;
						min = r > g ? g : r;
						h = 240;
						d = r - g;
					}
				}
				else
				{
					if (g > b)
					{
						max = g;
						min = r > b ? b : r;
						h = 120;
						d = b - r;
					}
					else
					{
						max = b;
						min = r > g ? g : r;
						h = 240;
						d = r - g;
					}
				}

				int delta = max - min;

				// Gray pixels get hue 0, so with a From hue near 0 they can match. Their delta of
				// 0 then makes every swapped channel equal min, so they stay gray.
				if (delta == 0)
				{
					d = 0;
				}
				else
				{
					d = h + d * 60 / delta;
					if (d < 0) d += 360;
				}

				// Circular distance: From hue 20 and pixel hue 340 give a direct 320, but 20+20=40
				// around the wrap, so 40 is used.
				var deltaH = fromC_ColorSelection - d;
				if (deltaH < 0) deltaH = -deltaH;

				int fromC_extendedCircle;
				if (fromC_ColorSelection > 180) fromC_extendedCircle = 360 - fromC_ColorSelection; else fromC_extendedCircle = fromC_ColorSelection;
				if (d > 180) fromC_extendedCircle += 360 - d; else fromC_extendedCircle += d;

				if (deltaH > fromC_extendedCircle)
					deltaH = fromC_extendedCircle;

				if (deltaH < fromC_fTolerance)
				{
					// c is 0 at an exact match and nears 256 at the tolerance edge, so the blend
					// below runs from the full swap to nearly the original pixel.
					int c = (deltaH * deltaH << 8) / (fromC_fTolerance * fromC_fTolerance);
					// The pixel's hue turned by the step from From to To, with its own lightness and chroma.
					int sR, sG, sB;
					// Adding 360 keeps the argument non-negative for hues in 0..359. Example:
					// pixel 10, From 0 and To 120 give hue 130.
					ColorHelper.HueToColor((d - fromC_ColorSelection + toC_ColorSelection + 360) % 360, out sR, out sG, out sB);
					// Maps a component v to min + v·delta/255, so 0 becomes min and 255 becomes
					// max. Example: min 40, delta 100, v 255 gives 140.
					sR = min + sR * delta / 255;
					sG = min + sG * delta / 255;
					sB = min + sB * delta / 255;
					r = sR + ((r - sR) * c >> 8); // Shade.
					g = sG + ((g - sG) * c >> 8); // Shade.
					b = sB + ((b - sB) * c >> 8); // Shade.
					target[i] = targetPixelAlpha | (r << 16) | (g << 8) | b;
				}
				else
				{
					// Outside the tolerance the source pixel, alpha included, is copied as is.
					target[i] = sourcePixel;
				}
			}

			if (progressCallback != null) progressCallback(UserInterface, 100, null);
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// Copies the source pixels unchanged; the color argument is not used.
			System.Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
			return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}
