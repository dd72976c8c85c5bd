/*
 * Contract for brushes whose paint color can be read and set.
 */
using System.Windows.Media;

namespace Gallatia.Brushes
{
  public interface IColorBrush
  {
    Color Color { get; set; }
  }
}
