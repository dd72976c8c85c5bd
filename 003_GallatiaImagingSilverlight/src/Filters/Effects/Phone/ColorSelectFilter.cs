/*
 * Keeps pixels whose hue lies near a chosen color and turns the rest gray; with Exclude set it
 * does the reverse. Apply derives one reference hue from FilterColor. For every pixel it then
 * computes an integer hue in degrees, takes the circular distance to the reference hue and
 * compares it with Tolerance. Inside the tolerance the pixel is blended between its own color and
 * its gray value by a weight that grows with the square of that distance, so the change fades in
 * smoothly. Alpha is taken from each source pixel, and result is filled and returned.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	public class ColorSelectFilter : SilverlightFilter
	{
		/// <summary>
		/// Named presets whose keys are the names of the FilterColor and Tolerance properties
		/// below.
		/// </summary>
		private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
		private Color _color;

		public ColorSelectFilter()
			: base(null)
		{
			_presets = new List<KeyValuePair<string, Dictionary<string, object>>>
			{
				new KeyValuePair<string, Dictionary<string, object>>("earth", new Dictionary<string, object> { {"FilterColor", Color.FromArgb(0xFF, 0xFF, 0x2E, 0x0E) }, { "Tolerance", 36.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("sun", new Dictionary<string, object> { {"FilterColor", Color.FromArgb(0xFF, 0xF5, 0xFF, 0x6D) }, { "Tolerance", 22.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("grass", new Dictionary<string, object> { {"FilterColor", Color.FromArgb(0xFF, 0x41, 0x6C, 0x00) }, { "Tolerance", 24.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("sky", new Dictionary<string, object> { {"FilterColor", Color.FromArgb(0xFF, 0x8A, 0xED, 0xFF) }, { "Tolerance", 36.0 } }),
				new KeyValuePair<string, Dictionary<string, object>>("lipstick", new Dictionary<string, object> { {"FilterColor", Color.FromArgb(0xFF, 0xFF, 0x24, 0xDE) }, { "Tolerance", 36.0 } })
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
			get { return "Color Select"; }
		}

		public override string Info
		{
			get { return "Selects a specified color and makes everything else gray"; }
		}

		[ColorProperty(Name = "Color", DisplayOrder = 0, DefaultValue = 0xFF0000FF, Info = "Tap and hold on image to choose color to keep")]
		public Color FilterColor
		{
			get { return _color; }
			set { _color = value; }
		}

		/// <summary>
		/// Truncated to whole degrees in Apply. At 0 the distance test never passes, because the
		/// distance is never negative, so the squared-tolerance division is never reached.
		/// </summary>
		[DoubleProperty(Name = "Tolerance", DisplayOrder = 1, Min = 0, Max = 360, DefaultValue = 36.0, Info = "", DisplayFormat = "0")]
		public double Tolerance { get; set; }

		[BooleanProperty(Name = "Exclude", DisplayOrder = 2, DefaultValue = false, Info = "")]
		public virtual bool Exclude { get; set; }

		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] source = bitmap.Pixels;
			int[] target = result.Pixels;
			int count = source.Length;
			
			bool exclude = Exclude;

			// Reference hue, which the loop compares against per-pixel hues on a 0–360 degree
			// circle.
			var ColorSelection = ColorHelper.GetHue((int)_color.R, (int)_color.G, (int)_color.B);
			int fR, fG, fB;
			ColorHelper.HueToColor(ColorSelection, out fR, out fG, out fB);
			// Truncation means 36.9 acts as 36.
			int fTolerance = (int)Tolerance;
			for (int i = 0; i < count; i++)
			{
				// Reports an integer percent every 2048 pixels; 100 is sent once after the loop.
				if (progressCallback != null && i % 2048 == 0)
					progressCallback(UserInterface, (float)(i * 100 / count), null);

				int sourcePixel = source[i];
                // Source alpha, kept for every written pixel; the color channels come from bits
                // 16–23, 8–15 and 0–7.
                int targetPixelAlpha = sourcePixel & unchecked((int)0xff000000);
				
				int r = (byte)(sourcePixel >> 16);
				int g = (byte)(sourcePixel >> 8);
				int b = (byte)sourcePixel;
				// Integer luma: the weights sum to 32768, so the shift by 15 divides by that sum
				// and white (255,255,255) maps back to exactly 255.
				int gray = (r * 6966 + g * 23436 + b * 2366) >> 15;

				
				int max, min, h, d;
				// Integer hue: the largest channel picks the 0/120/240 sector base and the
				// difference of the other two channels, which is then scaled by 60/(max−min).
				// Example: (255,128,0) gives base 0, d=128, hue 128*60/255 = 30.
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
				
				// Gray pixels (max equals min) have no hue and get 0, which also avoids dividing
				// by zero.
				if (delta == 0)
				{
					d = 0;
				}
				else
				{
					d = h + d * 60 / delta;
					// A red-sector pixel with blue above green gives a negative value, so e.g. −20
					// becomes 340.
					if (d < 0) d += 360;
				}

				// Circular hue distance: the direct difference, or the path through 0/360 if that
				// is shorter. Example: reference 350 and pixel 10 give a direct 340, but 10+10=20
				// around the wrap, so deltaH becomes 20.
				var deltaH = ColorSelection - d;
				if (deltaH < 0) deltaH = -deltaH;

				int extendedCircle;
				if (ColorSelection > 180) extendedCircle = 360 - ColorSelection; else extendedCircle = ColorSelection;
				if (d > 180) extendedCircle += 360 - d; else extendedCircle += d;

				if (deltaH > extendedCircle)
					deltaH = extendedCircle;

				if (deltaH < fTolerance)
				{
					// Weight from 0 at an exact match toward 256 at the tolerance edge; with
					// tolerance 36 and distance 18, c = 324*256/1296 = 64.
					int c = (deltaH * deltaH << 8) / (fTolerance * fTolerance);
					// Exclude turns an exact match gray and keeps more color farther out.
					// Otherwise an exact match keeps its color, and a distance of 18 out of 36
					// moves the pixel a quarter of the way to gray.
					if (exclude)
					{
						r = gray + ((r - gray) * c >> 8); // Shade.
						g = gray + ((g - gray) * c >> 8); // Shade.
						b = gray + ((b - gray) * c >> 8); // Shade.
					}
					else
					{
						r = r + ((gray - r) * c >> 8); // Shade.
						g = g + ((gray - g) * c >> 8); // Shade.
						b = b + ((gray - b) * c >> 8); // Shade.
					}
					target[i] = targetPixelAlpha | (r << 16) | (g << 8) | b;
				}
				else if(exclude)
				{
					// Outside the tolerance, Exclude keeps the source color, while the default
					// mode writes the gray value into all three channels.
					target[i] = targetPixelAlpha | (r << 16) | (g << 8) | b;
				}
				else
				{
					target[i] = targetPixelAlpha | (gray << 16) | (gray << 8) | gray;
				}
			}

			if (progressCallback != null) progressCallback(UserInterface, 100, null);
			return result;
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// Copies the source pixels to result unchanged; the color argument is not used.
			System.Array.Copy(bitmap.Pixels, 0, result.Pixels, 0, bitmap.Pixels.Length);
			return result;
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}
}
