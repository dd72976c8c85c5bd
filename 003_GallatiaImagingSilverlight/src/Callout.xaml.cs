/*
 * Drives an on-image caption control: a text box drawn over a backing rectangle and a glyph text
 * block, all painted from three shared brushes, so changing a brush's Color repaints every element
 * that uses it. Focus on the text box switches it between an editing look and a display look, and
 * EndTextEdit is raised when editing ends. The CalloutStyle setter picks a shape from the masked
 * part of the style value, then flips the glyph through speechScale according to the corner flag.
 * CompositeColor pairs a colour with its colour-wheel coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Gallatia.Imaging.Core;

namespace Gallatia.Imaging.Silverlight
{
	public partial class Callout : UserControl
	{
		public Callout()
		{
			// Required to initialize variables
			this.InitializeComponent();

			// Both handlers are attached here; LostFocus is the only place EndTextEdit is raised.
			this.CaptionBox.GotFocus += CaptionBox_GotFocus;
			this.CaptionBox.LostFocus += CaptionBox_LostFocus;

			// The brushes are assigned once and never replaced. The Color setters below change the
			// brushes themselves, which is why colour changes show without reassigning Fill or
			// Stroke.
			this.rectBack.Fill = this._fill;
			this.rectBack.Stroke = this._border;

			// Keeps the text box's foreground from the markup so editing can show it, while the
			// display look uses _fore.
			_savedFore = this.CaptionBox.Foreground;
			this.CaptionBox.Foreground = this._fore;

			// Glyph callouts use the fill brush as their text colour, so BackgroundColor recolours
			// them too.
			this.textSaleStar.Foreground = this._fill;
			this.textSpeech.Foreground = this._fill;
		}

		private void CaptionBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// While focused, the box takes clicks, shows its original foreground and is fully
			// opaque, whatever TextOpacity is.
			this.CaptionBox.IsHitTestVisible = true;
			this.CaptionBox.Foreground = this._savedFore;
			this.CaptionBox.Opacity = 1;
		}

		private void CaptionBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Leaving focus restores the display look. Opacity comes from _textOpacity, not the
			// current Opacity, because editing forced it to 1.
			this.CaptionBox.IsHitTestVisible = false;
			this.CaptionBox.Foreground = this._fore;
			this.CaptionBox.Opacity = _textOpacity;
			if (EndTextEdit != null)
				EndTextEdit();
		}

		public TextBox GetTextBox()
		{
			return this.CaptionBox;
		}

		public Color BackgroundColor
		{
			get
			{
				// The style setter makes a seal's fill transparent, so a seal's visible background
				// colour lives in the border brush.
				if (this._style == CalloutStyle.Seal)
					return this._border.Color;
				else
					return this._fill.Color;
			}
			set
			{
				if (this._style == CalloutStyle.Seal)
					this._border.Color = value;
				else
					this._fill.Color = value;
			}
		}
		public void EnterEditMode()
		{
			// Clears the foreground brush until ExitEditMode puts _fore back.
			this.CaptionBox.Foreground = null;
		}

		public void ExitEditMode()
		{
			this.CaptionBox.Foreground = this._fore;
		}

		public Color ForegroundColor
		{
			get
			{
				return this._fore.Color;
			}
			set
			{
				this._fore.Color = value;

			}
		}

		/// <summary>
		/// The getter reads only the rectangle; the setter keeps the rectangle and both glyph
		/// blocks at the same opacity.
		/// </summary>
		public double FillOpacity
		{
			get
			{
				return this.rectBack.Opacity;
			}
			set
			{
				this.rectBack.Opacity = value;
				this.textSpeech.Opacity = value;
				this.textSaleStar.Opacity = value;
			}
		}

		public double TextOpacity
		{
			get
			{
				return this.CaptionBox.Opacity;
			}
			set
			{
				// _textOpacity keeps the value so that a later LostFocus can restore it after
				// editing.
				this.CaptionBox.Opacity = value;
				this._textOpacity = value;
			}
		}

		public CalloutStyle CalloutStyle
		{
			get
			{
				return this._style;
			}
			set
			{
				// Assigning the current style again does nothing, so no shape settings are
				// reapplied.
				if (this._style == value)
					return;

				// Everything is hidden first, and each case shows only its own element. If an
				// unknown style throws, _style is already stored and all three elements are
				// collapsed.
				this._style = value;
				this.textSaleStar.Visibility = Visibility.Collapsed;
				this.textSpeech.Visibility = Visibility.Collapsed;
				this.rectBack.Visibility = Visibility.Collapsed;

				// Only the bits in StyleMask choose the shape; corner flags are read separately
				// below. Each case ends by jumping to PlainText, whose break leaves the switch.
				switch (this._style & CalloutStyle.StyleMask)
				{
					case CalloutStyle.PlainText:

						break;

					case CalloutStyle.Rectangle:

						this.rectBack.RadiusX = 0;
						this.rectBack.RadiusY = 0;
						this.rectBack.StrokeThickness = 0;
						this.rectBack.Visibility = Visibility.Visible;
						goto case CalloutStyle.PlainText;

					case CalloutStyle.RoundedRectangle:

						this.rectBack.RadiusX = 20;
						this.rectBack.RadiusY = 20;
						this.rectBack.StrokeThickness = 6;
						this.rectBack.Visibility = Visibility.Visible;
						goto case CalloutStyle.PlainText;

					case CalloutStyle.Seal:

						// A seal draws a 20-unit border around a fully transparent fill, so only
						// the border shows.
						this.rectBack.RadiusX = 20;
						this.rectBack.RadiusY = 20;
						this.rectBack.StrokeThickness = 20;
						this._fill.Color = Color.FromArgb(0, 255, 255, 255);
						this.rectBack.Visibility = Visibility.Visible;
						goto case CalloutStyle.PlainText;

					case CalloutStyle.SaleStar:

						this.textSaleStar.Visibility = Visibility.Visible;
						goto case CalloutStyle.PlainText;

					case CalloutStyle.Speech:

						// Bottom-corner variants move the render origin that the scaling below
						// pivots on. For example, a BottomRight speech style gets origin (0.5,
						// 0.42) and then ScaleY 2.
						if ((this._style & CalloutStyle.BottomRight) != 0 || (this._style & CalloutStyle.BottomLeft) != 0)
							this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.42);
						else
							this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.472);

						// The shape is this character in the text block's font; the other glyph
						// cases differ only in character and origin.
						this.textSpeech.Text = "(";
						this.textSpeech.Visibility = Visibility.Visible;

						goto case CalloutStyle.PlainText;

					case CalloutStyle.SpeechThought:

						if ((this._style & CalloutStyle.BottomRight) != 0 || (this._style & CalloutStyle.BottomLeft) != 0)
							this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.42);
						else
							this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.472);

						this.textSpeech.Text = "[";
						this.textSpeech.Visibility = Visibility.Visible;

						goto case CalloutStyle.PlainText;

					case CalloutStyle.SpeechFuzzy:

						// Fuzzy speech uses a lower origin, 0.35, for bottom corners.
						if ((this._style & CalloutStyle.BottomRight) != 0 || (this._style & CalloutStyle.BottomLeft) != 0)
							this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.35);
						else
							this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.472);

						this.textSpeech.Text = "{";
						this.textSpeech.Visibility = Visibility.Visible;

						goto case CalloutStyle.PlainText;


					case CalloutStyle.SpeechAnnounce:

						// Announce and Oval use a fixed origin whatever the corner.
						this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.42);
						this.textSpeech.Text = "*";
						this.textSpeech.Visibility = Visibility.Visible;

						goto case CalloutStyle.PlainText;


					case CalloutStyle.Oval:

						this.textSpeech.RenderTransformOrigin = new Point(0.5, 0.5);
						this.textSpeech.Text = "n";
						this.textSpeech.Visibility = Visibility.Visible;

						goto case CalloutStyle.PlainText;

					default: throw new ArgumentException("Unknown callout style: " + this._style);
				}

				// Corner flags are tested in this order, so BottomRight wins if several are set;
				// with none set, speechScale keeps its earlier values. A negative ScaleX mirrors
				// left-right, a negative ScaleY flips upward, and each case doubles the height.
				if ((this._style & CalloutStyle.BottomRight) != 0)
				{
					speechScale.ScaleX = 1;
					speechScale.ScaleY = 2;
				}
				else if ((this._style & CalloutStyle.BottomLeft) != 0)
				{
					this.speechScale.ScaleX = -1;
					this.speechScale.ScaleY = 2;
				}
				else if ((this._style & CalloutStyle.TopLeft) != 0)
				{
					this.speechScale.ScaleX = -1;
					this.speechScale.ScaleY = -2;
				}
				else if ((this._style & CalloutStyle.TopRight) != 0)
				{
					this.speechScale.ScaleX = 1;
					this.speechScale.ScaleY = -2;
				}

			}
		}

		public delegate void ActionHandler();
		/// <summary>
		/// Raised with no arguments from CaptionBox_LostFocus each time the text box loses focus.
		/// </summary>
		public event ActionHandler EndTextEdit;

		private SolidColorBrush _border = new SolidColorBrush(Colors.Black);
		private SolidColorBrush _fill = new SolidColorBrush(Colors.White);
		private SolidColorBrush _fore = new SolidColorBrush(Colors.Black);
		/// <summary>
		/// Caption opacity outside editing; it is set through TextOpacity.
		/// </summary>
		private double _textOpacity = 1.0;

		private Brush _savedFore;

		private CalloutStyle _style;
	}

	/// <summary>
	/// A colour together with the integer wheel position X, Y and the fine position FineX, FineY
	/// that place it on a colour wheel.
	/// </summary>
	public class CompositeColor
	{
		public Color Color;
		public int X;
		public int Y;
		public int FineX;
		public int FineY;

		/// <summary>
		/// White, black and gray come with fixed coordinates; any other colour gets its coordinates
		/// from SetColor.
		/// </summary>
		public static CompositeColor GetWhite()
		{
			return new CompositeColor(System.Windows.Media.Colors.White, 145, 145, 0, 0);
		}
		public static CompositeColor GetBlack()
		{
			return new CompositeColor(System.Windows.Media.Colors.Black, 145, 145, 290, 20);
		}
		public static CompositeColor GetGray()
		{
			return new CompositeColor(System.Windows.Media.Colors.Gray, 145, 145, 145, 0);
		}
		public static CompositeColor GetColor(Color color)
		{
			// The zero coordinates are overwritten at once by SetColor.
			CompositeColor cc = new CompositeColor(color, 0, 0, 0, 0);
			cc.SetColor(color);
			return cc;
		}
		public CompositeColor(Color color, int x, int y, int fineX, int fineY)
		{
			this.Color = color;
			this.X = x;
			this.Y = y;
			this.FineX = fineX;
			this.FineY = fineY;
		}
		public void SetColor(Color color)
		{
			// Stores the colour and recomputes all four coordinates from its R, G and B channels;
			// alpha is not used.
			Color = color;

			Utilities.ColorHelper.GetWheelCoordinatesFromColor(color.R, color.G, color.B,
				out X, out Y, out FineX, out FineY);
		}
	}

}
