namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	// A filter whose result is Width x Height, shown with an OK/Cancel dialog that may edit the size.
	public abstract class SizeBaseFilter : SilverlightFilter
	{
		private bool _editsSize;
		private SizeFilterUI _ui;

		protected SizeBaseFilter(bool editsSize)
		{
			_editsSize = editsSize;
		}

		public int Width { get; set; }
		public int Height { get; set; }

		public override bool ChangesImageDimensions
		{
			get { return true; }
		}

		public override IUserInterface UserInterface
		{
			get
			{
				if (_ui == null)
					_ui = new SizeFilterUI(this, _editsSize);
				return _ui;
			}
		}

		public override BitmapBase Apply(BitmapBase bitmap, ProgressHandler progressCallback)
		{
			return Apply(bitmap, (BitmapBase)bitmap.Create(Width, Height), progressCallback);
		}

		// Copies bitmap into result with its top left corner at (left, top), clipped to result.
		protected static void Place(BitmapBase bitmap, BitmapBase result, int left, int top)
		{
			int[] src = bitmap.Pixels;
			int[] dst = result.Pixels;
			int w = bitmap.Width;
			int rw = result.Width;
			for (int y = 0; y < result.Height; y++)
			{
				int sy = y - top;
				if (sy < 0 || sy >= bitmap.Height)
					continue;
				for (int x = 0; x < rw; x++)
				{
					int sx = x - left;
					if (sx >= 0 && sx < w)
						dst[y * rw + x] = src[sy * w + sx];
				}
			}
		}
	}
}
