using System.Windows;
namespace Adorners
{
    /// <summary>
    /// Displays the cursor related to the mouse position.
    /// Some types would be set to none if you don't need it to display mouse position or size.
    /// </summary>
    public interface ICursor
    {
        void Show(CursorType type);
        void SetSize(double width, double height);
        void SetPos(double x, double y);
        void SetAngle(double angleDegrees);
        double Zoom { get; set; }
    }
}
