using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Adorners
{
    /// <summary>
    /// Something to be adorned, can be anything, as long as it fits into a grid.
    ///  
    /// 
    /// </summary>
    public interface IAdornedObject
    {
        double Angle { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double ObjectWidth { get; set; }
        double ObjectHeight { get; set; }
    }
}
