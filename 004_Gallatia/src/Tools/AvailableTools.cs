/*
 * Holds one shared brush tool and one shared selection brush tool for the app.
 */
namespace Gallatia.Tools
{
  public static class AvailableTools
  {
    public static BrushTool Brush = new BrushTool();
    public static SelectionBrushTool SelectionBrush = new SelectionBrushTool();
  }
}
