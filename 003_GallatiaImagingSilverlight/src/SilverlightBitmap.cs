using System;
using System.Windows.Media.Imaging;

namespace Gallatia.Imaging.Silverlight
{
	// A bitmap over a WriteableBitmap (premultiplied pixels) or over plain pixels.
	// Pixels work on any thread; Bitmap only on the UI thread.
	public class SilverlightBitmap : BitmapBase
	{
		private WriteableBitmap _bitmap;
		private int[] _pixels;
		private int _width;
		private int _height;

		public SilverlightBitmap(int width, int height)
		{
			_width = width;
			_height = height;
			_pixels = new int[width * height];
		}

		public SilverlightBitmap(WriteableBitmap bitmap)
		{
			_bitmap = bitmap;
			_width = bitmap.PixelWidth;
			_height = bitmap.PixelHeight;
			_pixels = bitmap.Pixels;
		}

		// Made on first use from the pixels, which then live in it.
		public WriteableBitmap Bitmap
		{
			get
			{
				if (_bitmap == null)
				{
					_bitmap = new WriteableBitmap(_width, _height);
					Array.Copy(_pixels, _bitmap.Pixels, _pixels.Length);
					_pixels = _bitmap.Pixels;
				}
				return _bitmap;
			}
		}

		public override int Width
		{
			get { return _width; }
		}

		public override int Height
		{
			get { return _height; }
		}

		public override int[] Pixels
		{
			get { return _pixels; }
		}

		public override IBitmap Create(int width, int height)
		{
			return new SilverlightBitmap(width, height);
		}

		// A copy of the pixels without a WriteableBitmap (usable off the UI thread).
		public BitmapBase CloneDataOnly()
		{
			return (BitmapBase)Clone();
		}
	}
}
