/*
 * Recolours each pixel by its luma through a colour gradient, then blends that colour with the
 * original by Amount and keeps the source alpha. The constructor builds the preset table before
 * calling SetPropertyStorageAndInitValues. Apply uses the _oneLine pixel row, which is not
 * declared in this class, as a lookup table: the pixel's luma picks the entry, and Amount sets the
 * mix in 1/256 steps. Apply writes into result's pixel array and returns result, reporting
 * progress through the callback every 2048 pixels and once more at 100.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters;
using Gallatia.Imaging.FilterProperties;

#endregion

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class GradientMapPortaFilter : GradientMapFilter
    {
        /// <summary>
        /// Each entry pairs a preset name with property values keyed by property name; every preset
        /// here sets only "Gradient", a list of three stops at offsets 0, 0.5 and 1.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, Object>>> _presets;

        public GradientMapPortaFilter()
        {
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>() {
                new KeyValuePair<string,Dictionary<string,object>>("Angelo", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,56,35,30)),
                            new GradientInfo(0.5f,Color.FromArgb(255,150,145,125)),
                            new GradientInfo(1f,Color.FromArgb(255,243,240,200))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("George", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,65,85,85)),
                            new GradientInfo(0.5f,Color.FromArgb(255,175,195,160)),
                            new GradientInfo(1f,Color.FromArgb(255,245,240,180))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Smith", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,95,0,0)),
                            new GradientInfo(0.5f,Color.FromArgb(255,165,150,120)),
                            new GradientInfo(1f,Color.FromArgb(255,250,235,185))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Monroe", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,90,80,75)),
                            new GradientInfo(0.5f,Color.FromArgb(255,215,150,140)),
                            new GradientInfo(1f,Color.FromArgb(255,250,248,210))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Portman", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,175,90,100)),
                            new GradientInfo(0.5f,Color.FromArgb(255,215,150,140)),
                            new GradientInfo(1f,Color.FromArgb(255,220,250,190))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Jennifer", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,60,40,0)),
                            new GradientInfo(0.5f,Color.FromArgb(255,150,140,80)),
                            new GradientInfo(1f,Color.FromArgb(255,250,248,235))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Priscilla", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,129,20,0)),
                            new GradientInfo(0.5f,Color.FromArgb(255,190,185,120)),
                            new GradientInfo(1f,Color.FromArgb(255,215,250,250))
                       }
                    }
                }),
                new KeyValuePair<string,Dictionary<string,object>>("Bianca", new Dictionary<string, object>()
                {
                    { 
                        "Gradient", new List<GradientInfo>()
                        {
                            new GradientInfo(0f,Color.FromArgb(255,90,0,0)),
                            new GradientInfo(0.5f,Color.FromArgb(255,150,165,185)),
                            new GradientInfo(1f,Color.FromArgb(255,250,235,185))
                       }
                    }
                })
            };
            SetPropertyStorageAndInitValues(this);

            HasUiThreadStepNotEncouraged = true;
            TitleDefaultSettings = "Brad";
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so a caller that edits it changes
        /// this filter's presets.
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, Object>>> Presets
        {
            get
            {
                return _presets;
            }
        }

        /// <summary> 
        ///     This filter's name
        /// </summary> 
        public override string Name
        {
            get { return @"Porta"; }
        }

        /// <summary> 
        ///     This filter's info
        /// </summary> 
        public override string Info
        {
            get { return @"Striking portrait"; }
        }

        /// <summary>
        /// The default gradient is three stops at 0, 0.5 and 1, with colours given as packed ARGB
        /// values in the Colors array.
        /// </summary>
        [GradientProperty(
            Name = "Gradient",
            DisplayOrder = 0,
            Offsets = new[] { 0f, 0.5f, 1f },
            Colors = new[] { 0xFF230F00, 0xFF644628, 0xFFFAFAE6},
            Info = "")]
        public override List<GradientInfo> Gradient
        { get; set; }

        /// <summary>
        /// The attribute declares a 0 to 1 range, but Apply does not clamp Amount: 1 gives pure
        /// gradient colour and 0 gives the original pixel.
        /// </summary>
        [DoubleProperty(Name = "Amount", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 1.0, Info = "",
            DisplayFormat = "0%")]
        public double Amount
        {
            get;
            set;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            int[] inPixels = bitmap.Pixels;
            int[] outPixels = result.Pixels;
            // The luma index below reaches 255 at most, so this row must hold at least 256 pixels.
            int[] oneLineGradient = _oneLine.Pixels;

            int count = outPixels.Length;
            // Converts the blend weight to fixed point out of 256; for example, Amount 0.5 gives
            // 128 and Amount 1 gives 256.
            int amount = (int)(Amount * 256.0);

            for (int i = 0; i < count; i++)
            {
                // Reports progress only every 2048 pixels, as a percentage of the total pixel
                // count.
                if (progressCallback != null && (i % 2048 == 0))
                    progressCallback(UserInterface, i * 100 / count, null);

                int rgb = inPixels[i];
                // The byte casts keep the low 8 bits of each shifted value, so these are the A, R,
                // G and B channels of a packed ARGB pixel.
                int alpha = (byte)(rgb >> 24);
                int red = (byte)(rgb >> 16);
                int green = (byte)(rgb >> 8);
                int blue = (byte)rgb;
                // The weights are the Rec. 709 luma coefficients scaled by 32768 and sum to
                // exactly 32768, so after the 15-bit shift the index stays in 0..255; white
                // (255,255,255) gives 255.
                int index = (6966 * red + 23436 * green + 2366 * blue) >> 15;
                int rgb2 = oneLineGradient[index];

                int r2 = (byte)(rgb2 >> 16);
                int g2 = (byte)(rgb2 >> 8);
                int b2 = (byte)rgb2;

                // Scales the gradient colour by the blend weight; the gradient entry's own alpha
                // byte is ignored.
                int mr = (r2 * amount) >> 8;
                int mg = (g2 * amount) >> 8;
                int mb = (b2 * amount) >> 8;

                // The original colour gets the complementary weight, so the two weights together
                // always total 256.
                int nra = 256 - amount;

                // Worked example with amount 128: red 200 and gradient red 100 give (200*128)>>8 =
                // 100 plus (100*128)>>8 = 50, so the new red is 150. With amount 256 the original
                // term is 0.
                red = ((red * nra) >> 8) + mr;
                green = ((green * nra) >> 8) + mg;
                blue = ((blue * nra) >> 8) + mb;

                // Reassembles the pixel with the source alpha unchanged.
                outPixels[i] = (alpha << 24) | (red << 16) | (green << 8) | blue;
            }

            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);
            return result;
        }
    }
}
