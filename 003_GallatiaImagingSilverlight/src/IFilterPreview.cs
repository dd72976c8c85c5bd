using System.Windows.Controls;

namespace Gallatia.Imaging
{
	// A filter that previews itself on the host's preview image while its dialog is open.
	public interface IFilterPreview
	{
		void StartPreview(Image previewImage);
		void StopPreview(Image previewImage);
	}
}
