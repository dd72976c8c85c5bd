/*
 * Defines what an editing tool implements: it is told when it is selected along with a cursor, is
 * given the image to work on, receives mouse events in both frame and image coordinates, and is
 * told when the color changes.
 */
using System.Windows;
using System.Windows.Media;
using Adorners;

namespace Gallatia.Tools
{
  public interface ITool
  {
    void Selected(ICursor cursor);
    void SetImage(ImageData image);
    void MouseEnter(Point posRelativeToFrame, Point posRelativeToImage);
    void MouseMove(Point posRelativeToFrame, Point posRelativeToImage);
    void MouseLeave(Point posRelativeToFrame, Point posRelativeToImage);
    void MouseLeftButtonDown(Point posRelativeToFrame, Point posRelativeToImage);
    void MouseLeftButtonUp(Point posRelativeToFrame, Point posRelativeToImage);
    void ColorChanged(Color newColor);
  }
}
