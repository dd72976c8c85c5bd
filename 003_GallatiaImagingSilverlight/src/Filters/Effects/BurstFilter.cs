/*
 * Draws short fading strokes outward from Center, each in the colour of its start pixel.
 * SetImageSize makes _strokes, and they are kept while the image size is unchanged, so repeat runs
 * on one size repeat the pattern. Apply draws the first Density share of the strokes over a copy
 * of the source.
 */
using System;
using System.Windows;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class BurstFilter : SilverlightFilter
	{
		private int _width;
		private int _height;
		// Per stroke: start x, start y (0..1) and a length factor.
		private float[] _strokes;

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Furry"; }
		}

		public override string Info
		{
			get { return "Grows fur out of the image, away from a point"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[PositionProperty(Name = "center", DisplayOrder = 0, X = 0.5, Y = 0.5, Info = "")]
		public Point Center { get; set; }

		[DoubleProperty(Name = "Length", DisplayOrder = 1, Min = 0, Max = 0.2, DefaultValue = 0.03, Info = "", DisplayFormat = "0.000")]
		public double Length { get; set; }

		[DoubleProperty(Name = "Density", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0.5, Info = "", DisplayFormat = "0.00")]
		public double Density { get; set; }

		// Lays out the strokes for an image of this size: one per 4 pixels at full Density.
		public void SetImageSize(int width, int height)
		{
			_width = width;
			_height = height;
			var random = new Random();
			// Three floats per stroke; a new Random gives a new layout whenever the size changes.
			_strokes = new float[width * height / 4 * 3];
			for (int i = 0; i < _strokes.Length; i++)
			{
				_strokes[i] = (float)random.NextDouble();
			}
		}

		// Each stroke leaves its start pixel's color along the ray from the center, fading to its tip.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			if (_strokes == null || _width != w || _height != h)
				SetImageSize(w, h);
			// Strokes blend over the copied source and over earlier strokes, so draw order shows
			// where strokes overlap.
			Array.Copy(src, dst, src.Length);

			double cx = Center.X * w, cy = Center.Y * h;
			double length = Length * Math.Max(w, h);
			int count = (int)(_strokes.Length / 3 * Density);
			for (int k = 0; k < count; k++)
			{
				if (progressCallback != null && k % 4096 == 0 && progressCallback(UserInterface, 100 * k / count, null))
					return result;

				int x = (int)(_strokes[3 * k] * w), y = (int)(_strokes[3 * k + 1] * h);
				double dx = x - cx, dy = y - cy;
				double r = Math.Sqrt(dx * dx + dy * dy);
				if (r == 0)
					continue;
				dx /= r;
				dy /= r;
				int color = src[y * w + x];
				// Length is a share of the longer side, times 0.5..1.5. A 400 x 300 image with
				// Length 0.03 gives 12 px, so strokes run 6 to 18 px.
				double len = length * (0.5 + _strokes[3 * k + 2]);
				for (int t = 1; t < len; t++)
				{
					int px = (int)(x + dx * t), py = (int)(y + dy * t);
					if (px < 0 || py < 0 || px >= w || py >= h)
						break;
					int i = py * w + px;
					// Weight falls linearly from just under 256 beside the start pixel to 0 at
					// len; the stroke stops at the image border.
					dst[i] = Blend(color, dst[i], (uint)(256 * (1 - t / len)));
				}
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);
			return result;
		}

		// c over d with weight a (0..256), all channels.
		private static int Blend(int c, int d, uint a)
		{
			uint uc = (uint)c, ud = (uint)d;
			// Red and blue share one word in 0x00ff00ff lanes, as do alpha and green after
			// shifting down 8. Since 255 * 256 fits a 16-bit lane, lanes never spill into each
			// other.
			uint rb = ((uc & 0xff00ff) * a + (ud & 0xff00ff) * (256 - a)) >> 8 & 0xff00ff;
			uint ag = ((uc >> 8 & 0xff00ff) * a + (ud >> 8 & 0xff00ff) * (256 - a)) & 0xff00ff00;
			return (int)(ag | rb);
		}

		public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
		{
			// On a single-colour image every stroke carries that same colour, so the plain fill
			// stands for the result.
			DrawingHelper.Fill(result, (int)color);
			return result;
		}
	}
}
