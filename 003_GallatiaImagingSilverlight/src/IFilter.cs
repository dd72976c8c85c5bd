using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging
{
	public interface IFilter
	{
		string Name { get; }
		string Info { get; }
		bool MustReportProgress { get; }
		bool ChangesImageDimensions { get; }
		// null: no dialog, the filter is applied at once
		IUserInterface UserInterface { get; }
		IList<FilterProperty> Properties { get; }

		object GetProperty(string dotNetPropertyName);
		void SetProperty(string dotNetPropertyName, object value);
		// Returns a new bitmap, or null when cancelled.
		BitmapBase Apply(BitmapBase bitmap, ProgressHandler progressCallback);
	}
}
