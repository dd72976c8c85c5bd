/*
 * Base for the filters in this namespace. It adds a property panel built on demand and an in-place
 * preview on an Image. StartPreview runs the filter synchronously on a copy of the image's
 * WriteableBitmap, swaps the result in and remembers the original; StopPreview swaps the original
 * back, so both calls must be paired on the same Image.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Gallatia.Imaging.Core;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Filters;

namespace Gallatia.Imaging.Silverlight.Filters
{
	public abstract class SilverlightFilter : BaseFilter, IFilterPreview
	{
		public static bool IsWindowsPhone;
		public bool HasUiThreadStepNotEncouraged;

		public SilverlightFilter()
			: base(null)
		{
			SetPropertyStorageAndInitValues(this);
		}
		public SilverlightFilter(object propertyStorage)
			: base(propertyStorage)
		{
		}

		public virtual void UiThreadPreprocess(Gallatia.Imaging.Silverlight.SilverlightBitmap bitmap, Gallatia.Imaging.Silverlight.SilverlightBitmap result)
		{
		}

		public override IUserInterface UserInterface
		{
			get
			{
				// On Windows Phone no panel is built. Elsewhere a FilterUI is made only for
				// filters that have properties, built once and then cached.
				if (IsWindowsPhone)
					return null;

				if (_ui != null)
					return _ui;

				var props = Properties;
				if (props == null || props.Count == 0)
					return null;
				else
				{
					_ui = new FilterUI();
					_ui.Populate(this);
					return _ui;
				}
			}
		}
		private FilterUI _ui;

		// Shows the filter's result for the image's picture in it; a control overlay filter has none.
		public void StartPreview(Image previewImage)
		{
			// Any earlier preview is cleared first, so repeated calls do not stack previews.
			StopPreview(previewImage);
			WriteableBitmap source = previewImage.Source as WriteableBitmap;
			if (source == null || this is ControlOverlayFilter)
				return;
			// The input is a copy, so the filter never writes into the bitmap being shown.
			SilverlightBitmap bitmap = new SilverlightBitmap(new WriteableBitmap(source));
			SilverlightBitmap result = new SilverlightBitmap(source.PixelWidth, source.PixelHeight);
			UiThreadPreprocess(bitmap, result);
			// The progress callback always returns false, so the run is never cancelled. A null
			// result leaves the image unchanged.
			SilverlightBitmap preview = Apply(bitmap, result, (sender, percent, data) => false) as SilverlightBitmap;
			if (preview == null)
				return;
			_previewSource = source;
			_preview = preview.Bitmap;
			previewImage.Source = _preview;
		}

		public void StopPreview(Image previewImage)
		{
			// The original is restored only if the image still shows this filter's preview, so a
			// source set meanwhile by other code is kept.
			if (_preview != null && previewImage.Source == _preview)
				previewImage.Source = _previewSource;
			_preview = null;
			_previewSource = null;
		}
		private WriteableBitmap _previewSource;
		private WriteableBitmap _preview;

	}
}
