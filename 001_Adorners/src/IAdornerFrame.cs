using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Adorners
{
    /// <summary>
    /// Once you've created an Adorner frame, attach it to an Adorner object.
    /// </summary>
    public interface IAdornerFrame
    {
        void Attached();
        void Detached();
        void SetZoom(double newZoomLevel);
        void SizeChanged(double newWidth, double newHeight);
    }
}
