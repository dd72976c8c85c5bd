/*
 * Declares the shared enums and the progress-reporting contract: status and report states, the
 * tool and selection kinds, and IStatusReport. Through IStatusReport a long task pushes its state,
 * message and percent progress to a reporter, and it hears a parameterless cancel request through
 * CancellRequested.
 */
namespace Gallatia
{
    public enum StatusType
    {
        InProgress,
        Error,
        Closed
    }

    public interface IStatusReport
    {
        event CancellRequestedHandler CancellRequested;

        void SetState(ReportState state);
        void SetMessage(string message);
        void SetProgress(double percent);
    }

    public delegate void CancellRequestedHandler();

    public enum ReportState
    {
        Loading,
        Completed,
        Error,
        Undefined
    }

  public enum ToolType
  {
    None,
    Brush,
    Pencil,
    LineCurve,
    Text,
    Eraser,
    SelectionBrush,
    SelectionRectangle,
    SelectionEllipse,
    SelectionPolygon,
    SelectionCurvedPolygon,
    SelectionFreeForm,
    MagicWand,
    ModifyPixels,
    ModifySelection,
    Pan,
    Fill,
    GradientLightFill,
    CloneStamp,
    Recolor,
    ColorPicker
  }

  public enum SelectionType
  {
    None,
    Geometry,
    OpacityMask
  }
}
