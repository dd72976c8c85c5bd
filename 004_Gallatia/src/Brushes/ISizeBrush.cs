/*
 * Contract for brushes with an adjustable size held as a double.
 */
namespace Gallatia.Brushes
{
  public interface ISizeBrush
  {
    double Size { get; set; }
  }
}
