using Gallatia.Imaging.Core;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Filters;

namespace Gallatia.Imaging.Silverlight.Filters
{
	public abstract class SilverlightFilter : BaseFilter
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

	}
}
