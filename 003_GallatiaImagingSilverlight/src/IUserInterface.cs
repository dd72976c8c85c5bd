/*
 * Contract between a filter's dialog and its host: the host calls the methods, and the dialog
 * reports its outcome through Result and changed property values through UpdateProperty.
 */
using System.Windows;

namespace Gallatia.Imaging
{
	public delegate void ResultHandler(IUserInterface sender, ResultType result, bool uiDismissed);
	public delegate void UpdatePropertyHandler(IUserInterface sender, string dotNetPropertyName, object newValue);

	// A filter's dialog.
	public interface IUserInterface
	{
		IFilter Filter { get; }
		FrameworkElement Element { get; }

		event ResultHandler Result;
		event UpdatePropertyHandler UpdateProperty;

		void Displayed();
		// The host changed a property; refresh its editor.
		void PropertyUpdated(string dotNetPropertyName);
		void ProgressChanged(float percentCompleted);
		void ClickCancel();
	}
}
