/*
 * Recolours an image by mapping each pixel's brightness onto a user-defined colour gradient.
 * UiThreadPreprocess turns the current Gradient stops into a LinearGradientBrush, paints it across
 * a 256×1 rectangle and renders that into the one-row bitmap _oneLine, giving a 256-entry colour
 * lookup table. Apply then reduces every source pixel to a gray level from 0 to 255 and takes that
 * column's RGB from the table, keeping the source alpha. Apply reads _oneLine, which only
 * UiThreadPreprocess creates and fills, so the preprocess step has to run first whenever the
 * gradient changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class GradientMapFilter : GradientBaseFilter
	{
        /// <summary>
        /// Named preset gradients: each entry pairs a display name with a settings dictionary whose
        /// "Gradient" key holds the list of stops to use.
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
	    /// <summary>
	    /// The rectangle, stop collection and brush are built once and reused by every
	    /// UiThreadPreprocess call, which refills them in place instead of allocating new ones.
	    /// </summary>
	    private Rectangle _rect;
        private GradientStopCollection _gradients;
        private LinearGradientBrush _linearBrush;
        /// <summary>
        /// One-row lookup table, 256 pixels wide, created lazily on the first preprocess; column x
        /// holds the gradient colour for gray level x.
        /// </summary>
        protected SilverlightBitmap _oneLine;
        /// <summary>
        /// Brush coordinates are relative to the filled rectangle, so (0,0) to (1,0) spans its full
        /// width left to right.
        /// </summary>
        private Point _start;
        private Point _end;
		
        public GradientMapFilter()
		{
            // Within several presets the stops are not listed in offset order, a few offsets fall
            // slightly below zero and some offset/colour pairs repeat; they are copied to the
            // brush exactly as listed.
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>
		           	{ 
		           		new KeyValuePair<string, Dictionary<string, object>>("predator", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0.1097561f, Color.FromArgb(255,255,0,0)),
		           		                new GradientInfo(0.2865854f, Color.FromArgb(255,252,255,0)),
		           		                new GradientInfo(0.4329268f, Color.FromArgb(255,0,255,5)),
		           		                new GradientInfo(0.5731707f, Color.FromArgb(255,0,247,255)),
		           		                new GradientInfo(0.9695122f, Color.FromArgb(255,208,197,212)),
		           		                new GradientInfo(0.7195122f, Color.FromArgb(255,0,38,255)),
		           		                new GradientInfo(0.902439f, Color.FromArgb(255,207,100,234)),
		           		                new GradientInfo(0.02439024f, Color.FromArgb(255,147,147,147)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("x-ray", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(-0.01219512f, Color.FromArgb(255,217,255,223)),
		           		                new GradientInfo(1f, Color.FromArgb(255,16,16,16)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("liquid metal", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0f, Color.FromArgb(255,0,0,0)),
		           		                new GradientInfo(0.175439f, Color.FromArgb(255,42,42,42)),
		           		                new GradientInfo(0.250877f, Color.FromArgb(255,84,84,84)),
		           		                new GradientInfo(0.250877f, Color.FromArgb(255,84,84,84)),
		           		                new GradientInfo(0.310526f, Color.FromArgb(255,157,157,157)),
		           		                new GradientInfo(0.388982f, Color.FromArgb(255,229,229,229)),
		           		                new GradientInfo(0.388982f, Color.FromArgb(255,229,229,229)),
		           		                new GradientInfo(0.583333f, Color.FromArgb(255,157,157,157)),
		           		                new GradientInfo(0.713411f, Color.FromArgb(255,84,84,84)),
		           		                new GradientInfo(0.713411f, Color.FromArgb(255,84,84,84)),
		           		                new GradientInfo(0.796745f, Color.FromArgb(255,170,170,170)),
		           		                new GradientInfo(0.878408f, Color.FromArgb(255,255,255,255)),
		           		                new GradientInfo(0.878408f, Color.FromArgb(255,255,255,255)),
		           		                new GradientInfo(0.949917f, Color.FromArgb(255,127,127,127)),
		           		                new GradientInfo(1f, Color.FromArgb(255,0,0,0)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("gold", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0f, Color.FromArgb(255,35,40,2)),
		           		                new GradientInfo(0.080316f, Color.FromArgb(255,85,72,12)),
		           		                new GradientInfo(0.163606f, Color.FromArgb(255,135,105,21)),
		           		                new GradientInfo(0.163606f, Color.FromArgb(255,135,105,21)),
		           		                new GradientInfo(0.2890625f, Color.FromArgb(255,165,140,41)),
		           		                new GradientInfo(0.414023f, Color.FromArgb(255,244,235,112)),
		           		                new GradientInfo(0.414023f, Color.FromArgb(255,244,235,112)),
		           		                new GradientInfo(0.632499f, Color.FromArgb(255,167,142,42)),
		           		                new GradientInfo(0.75793f, Color.FromArgb(255,218,201,85)),
		           		                new GradientInfo(0.8632813f, Color.FromArgb(255,197,171,62)),
		           		                new GradientInfo(0.984375f, Color.FromArgb(255,238,228,106)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("stone", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0.1875f, Color.FromArgb(255,7,7,7)),
		           		                new GradientInfo(0.00390625f, Color.FromArgb(255,85,87,91)),
		           		                new GradientInfo(0.96875f, Color.FromArgb(255,231,234,239)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("crimson skies", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0.1280488f, Color.FromArgb(255,255,0,0)),
		           		                new GradientInfo(0.8597561f, Color.FromArgb(255,236,255,0)),
		           		                new GradientInfo(0.5f, Color.FromArgb(255,10,11,10)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("Celestine", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0f, Color.FromArgb(255,255,0,0)),
		           		                new GradientInfo(0.3109756f, Color.FromArgb(255,225,214,1)),
		           		                new GradientInfo(0.9878049f, Color.FromArgb(255,62,90,255)),
		           		                new GradientInfo(0.5f, Color.FromArgb(255,205,207,22)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("neuroscan", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0f, Color.FromArgb(255,0,0,0)),
		           		                new GradientInfo(1f, Color.FromArgb(255,255,124,115)),
		           		                new GradientInfo(0.2926829f, Color.FromArgb(255,121,255,105)),
		           		                new GradientInfo(0.5365854f, Color.FromArgb(255,255,246,93)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("Osiris", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(-0.01219512f, Color.FromArgb(255,25,79,255)),
		           		                new GradientInfo(0.9878049f, Color.FromArgb(255,43,15,15)),
		           		                new GradientInfo(0.4573171f, Color.FromArgb(255,174,183,73)),
		           		                new GradientInfo(0.3658537f, Color.FromArgb(255,193,154,31)),
		           		                new GradientInfo(0.2256097f, Color.FromArgb(255,119,130,177)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("sun ray", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(-0.02439024f, Color.FromArgb(255,104,104,104)),
		           		                new GradientInfo(0.1707317f, Color.FromArgb(255,255,244,48)),
		           		                new GradientInfo(0.6158537f, Color.FromArgb(255,126,126,126)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("superwoman", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(-0.02439024f, Color.FromArgb(255,46,45,45)),
		           		                new GradientInfo(0.1707317f, Color.FromArgb(255,255,48,192)),
		           		                new GradientInfo(0.6158537f, Color.FromArgb(255,123,106,106)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("laser", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(-0.02439024f, Color.FromArgb(255,46,45,45)),
		           		                new GradientInfo(0.2926829f, Color.FromArgb(255,255,0,0)),
		           		                new GradientInfo(0.6158537f, Color.FromArgb(255,123,106,106)),
		           		            }
		           		        }
		           		    }
		           		),
		           		new KeyValuePair<string, Dictionary<string, object>>("duo", new Dictionary<string, object>
		           		    {
		           		        {"Gradient", new List<GradientInfo>
		           		            {
		           		                new GradientInfo(0.04878049f, Color.FromArgb(255,46,80,170)),
		           		                new GradientInfo(0.902439f, Color.FromArgb(255,223,225,11)),
		           		            }
		           		        }
		           		    }
		           		),
		           	};

            _rect = new Rectangle();
            _gradients = new GradientStopCollection();
            _linearBrush = new LinearGradientBrush();
            _start = new Point(0.0,0.0);
            // A horizontal end point makes the colour vary only along the 256 columns, which is
            // the axis Apply indexes by gray level.
            _end = new Point(1.0,0.0);

            SetPropertyStorageAndInitValues(this);

            HasUiThreadStepNotEncouraged = true;
            TitleDefaultSettings = "lava";
        }

	    public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
	    {
            get { return _presets; }
	    }

	    public override string Name
	    {
            get { return "Gradient Map"; }
	    }

	    public override string Info
	    {
            get { return "Solid gradient"; }
	    }

	    /// <summary>
	    /// The attribute's Offsets and Colors arrays pair up index by index, giving a four-stop
	    /// gradient.
	    /// </summary>
	    [GradientProperty(Name = "Gradient", DisplayOrder = 0, 
            Offsets = new[] { 0f, 0.546875f, 0.765625f, 0.9878049f }, 
            Colors = new uint[] { 0xff070707, 0xffff1708, 0xfffcff00, 0xffffffff }, Info = "")]
        public override List<GradientInfo> Gradient { get; set; }

	    public override Vector2 StartStop { get; set; }

	    /// <summary>
	    /// Rebuilds the lookup row from the current Gradient list; the bitmap and result arguments
	    /// are not read here.
	    /// </summary>
	    public override void UiThreadPreprocess(SilverlightBitmap bitmap, SilverlightBitmap result)
	    {
            // Width 256 matches the gray range 0–255 that Apply computes, so every gray level has
            // its own column.
            if (_oneLine == null)
                _oneLine = new SilverlightBitmap(256, 1);

            var gradients = Gradient;
		    int stopCount = gradients.Count;
		    // The stop collection is resized to match the gradient before copying. For example, 5
		    // stops left from an earlier run and a 3-stop gradient now: two stops are removed from
		    // the end and the remaining three are overwritten below.
		    while (_gradients.Count > stopCount)
		    {
		        _gradients.RemoveAt(_gradients.Count - 1);
		    }

		    while (_gradients.Count < stopCount)
		    {
		        _gradients.Add(new GradientStop());
		    }

		    // Offsets and colours are copied stop by stop by index, so the brush gets the stops in
		    // the same order as the Gradient list.
		    for (int i = 0; i < stopCount; i++)
		    {
		        GradientStop stop = _gradients[i];
		        GradientInfo gradient = gradients[i];
		        stop.Offset = gradient.Offset;
		        stop.Color = gradient.Color;
            }
		    // The brush and points are reassigned on each call so the rectangle always paints with
		    // the freshly updated stops.
		    _linearBrush.GradientStops = _gradients;
            _linearBrush.StartPoint = _start;
            _linearBrush.EndPoint = _end;

            _rect.Fill = _linearBrush;
            _rect.Width = 256;
            _rect.Height = 1;
            // Rendering the 1-pixel-high rectangle with no transform draws the gradient straight
            // into _oneLine; Invalidate is needed so its Pixels array reflects the rendering
            // before Apply reads it.
            _oneLine.Bitmap.Render(_rect, null);
            _oneLine.Bitmap.Invalidate();
        }

		/// <summary>
		/// Maps every pixel of bitmap into result through the lookup row and returns result. bitmap
		/// must hold at least as many pixels as result, since the loop runs over the result's
		/// length and indexes both arrays alike.
		/// </summary>
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			var src = bitmap.Pixels;
			var dst = result.Pixels;
			// Lookup row filled by UiThreadPreprocess; it must already exist here.
			var data = _oneLine.Pixels;
			int length = dst.Length;
			for (int i = 0; i < length; i++)
			{
                // Progress is reported once every 2048 pixels as a whole-number percentage, e.g.
                // pixel 4096 of 8192 reports 50.
                if (progressCallback != null && i % 2048 == 0)
                    progressCallback(UserInterface, i * 100 / length, null);

				var color = src[i];
				// Pixels are packed as 32-bit ARGB; each shift plus byte cast isolates one
				// channel.
				byte a = (byte)(color >> 24);
				byte r = (byte)(color >> 16);
				byte g = (byte)(color >> 8);
				byte b = (byte)(color);
				// The weights sum to exactly 32768, so the shift by 15 divides by 32768 and white
				// (255,255,255) gives 255, the last column. Pure red (255,0,0) gives 255*6966 =
				// 1776330, and 1776330 >> 15 = 54, so red maps to the colour about a fifth of the
				// way along the gradient.
				int gray = (r * 6966 + g * 23436 + b * 2366) >> 15;

                // The table's alpha is masked off and the source alpha kept, so transparency
                // survives the recolouring while RGB comes entirely from the gradient.
                dst[i] = (a << 24) | (data[gray] & 0xffffff);
            }
            // A final 100 is sent because the in-loop reports stop short of the end.
            if (progressCallback != null)
                progressCallback(UserInterface, 100, null);
            return result;
		}
    }
}
