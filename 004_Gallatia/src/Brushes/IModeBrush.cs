/*
 * Contract for brushes that can switch between the BrushMode values.
 */
namespace Gallatia.Brushes
{
  public interface IModeBrush
  {
    BrushMode Mode { get; set; }
  }
}
