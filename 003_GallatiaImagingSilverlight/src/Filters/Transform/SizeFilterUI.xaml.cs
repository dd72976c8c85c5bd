/*
 * Size dialog for the size filters. Displayed loads the filter's Width and Height into the size
 * control. OK writes the edited values back and then raises Result with OK, and both cancel paths
 * raise Result with Cancel. Without editsSize the control is hidden, and OK only confirms.
 */
using System.Windows;
using System.Windows.Controls;

namespace Gallatia.Imaging.Silverlight.Filters.Transform
{
	// OK/Cancel dialog of a SizeBaseFilter; with editsSize it edits the filter's Width and Height.
	public partial class SizeFilterUI : UserControl, IUserInterface
	{
		private SizeBaseFilter _filter;
		private bool _editsSize;

		public event ResultHandler Result;
		public event UpdatePropertyHandler UpdateProperty;

		public SizeFilterUI(SizeBaseFilter filter, bool editsSize)
		{
			InitializeComponent();
			_filter = filter;
			_editsSize = editsSize;
			textTitle.Text = filter.Name;
			if (!editsSize)
				ctlSelectSize.Visibility = Visibility.Collapsed;
		}

		public IFilter Filter
		{
			get { return _filter; }
		}

		public FrameworkElement Element
		{
			get { return this; }
		}

		// The host presets the size before showing the dialog.
		public void Displayed()
		{
			// OK reads the control's values, which fall back to the ones given here, so Displayed
			// must run before OK when the size is edited.
			if (_editsSize)
				ctlSelectSize.Init(_filter.Width, _filter.Height);
		}

		public void PropertyUpdated(string dotNetPropertyName)
		{
		}

		public void ProgressChanged(float percentCompleted)
		{
		}

		public void ClickCancel()
		{
			if (Result != null)
				Result(this, ResultType.Cancel, true);
		}

		/// <summary>
		/// The size is stored on the filter before Result fires, so handlers already see the new
		/// Width and Height.
		/// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (_editsSize)
			{
				_filter.Width = ctlSelectSize.SelectedWidth;
				_filter.Height = ctlSelectSize.SelectedHeight;
			}
			if (Result != null)
				Result(this, ResultType.OK, true);
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			ClickCancel();
		}
	}
}
