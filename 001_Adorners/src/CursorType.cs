using System.Windows;
namespace Adorners
{
    /// <summary>
    /// Describes which cursor image to display on the ICursor object
    /// </summary>
    public enum CursorType
    {
        None,
        Default,
        SystemArrow,
        SystemEraser,
        SystemHand,
        SystemIBeam,
        SystemSizeNS,
        SystemSizeWE,
        SystemStylus,
        SystemWait,
        Size,
        Rotate,
        Move,
        Brush,
        SelectionBrush,
        Crosshair,
        MarkerSelect,
    }
    
}
