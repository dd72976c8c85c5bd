using System.Windows;

namespace Gallatia.Imaging
{
	public delegate void GenericResultHandler(IGenericUserInterface sender, ResultType result, bool uiDismissed);

	// A dialog not tied to a filter.
	public interface IGenericUserInterface
	{
		event GenericResultHandler Result;
		FrameworkElement Element { get; }
		void ClickCancel();
	}
}
