/*
 * Applies a gradient light overlay: it reads each pixel already in the result bitmap and blends it
 * with the matching source pixel, which is first moved toward grey by the Saturation setting. The
 * pixel loop only reads the gradient from the result bitmap and never draws it, so the result must
 * hold the gradient before Apply runs. Gradient and StartStop are declared here as overrides with
 * their editor defaults. The named presets set Gradient, StartStop and Saturation together, under
 * keys that match those property names.
 */
using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;
using System.Windows.Media;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class GradientLightFilter : GradientBaseFilter
    {
        #region Data
        /// <summary>
        /// Each preset pairs a display name with a map from property name to value. The keys
        /// "Gradient", "StartStop" and "Saturation" match the properties declared below.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        #endregion
        #region Constructors - Initialization

        public GradientLightFilter()
        {
            // Gradient stops are given as offset and opaque ARGB color. Several lists are not in
            // offset order, and some offsets are below 0.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>
			{
				new KeyValuePair<string, Dictionary<string, object>>("duet", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(0f, Color.FromArgb(255, 255, 0, 0)),
							new GradientInfo(1f, Color.FromArgb(255, 42, 255, 32))
						}
					}, 
					{
						"StartStop",
						new Vector2(0, 0, 1, 1)
					},             
					{
						"Saturation",
						1.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("pastel", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(0f, Color.FromArgb(255, 255, 62, 62)),
							new GradientInfo(0.2134146f, Color.FromArgb(255, 253, 255, 59)),
							new GradientInfo(0.4329268f, Color.FromArgb(255, 60, 255, 65)),
							new GradientInfo(0.6036586f, Color.FromArgb(255, 75, 249, 255)),
							new GradientInfo(0.7804878f, Color.FromArgb(255, 73, 100, 255)),
							new GradientInfo(0.9634146f, Color.FromArgb(255, 219, 115, 255))
						}
					}, 
					{
						"StartStop",
						new Vector2(0, 0, 1, 1)
					}, 
					{
						"Saturation",
						0.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("rainbow", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(0f, Color.FromArgb(255, 255, 0, 0)),
							new GradientInfo(0.2134146f, Color.FromArgb(255, 252, 255, 0)),
							new GradientInfo(0.4329268f, Color.FromArgb(255, 0, 255, 5)),
							new GradientInfo(0.6036586f, Color.FromArgb(255, 0, 247, 255)),
							new GradientInfo(0.9634146f, Color.FromArgb(255, 188, 0, 255)),
							new GradientInfo(0.7804878f, Color.FromArgb(255, 0, 38, 255))
						}
					}, 
					{
						"StartStop",
						new Vector2(0.13, 0, 1, 1)
					}, 
					{
						"Saturation",
						0.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("thinbow", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(0.1097561f, Color.FromArgb(255, 255, 0, 0)),
							new GradientInfo(0.2865854f, Color.FromArgb(255, 252, 255, 0)),
							new GradientInfo(0.4329268f, Color.FromArgb(255, 0, 255, 5)),
							new GradientInfo(0.5731707f, Color.FromArgb(255, 0, 247, 255)),
							new GradientInfo(0.9695122f, Color.FromArgb(255, 208, 197, 212)),
							new GradientInfo(0.7195122f, Color.FromArgb(255, 0, 38, 255)),
							new GradientInfo(0.902439f, Color.FromArgb(255, 207, 100, 234)),
							new GradientInfo(0.02439024f, Color.FromArgb(255, 147, 147, 147))
						}
					}, 
					{
						"StartStop",
						new Vector2(0.5, 0, 0.764150943396226, 0.339622641509434)
					}, 
					{
						"Saturation",
						1.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("Cassandra", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(0f, Color.FromArgb(255, 0, 0, 0)),
							new GradientInfo(1f, Color.FromArgb(255, 255, 124, 115)),
							new GradientInfo(0.2926829f, Color.FromArgb(255, 121, 255, 105)),
							new GradientInfo(0.5365854f, Color.FromArgb(255, 255, 246, 93))
						}
					}, 
					{
						"StartStop",
						new Vector2(1, 0, 0.254716981132075, 1)
					}, 
					{
						"Saturation",
						1.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("Osiris", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(-0.01219512f, Color.FromArgb(255, 25, 79, 255)),
							new GradientInfo(0.9878049f, Color.FromArgb(255, 43, 15, 15)),
							new GradientInfo(0.4573171f, Color.FromArgb(255, 174, 183, 73)),
							new GradientInfo(0.3658537f, Color.FromArgb(255, 193, 154, 31)),
							new GradientInfo(0.2256097f, Color.FromArgb(255, 119, 130, 177))
						}
					}, 
					{
						"StartStop",
						new Vector2(0.537735849056604, 0, 0.481132075471698, 1)
					}, 
					{
						"Saturation",
						0.6
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("polar", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(-0.01219512f, Color.FromArgb(255, 0, 0, 0)),
							new GradientInfo(1f, Color.FromArgb(255, 255, 255, 255))
						}
					}, 
					{
						"StartStop",
						new Vector2(0, 0, 1, 1)
					}, 
					{
						"Saturation",
						0.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("sun ray", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(-0.02439024f, Color.FromArgb(255, 104, 104, 104)),
							new GradientInfo(0.1707317f, Color.FromArgb(255, 255, 244, 48)),
							new GradientInfo(0.6158537f, Color.FromArgb(255, 126, 126, 126))
						}
					}, 
					{
						"StartStop",
						new Vector2(0.405660377358491, 0.716981132075472, 1, 1)
					}, 
					{
						"Saturation",
						1.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("superwoman", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(-0.02439024f, Color.FromArgb(255, 46, 45, 45)),
							new GradientInfo(0.1707317f, Color.FromArgb(255, 255, 48, 192)),
							new GradientInfo(0.6158537f, Color.FromArgb(255, 123, 106, 106))
						}
					}, 
					{
						"StartStop",
						new Vector2(0.405660377358491, 0.716981132075472, 1, 1)
					}, 
					{
						"Saturation",
						0.0
					}
				}),
				new KeyValuePair<string, Dictionary<string, object>>("laser", new Dictionary<string, object>
				{
					{
						"Gradient",
						new List<GradientInfo> {
							new GradientInfo(-0.02439024f, Color.FromArgb(255, 46, 45, 45)),
							new GradientInfo(0.2926829f, Color.FromArgb(255, 255, 0, 0)),
							new GradientInfo(0.6158537f, Color.FromArgb(255, 123, 106, 106))
						}
					}, 
					{
						"StartStop",
						new Vector2(0.330188679245283, 0.471698113207547, 0.556603773584906, 0.132075471698113)
					}, 
					{
						"Saturation",
						1.0
					}
				})
			};

            TitleDefaultSettings = "mona (default)";
        }

        #endregion

        #region Properties
        /// <summary>
        /// The getter returns the same list instance on every call, so a caller that edits it
        /// changes the presets for this filter object.
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get { return _presets; }
        }

        public override string Name
        {
            get { return "Gradient Blend"; }
        }

        public override string Info
        {
            get { return "Gradient light overlay"; }
        }

        /// <summary>
        /// By default the gradient has four opaque stops between offsets 0 and about 0.99.
        /// </summary>
        [GradientProperty(Name = "Gradient", DisplayOrder = 0, Offsets = new[] { 0f, 0.3109756f, .5f, .9878049f }, Colors = new uint[] { 0xFfFF0000, 0xFFE1D601, 0xFFCDCF16, 0xFF3E5AFF }, Info = "")]
        public override List<GradientInfo> Gradient
        {
            get;
            set;
        }


        /// <summary>
        /// By default the gradient line runs from (0,0) to (1,1).
        /// </summary>
        [VectorProperty(Name = "start & stop", DisplayOrder = 1, X1 = 0.0, Y1 = 0.0, X2 = 1.0, Y2 = 1.0, Info = "")]
        public override Vector2 StartStop { get; set; }

        /// <summary>
        /// The value is read in Apply as a blend weight. 1.0 keeps the source colors, and the
        /// default 0.0 turns the source fully grey before blending.
        /// </summary>
        [DoubleProperty(Name = "Color Pre-soak", DisplayOrder = 2, Min = 0, Max = 1.0, DefaultValue = 0.0, DisplayFormat = "0%", Info = "")]
        public double Saturation { get; set; }


        /// <summary>
        /// Loops once over every pixel and overwrites resultPixels in place. The pixel count comes
        /// from result, so bitmap must have at least as many pixels.
        /// </summary>
        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] pixels = bitmap.Pixels;
            int[] resultPixels = result.Pixels;
            int length = resultPixels.Length;

            // The intensity maps Saturation 0..1 to -256..0. For example, 0.5 gives 128 - 256 =
            // -128, which moves each channel halfway to grey. Only values inside 0..1 keep the
            // channels within 0..255.
            int intensity = (int)(Saturation * 256);
            intensity -= 256;

            for (int i = 0; i < length; i++)
            {
                // Reports progress every 2048 pixels as a percentage from 0 to 99.
                if (progressCallback != null && i % 2048 == 0)
                    progressCallback(UserInterface, (i * 100) / length, null);

                int pixelRaw = pixels[i];
                // The source supplies the alpha that is written back, and the result pixel's own
                // alpha is discarded.
                int prA = (byte)(pixelRaw >> 24);
                int prR = (byte)(pixelRaw >> 16);
                int prG = (byte)(pixelRaw >> 8);
                int prB = (byte)(pixelRaw);

                // This reads the color already in the result as the top layer of the blend.
                pixelRaw = resultPixels[i];
                int rrR = (byte)(pixelRaw >> 16);
                int rrG = (byte)(pixelRaw >> 8);
                int rrB = (byte)(pixelRaw);

                // The weights 6966, 23436 and 2366 sum to 32768, so the shift by 15 gives a
                // weighted mean of the three channels.
                int grey = (prR * 6966 + prG * 23436 + prB * 2366) >> 15;
                // Moves the channel toward grey by intensity/256. With intensity -256 this becomes
                // prR - (prR - grey) = grey.
                prR += ((prR - grey) * intensity) >> 8;
                prG += ((prG - grey) * intensity) >> 8;
                prB += ((prB - grey) * intensity) >> 8;

                int aq, bq;

                // Multiplying by 32897 and shifting right by 23 approximates division by 255. This
                // line is a screen blend: 255 minus the scaled product of the inverted channels.
                aq = 255 - (((255 - prR) * (255 - rrR)) * 32897 >> 23);
                // This line is a multiply blend of the same pair of channels.
                bq = (prR * rrR) / 255;
                // Mixes screen and multiply, using the source channel as the weight. For example,
                // source 0 gives 0 and source 255 gives 255. With source 128 and top 128, aq is
                // 192 and bq is 64, giving (192*128 + 64*127) scaled, which is 128. The largest
                // sum, 65025, times 32897 still fits in an int.
                rrR = (aq * prR + bq * (255 - prR)) * 32897 >> 23;

                aq = 255 - (((255 - prG) * (255 - rrG)) * 32897 >> 23);
                bq = (prG * rrG) / 255;
                rrG = (aq * prG + bq * (255 - prG)) * 32897 >> 23;

                aq = 255 - (((255 - prB) * (255 - rrB)) * 32897 >> 23);
                bq = (prB * rrB) / 255;
                rrB = (aq * prB + bq * (255 - prB)) * 32897 >> 23;

                // Packs the pixel in ARGB order, using the source alpha.
                resultPixels[i] = (prA << 24) | (rrR << 16) | (rrG << 8) | (rrB);
            }

            // Reports completion once after the loop ends.
            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);

            return result;
        }
        #endregion
    }
}
