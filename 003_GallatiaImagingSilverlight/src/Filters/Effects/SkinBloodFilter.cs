/*
 * Tints the image toward red by blending each pixel toward a colour made from its luminance and a
 * cached noise texture. Init builds the texture, and Apply rebuilds it only when the image size
 * changes.
 */
using System;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Filters.Creations;

namespace Gallatia.Imaging.Silverlight.Filters.Effects
{
	public class SkinBloodFilter : SilverlightFilter
	{
		private int _width;
		private int _height;
		private byte[] _texture;

		public override bool MustReportProgress
		{
			get { return true; }
		}

		public override string Name
		{
			get { return "Blood Skin"; }
		}

		public override string Info
		{
			get { return "Covers the image with a blood-red skin"; }
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}

		[DoubleProperty(Name = "Amount", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0.8, Info = "", DisplayFormat = "0.00")]
		public double Amount { get; set; }

		// Makes the blotchy skin texture (Perlin noise) for an image of this size.
		public void Init(int width, int height)
		{
			_width = width;
			_height = height;
			_texture = new byte[width * height];
			// Noise coordinates run from 0 to 8 across the longer side, so the blotch scale
			// follows the image size.
			float d = 8f / Math.Max(width, height);
			int i = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					_texture[i++] = (byte)Noise3Fast.NoiseFast2D(x * d, y * d, 5);
				}
			}
		}

		// The luminance L tinted by the texture t, from pink skin (L, L/2, L/2) to dark blood (L/2, 0, 0), mixed in by Amount.
		public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int h = bitmap.Height;
			if (_texture == null || _width != w || _height != h)
				Init(w, h);

			int amount = (int)(Amount * 256);
			for (int i = 0; i < src.Length; i++)
			{
				// Progress is reported every 65536 pixels; a true return stops with the rest of
				// the result unwritten.
				if (progressCallback != null && i % 65536 == 0 && progressCallback(UserInterface, 100f * i / src.Length, null))
					return result;

				int c = src[i];
				int r = (byte)(c >> 16), g = (byte)(c >> 8), b = (byte)c;
				int l = (r * 6966 + g * 23436 + b * 2366) >> 15;
				int t = _texture[i];
				int gb = l * (255 - t) >> 9;
				// Amount is a fixed-point factor where 256 means 1. With l 200 and t 128 the red
				// target is 150, and a red of 200 at Amount 0.8 (204) moves to 160.
				r += ((l * (512 - t) >> 9) - r) * amount >> 8;
				g += (gb - g) * amount >> 8;
				b += (gb - b) * amount >> 8;
				dst[i] = (c & unchecked((int)0xff000000)) | r << 16 | g << 8 | b;
			}
			if (progressCallback != null)
				progressCallback(UserInterface, 100, null);
			return result;
		}
	}
}
