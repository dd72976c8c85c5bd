/*
 * Configures the overlay filter with four overlay image pairs, named presets and an opaque white
 * fill. It then replaces the blending stage with one that can tint the photo by the overlay and
 * mask it toward a background colour. The overlay rendered into the result by the base
 * UiThreadPreprocess is read back pixel by pixel. Its brightness indexes a threshold table that
 * decides how much of FilterColor replaces the photo, and its channels drive the optional colour
 * blend. Every output pixel is fully opaque.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Filters;
using Gallatia.Imaging.Silverlight.Utilities;
using Gallatia.Imaging.Filters.Effects;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	namespace Phone
	{
		public class OverlayPaintSplatFilter : OverlayBaseFilter
		{
			/// <summary>
			/// Each preset pairs a display name with property values to apply; the last three also
			/// switch on colour and mask with the same background colour.
			/// </summary>
			private List<KeyValuePair<string, Dictionary<string, object>>> _presets;

			public OverlayPaintSplatFilter() : base()
			{
				_presets = new List<KeyValuePair<string, Dictionary<string, object>>> 
				{
					new KeyValuePair<string, Dictionary<string,object>>(	"sunny",	new Dictionary<string,object>	{	{"ImageNo", 0.0}, {"Mode", 3.0}}),
					new KeyValuePair<string, Dictionary<string,object>>(	"inspire",	new Dictionary<string,object>	{	{"FilterColor", ColorHelper.ColorFromUint(0xFFFCF8E1)},{"HasColor", true},{"HasMask", true},{"ImageNo", 1.0}, {"Mode", 3.0}}),
					new KeyValuePair<string, Dictionary<string,object>>(	"splat",	new Dictionary<string,object>	{	{"FilterColor", ColorHelper.ColorFromUint(0xFFFCF8E1)},{"HasColor", true},{"HasMask", true},{"ImageNo", 2.0}, {"Mode", 3.0}}),
					new KeyValuePair<string, Dictionary<string,object>>(	"mystiq",	new Dictionary<string,object>	{	{"FilterColor", ColorHelper.ColorFromUint(0xFFFCF8E1)},{"HasColor", true},{"HasMask", true},{"ImageNo", 3.0}, {"Mode", 3.0}})
				};
				// Spline control points as x, y pairs for building the mask table: (0,0),
				// (240,26), (246,230) and (255,255). The curve stays low until a sharp rise near
				// white.
				_thresholdCurve = new float[] { 0, 0, 240, 26, 246, 230, 255, 255 };


				TitleDefaultSettings = "splash";
				// Opaque white flood used by the base preprocess when the overlay may not cover
				// the frame.
				_fillColor = unchecked((int)0xFFFFFFFF);
				// Four pairs in the base class's index order: the file ending in 't' sits at the
				// even index as the small variant, and the plain file follows as the large one.
				_images = new string[]
							{
								"Images/Overlays/wc1t.jpg",
								"Images/Overlays/wc1.jpg",
								"Images/Overlays/wc2t.jpg",
								"Images/Overlays/wc2.jpg",
								"Images/Overlays/wc3t.jpg",
								"Images/Overlays/wc3.jpg",
								"Images/Overlays/wc4t.jpg",
								"Images/Overlays/wc4.jpg"
							};

				// Called again after the derived fields are set, in addition to the call in the
				// base constructor.
				SetPropertyStorageAndInitValues(this);
			}


			public override string Name
			{
				get { return 
					"Impress"; 
				}
			}

			public override string Info
			{
				get
				{
					return 
						"Artistry";
				}
			}

			public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
			{
				get { return _presets; }
			}

			public override double Amount { get; set; }
			public override double Saturation { get; set; }

			public virtual List<GradientInfo> Gradient { get; set; }
			public virtual Vector2 StartStop { get; set; }

			#region properties

			[ColorProperty(Name = "Back Color", DisplayOrder = 0, DefaultValue = 0xFFD2D2AC, Info = "")]
			public System.Windows.Media.Color FilterColor { get; set; }
			[BooleanProperty(Name = "color", DisplayOrder = 1, DefaultValue = true, Info = "")]
			public bool HasColor { get; set; }
			[BooleanProperty(Name = "border", DisplayOrder = 2, DefaultValue = true, Info = "")]
			public bool HasMask { get; set; }

			[PositionProperty(Name = "location", DisplayOrder = 3, X = 0.5, Y = 0.5, Info = "")]
			public override Point Origin { get; set; }
			[BooleanProperty(Name = "fill", DisplayOrder = 4, DefaultValue = false, Info = "")]
			public override bool IsFilled { get; set; }
			[DoubleProperty(Name = "Image Number", DisplayOrder = 5, Min = 0, Max = 20, DefaultValue = 0, Info = "", Hide = true)]
			public override double ImageNo {get;set;}
			[DoubleProperty(Name = "Blend Mode", DisplayOrder = 6, Min = 0, Max = 9, DefaultValue = 9, Info = "", Hide = true)]
			public override double Mode {get;set;}

			#endregion


			private float[] _thresholdCurve;
			private byte[] _thresholdLut;

			public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
			{
				// The table is built on the first Apply and reused afterwards, so it reflects
				// _thresholdCurve as it was at that time.
				if (_thresholdLut == null)
				{
					_thresholdLut = new byte[256];
					SplineInterpolator si = new SplineInterpolator();
					si.SetPoints(_thresholdCurve);
					for (int i = 0; i < 256; i++)
					{
						double v = si.Interpolate(i);
						if (v < 0)
							v = 0;
						if (v > 255)
							v = 255;
						// Inverting makes a dark layer map near 255, which keeps the photo, and a
						// near-white layer map near 0, which gives the background colour.
						v = 255 - v;
						_thresholdLut[i] = (byte)v;
					}
				}

				int[] pixels = bitmap.Pixels;
				int[] dst = result.Pixels;
				int nPixels = dst.Length;
				BlendMode mode = (BlendMode)(int)Mode;

				int saturation = (int)(Saturation * (1 << 8));
				saturation -= 1 << 8;

				System.Windows.Media.Color filterColor = FilterColor;

				int fr = filterColor.R;
				int fg = filterColor.G;
				int fb = filterColor.B;

				bool hasColor = HasColor;
				bool hasMask = HasMask;

				for (int i = 0; i < nPixels; i++)
				{
					if (progressCallback != null && i % 2048 == 0)
					{
						progressCallback(UserInterface, (float)(i * 100 / nPixels), null);
					}

					// Blend
					int rCurrLayer = dst[i];

					int r2 = (byte)(rCurrLayer >> 16);
					int g2 = (byte)(rCurrLayer >> 8);
					int b2 = (byte)(rCurrLayer);

					// Texture
					int rBg = pixels[i];

					int r1 = (byte)(rBg >> 16);
					int g1 = (byte)(rBg >> 8);
					int b1 = (byte)(rBg);

					// 341/1024 approximates one third, which averages the layer's channels; a
					// white layer gives 765*341>>10 = 254, so the index stays within the table.
					int a0 = _thresholdLut[(r2 + g2 + b2) * 341 >> 10];

					if (hasColor)
					{
						if (mode == BlendMode.Blend)
						{
							int temp, alpha;

							// Same screen/multiply interpolation as the base Blend mode, but the
							// results are written into the photo channels r1, g1 and b1.
							alpha = 0xFF - ((((0xFF - r1) * (0xFF - r2)) * 0x8081) >> 23);
							temp = (r1 * r2) / 255;
							r1 = ((alpha * r1 + temp * (0xFF - r1)) * 0x8081) >> 23;

							alpha = 0xFF - ((((0xFF - g1) * (0xFF - g2)) * 0x8081) >> 23);
							temp = (g1 * g2) / 255;
							g1 = ((alpha * g1 + temp * (0xFF - g1)) * 0x8081) >> 23;

							alpha = 0xFF - ((((0xFF - b1) * (0xFF - b2)) * 0x8081) >> 23);
							temp = (b1 * b2) / 255;
							b1 = ((alpha * b1 + temp * (0xFF - b1)) * 0x8081) >> 23;
						}
						else
						{
							// The photo's distance from white is scaled by 256/(layer+1) and
							// subtracted from 255. A layer of 255 leaves the channel unchanged,
							// darker layers push it down, and negative results clamp to 0. The +1
							// keeps a black layer from dividing by zero.
							r1 = 0xFF - (((0xFF - r1) << 8) / (r2 + 1));
							if (r1 < 0)
								r1 = 0;
							g1 = 0xFF - (((0xFF - g1) << 8) / (g2 + 1));
							if (g1 < 0)
								g1 = 0;
							b1 = 0xFF - (((0xFF - b1) << 8) / (b2 + 1));
							if (b1 < 0)
								b1 = 0;
						}
					}
					if (hasMask)
					{
						// a0 in 0..255 weights the photo against FilterColor: a0 0 gives pure
						// background colour, and a0 255 keeps 255/256 of the photo plus 1/256 of
						// the colour.
						r1 = ((r1 * a0) >> 8) + ((fr * ((1 << 8) - a0)) >> 8);
						g1 = ((g1 * a0) >> 8) + ((fg * ((1 << 8) - a0)) >> 8);
						b1 = ((b1 * a0) >> 8) + ((fb * ((1 << 8) - a0)) >> 8);
					}

					// Alpha is forced to 255 whatever the source alpha is.
					dst[i] = unchecked((int)0xFF000000) | (r1 << 16) | (g1 << 8) | b1;
				}

				if (progressCallback != null)
				{
					progressCallback(UserInterface, 100.0f, null);
				}
				return result;
			}
		}
	}
}
