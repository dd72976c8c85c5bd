/*
 * Undo history entry holding a title (default Operation), a bitmap and its approximate byte size.
 */
using System.Windows;
using System.Windows.Printing;

namespace Gallatia
{
    public class HistoryItem
    {
        public string Title = "Operation";
        public Imaging.Silverlight.SilverlightBitmap Image;
        public int ApproximateSizeBytes;
    }
}
