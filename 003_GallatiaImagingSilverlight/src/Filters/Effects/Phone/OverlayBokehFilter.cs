/*
 * Builds a light and bokeh overlay effect in two stages. On the UI thread, a linear gradient
 * described by the Gradient and StartStop properties is rendered into a bitmap sized to the
 * result. Apply then combines, per pixel, the source image, the pixels already present in result
 * and that rendered gradient. The pixels in result are brightened by the gradient, screened over
 * the source, and mixed back with the source by Amount. UiThreadPreprocess must run before Apply
 * with a result of the same size, because Apply reads _gradient, which ClearCache sets to null.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows.Media;
using Gallatia.Imaging.FilterProperties;
using System.Windows.Shapes;
using System.Windows;

#endregion

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
	/// <summary>
	/// Presets and the property attributes below are handed to the base class's property storage;
	/// the state this class keeps itself is the reusable drawing objects and the rendered gradient
	/// bitmap.
	/// </summary>
	public class OverlayBokehFilter : OverlayBaseFilter
	{
		/// <summary>
		/// Each preset dictionary uses the keys Amount, Gradient, StartStop and ImageNo, matching
		/// property names declared below; Presets returns this same list instance, so callers share
		/// it.
		/// </summary>
		List<KeyValuePair<string, Dictionary<string, object>>> _presets;
		/// <summary>
		/// ClearCache sets _rect, _gradients and _linearBrush to null together, and
		/// UiThreadPreprocess rebuilds all three when it finds _rect null, so these three must
		/// always be cleared or created as a group.
		/// </summary>
		Rectangle _rect;
		GradientStopCollection _gradients;
		LinearGradientBrush _linearBrush;
		/// <summary>
		/// Holds the gradient rendered at the size of the last result; Apply indexes its pixels
		/// with the same indices as the result.
		/// </summary>
		SilverlightBitmap _gradient;
		/// <summary>
		/// Point is a struct, so these are working values whose coordinates are overwritten before
		/// each assignment to the brush, and the brush receives a copy.
		/// </summary>
		Point _start;
		Point _stop;

		public OverlayBokehFilter()
			: base()
		{
			// Gradient offsets in a preset are not always ascending (pleasant lists 0.35 after
			// 0.98), and some start slightly below zero; they are copied unchanged into the stops.
			// In the brush's default relative coordinates, StartStop (0,0,1,1) runs corner to
			// corner, (0,0,1,0) runs left to right and (0,0,0,1) runs top to bottom.
			_presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
			{
				new KeyValuePair<string,Dictionary<string,object>>("sunny", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(0.0f, Color.FromArgb(0xff,0xff,0x00,0x00)),							   
																				new GradientInfo(1.0f, Color.FromArgb(0xff,0xff,0xff,0x00)),															
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 0.0}}),
				new KeyValuePair<string,Dictionary<string,object>>("pleasant", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x50,0x5c,0x9e)),							   
																				new GradientInfo(0.4765625f, Color.FromArgb(0xff,0x86,0x79,0x79)),	
																				new GradientInfo(0.984375f, Color.FromArgb(0xff,0x66,0x1f,0x1f)),	
																				new GradientInfo(0.3515625f, Color.FromArgb(0xff,0x39,0x42,0x6e)),																
																			 }},
									{"StartStop", new Vector2(0.0,0.0,0.0,1.0)},
									{"ImageNo", 0.0}}),
				new KeyValuePair<string,Dictionary<string,object>>("whirl", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0xcb,0xcc,0x10)),							   
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x18,0xa9,0xb7)),																																												
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,0.0)},
									{"ImageNo", 1.0}}),
				new KeyValuePair<string,Dictionary<string,object>>("starlight", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0xcb,0xcc,0x10)),							   
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x18,0xa9,0xb7)),																																												
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,0.0)},
									{"ImageNo", 2.0}}),
								new KeyValuePair<string,Dictionary<string,object>>("cheerful", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x77,0x10,0xcc)),							   
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x18,0xa9,0xb7)),																																												
																				new GradientInfo(0.7439629f, Color.FromArgb(0xff,0xb7,0x7c,0x18)),							   
																				new GradientInfo(0.9605822f, Color.FromArgb(0xff,0xb7,0x22,0x18)),																																												
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,0.0)},
									{"ImageNo", 3.0}}),

								new KeyValuePair<string,Dictionary<string,object>>("clear", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x77,0x10,0xcc)),							   
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x18,0xa9,0xb7)),																																												
																				new GradientInfo(0.7439629f, Color.FromArgb(0xff,0xb7,0x7c,0x18)),							   
																				new GradientInfo(0.9605822f, Color.FromArgb(0xff,0xb7,0x22,0x18)),																																												
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,0.0)},
									{"ImageNo", 4.0}}),		
								new KeyValuePair<string,Dictionary<string,object>>("calm", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x84,0x85,0x00)),							   
																				new GradientInfo(1f, Color.FromArgb(0xff,0x73,0x46,0x1e)),	
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x0c,0x57,0x5e)),
																				new GradientInfo(0.6289063f, Color.FromArgb(0xff,0x5b,0x22,0x4c)),																																

																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,0.0)},
									{"ImageNo", 4.0}}),
								new KeyValuePair<string,Dictionary<string,object>>("bubbly", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x77,0x10,0xcc)),							   
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x18,0xa9,0xb7)),																																												
																				new GradientInfo(0.7439629f, Color.FromArgb(0xff,0xb7,0x7c,0x18)),							   
																				new GradientInfo(0.9605822f, Color.FromArgb(0xff,0xb7,0x22,0x18)),																																												
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,0.0)},
									{"ImageNo", 5.0}}),
							new KeyValuePair<string,Dictionary<string,object>>("leaky", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x5c,0x5e,0x0c)),							   
																				new GradientInfo(1f, Color.FromArgb(0xff,0x43,0x29,0x11)),
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x0d,0x26,0x28)),
																				new GradientInfo(0.4865055f, Color.FromArgb(0xff,0x5b,0x22,0x4c)),																																
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 6.0}}),	
							new KeyValuePair<string,Dictionary<string,object>>("sneaky", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(-0.0078125f, Color.FromArgb(0xff,0x5c,0x5e,0x0c)),							   
																				new GradientInfo(1f, Color.FromArgb(0xff,0x43,0x29,0x11)),
																				new GradientInfo(0.296875f, Color.FromArgb(0xff,0x0d,0x26,0x28)),
																				new GradientInfo(0.4865055f, Color.FromArgb(0xff,0x5b,0x22,0x4c)),																																
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 7.0}}),	
						new KeyValuePair<string,Dictionary<string,object>>("mono", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(0.5223719f, Color.FromArgb(0xff,0x10,0x56,0xe1)),
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 7.0}}),
						new KeyValuePair<string,Dictionary<string,object>>("freeform", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(.1175424f, Color.FromArgb(0xff,0x10,0x56,0xe1)),
																				new GradientInfo(.3874288f, Color.FromArgb(0xff,0x62,0xb4,0x15)),
																				new GradientInfo(.8668322f, Color.FromArgb(0xff,0xf7,0x97,0x19)),
																				new GradientInfo(.6289061f, Color.FromArgb(0xff,0x88,0x19,0xcf)),																 
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 8.0}}),
						new KeyValuePair<string,Dictionary<string,object>>("fairies", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(.1175424f, Color.FromArgb(0xff,0x10,0x56,0xe1)),
																				new GradientInfo(.3874288f, Color.FromArgb(0xff,0x62,0xb4,0x15)),
																				new GradientInfo(.8668322f, Color.FromArgb(0xff,0xf7,0x97,0x19)),
																				new GradientInfo(.6289061f, Color.FromArgb(0xff,0x88,0x19,0xcf)),																 
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 9.0}}),
						new KeyValuePair<string,Dictionary<string,object>>("little fairy", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(.1175424f, Color.FromArgb(0xff,0x10,0x56,0xe1)),
																				new GradientInfo(.3874288f, Color.FromArgb(0xff,0x62,0xb4,0x15)),
																				new GradientInfo(.8668322f, Color.FromArgb(0xff,0xf7,0x97,0x19)),
																				new GradientInfo(.6289061f, Color.FromArgb(0xff,0x88,0x19,0xcf)),																 
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 10.0}}),		
					new KeyValuePair<string,Dictionary<string,object>>("love", new Dictionary<string, object>()
					{{"Amount", 1.0}, {"Gradient", new List<GradientInfo> {
																				new GradientInfo(.1175424f, Color.FromArgb(0xff,0x10,0x56,0xe1)),
																				new GradientInfo(.3874288f, Color.FromArgb(0xff,0x62,0xb4,0x15)),
																				new GradientInfo(.8668322f, Color.FromArgb(0xff,0xf7,0x97,0x19)),
																				new GradientInfo(.6289061f, Color.FromArgb(0xff,0x88,0x19,0xcf)),																 
																			 }},
									{"StartStop", new Vector2(0.0,0.0,1.0,1.0)},
									{"ImageNo", 11.0}}),									
			};

			// These are the same three objects that UiThreadPreprocess recreates after ClearCache
			// has cleared them.
			_rect = new Rectangle();
			_gradients = new GradientStopCollection();
			_linearBrush = new LinearGradientBrush();
			_start = new Point(0.0, 0.0);
			_stop = new Point(1.0, 1.0);


			TitleDefaultSettings = "peaceful";

			// Twenty-four paths arranged as twelve pairs, each a file ending in "t" followed by
			// its counterpart, with solid.jpg listed twice; the presets use ImageNo values 0
			// through 11.
			_images = new String[] { "Images/Overlays/bokeh1t.jpg", 
							 "Images/Overlays/bokeh1.jpg",
						"Images/Overlays/light1t.jpg",
						"Images/Overlays/light1.jpg",
						"Images/Overlays/light2t.jpg",
						"Images/Overlays/light2.jpg",
						"Images/Overlays/light3t.jpg",
						"Images/Overlays/light3.jpg",
						"Images/Overlays/light4t.jpg",
						"Images/Overlays/light4.jpg",
						"Images/Overlays/light5t.jpg",
						"Images/Overlays/light5.jpg",
						"Images/Overlays/light6t.jpg",
						"Images/Overlays/light6.jpg",
						"Images/Overlays/light7t.jpg",
						"Images/Overlays/light7.jpg",
						"Images/Overlays/solid.jpg",
						"Images/Overlays/solid.jpg",
						"Images/Overlays/fairy1t.jpg",
						"Images/Overlays/fairy1.jpg",
"Images/Overlays/fairy2t.jpg",
						"Images/Overlays/fairy2.jpg",
						"Images/Overlays/lovet.jpg",
						"Images/Overlays/love.jpg",


			};

			// Runs after _presets, _images and the drawing objects are assigned, so they are
			// already in place when the base class receives this instance.
			base.SetPropertyStorageAndInitValues(this);
		}

		public override String Name
		{
			get { return "Light + Bokeh"; }
		}
		public override String Info
		{
			get { return "Bokeh/light overlay"; }
		}
		public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
		{
			get { return _presets; }
		}
		/// <summary>
		/// Apply turns the 0 to 1 range into a 0 to 256 mixing weight between the screened color
		/// and the unchanged source.
		/// </summary>
		[DoubleProperty(Name = "Amount", DisplayOrder = 0, Min = 0.0, Max = 1.0, DefaultValue = 1.0, Info = "", DisplayFormat = "0%")]
		public override Double Amount { get; set; }

		public override Double Saturation { get; set; }
		public override Double Mode { get; set; }
		/// <summary>
		/// The default holds four stops with the same colors as the calm preset. UiThreadPreprocess
		/// copies the list stop by stop in list order.
		/// </summary>
		[GradientProperty(Name = "Gradient", DisplayOrder = 1, Offsets = new float[] { 0.0f, 0.3f, 0.63f, 1.0f },
		Colors = new uint[] { 0xff848500, 0xff0c575e, 0xff5b224c, 0xff73461e }, Info = "")]
		public virtual List<GradientInfo> Gradient { get; set; }

		/// <summary>
		/// X1 and Y1 become the brush's start point, and X2 and Y2 become its end point.
		/// </summary>
		[VectorProperty(Name = "start & stop", DisplayOrder = 2, X1 = 0.0, Y1 = 0.0, X2 = 1.0, Y2 = 1.0, Info = "")]
		public virtual Vector2 StartStop { get; set; }
		[PositionProperty(Name = "location", DisplayOrder = 3, X = 0.5, Y = 0.5, Info = "")]
		public override Point Origin { get; set; }
		/// <summary>
		/// Hidden from display; the presets set it to values between 0 and 11.
		/// </summary>
		[DoubleProperty(Name = "Image Number", DisplayOrder = 4, Min = 0, Max = 20, DefaultValue = 0, Info = "", Hide = true)]
		public override Double ImageNo { get; set; }
		/// <summary>
		/// After this, the drawing objects and the gradient bitmap are rebuilt by the next
		/// UiThreadPreprocess, and Apply cannot run before that call because it dereferences
		/// _gradient directly.
		/// </summary>
		public override void ClearCache()
		{
			base.ClearCache();
			_gradient = null;
			_rect = null;
			_gradients = null;
			_linearBrush = null;
		}
		/// <summary>
		/// The Rectangle and brush are Silverlight UI objects, so the gradient is drawn here on the
		/// UI thread and only its pixels are used later by Apply.
		/// </summary>
		public override void UiThreadPreprocess(Silverlight.SilverlightBitmap bitmap, Silverlight.SilverlightBitmap result)
		{
			base.UiThreadPreprocess(bitmap, result);
			// Checking _rect alone is enough because ClearCache nulls the three objects together.
			if (_rect == null)
			{
				_rect = new Rectangle();
				_gradients = new GradientStopCollection();
				_linearBrush = new LinearGradientBrush();
			}
			// The bitmap is allocated only on first use or when the result size changes, so
			// repeated runs at one size reuse it.
			if (_gradient == null || _gradient.Width != result.Width || _gradient.Height != result.Height)
			{
				_gradient = new SilverlightBitmap(result.Width, result.Height);
			}
			List<GradientInfo> gi = Gradient;
			// Resizes the stop collection in place to the list's length, trimming from the end or
			// appending blank stops, then overwrites every stop; an empty list leaves the brush
			// with no stops.
			int count = gi.Count;
			while (_gradients.Count > count) _gradients.RemoveAt(_gradients.Count - 1);
			while (_gradients.Count < count) _gradients.Add(new GradientStop());
			for (int i = 0; i < count; ++i)
			{
				GradientStop stop = _gradients[i];
				GradientInfo info = gi[i];
				stop.Offset = info.Offset;
				stop.Color = info.Color;
			}
			// StartStop is read once into a local before its four coordinates are copied into the
			// working points.
			Vector2 startStop = StartStop;
			_start.X = startStop.X1;
			_start.Y = startStop.Y1;
			_stop.X = startStop.X2;
			_stop.Y = startStop.Y2;
			// The same collection instance is assigned on every call, so its stops always reflect
			// the values just copied.
			_linearBrush.GradientStops = _gradients;
			_linearBrush.StartPoint = _start;
			_linearBrush.EndPoint = _stop;
			_rect.Fill = _linearBrush;
			// Sizing the rectangle to the result makes the relative brush span the whole bitmap,
			// one gradient pixel per result pixel.
			_rect.Width = result.Width;
			_rect.Height = result.Height;
			// Invalidate follows Render so the rendered rectangle takes effect in the bitmap whose
			// Pixels Apply reads.
			_gradient.Bitmap.Render(_rect, null);
			_gradient.Bitmap.Invalidate();
		}

		/// <summary>
		/// Writes into result in place, reading bitmap for the source color and alpha, result for
		/// the overlay pixel it replaces, and _gradient for the glow color.
		/// </summary>
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] source = bitmap.Pixels;
			int[] destination = result.Pixels;
			int[] glow = _gradient.Pixels;
			int count = destination.Length;

			// For example, Amount 1.0 gives 256, the full screened color, and Amount 0.5 gives
			// 128, an even mix with the source.
			int brightness = (int)(Amount * 256);

			double mode = Mode;
			int colorSaturation = (int)(Saturation * 256);
			colorSaturation -= 256;

			for (int i = 0; i < count; ++i)
			{
				// Progress is reported every 2048 pixels as a percentage of the pixel count.
				if (progressCallback != null && (i % 2048) == 0) { progressCallback(UserInterface, i * 100 / count, null); }
				int sourcePixel = source[i];
				// Pixels are packed ARGB integers; shifting and casting to byte isolates one 8-bit
				// channel.
				int sourceAlpha = (byte)(sourcePixel >> 24);
				int sourceRed = (byte)(sourcePixel >> 16);
				int sourceGreen = (byte)(sourcePixel >> 8);
				int sourceBlue = (byte)(sourcePixel);

				int sr = sourceRed;
				int sg = sourceGreen;
				int sb = sourceBlue;
				// The overlay value is read from result before this iteration overwrites the same
				// index.
				int destinationPixel = destination[i];

				int fr = (byte)(destinationPixel >> 16);
				int fg = (byte)(destinationPixel >> 8);
				int fb = (byte)(destinationPixel);

				int glowPixel = glow[i];
				int gr = (byte)(glowPixel >> 16);
				int gg = (byte)(glowPixel >> 8);
				int gb = (byte)(glowPixel);

				// Brightens each overlay channel by the gradient channel and clamps the result to
				// 255. For example, f=128 and g=128 gives 16384/127 = 129, and f=200 and g=100
				// gives 20000/55 = 363, which is clamped to 255. f=255 skips the division by zero
				// and stays 255, and g=0 gives 0.
				if (fr < 255) { fr = gr * fr / (255 - fr); }
				if (fr > 255) { fr = 255; }
				if (fg < 255) { fg = gg * fg / (255 - fg); }
				if (fg > 255) { fg = 255; }
				if (fb < 255) { fb = gb * fb / (255 - fb); }
				if (fb > 255) { fb = 255; }

				// Screens the source over the brightened overlay, with *0x8081 >> 23 standing in
				// for division by 255. For example, s=100 and f=100 gives 155*155 = 24025, which
				// becomes 94, so the result is 161. The largest product, 255*255*0x8081 =
				// 2,139,127,425, still fits in an int only because f was clamped to 255 above.
				fr = 255 - (((255 - sourceRed) * (255 - fr) * 0x8081) >> 23);
				fg = 255 - (((255 - sourceGreen) * (255 - fg) * 0x8081) >> 23);
				fb = 255 - (((255 - sourceBlue) * (255 - fb) * 0x8081) >> 23);

				// Mixes the screened color with the original source by brightness. For example,
				// brightness 128 with f=161 and s=100 gives 80+50 = 130.
				fr = (fr * brightness >> 8) + (sr * (256 - brightness) >> 8);
				fg = (fg * brightness >> 8) + (sg * (256 - brightness) >> 8);
				fb = (fb * brightness >> 8) + (sb * (256 - brightness) >> 8);

				// Alpha is taken from the source pixel, so the overlay never changes transparency.
				destination[i] = (sourceAlpha << 24) | (fr << 16) | (fg << 8) | fb;
			}
			// A final report of 100 is sent, since the loop's reports stop below 100 percent.
			if (progressCallback != null) { progressCallback(UserInterface, 100, null); }
			return result;
		}
	}

}
