/*
 * Contract for brushes with a hardness stored as a byte, so from 0 to 255.
 */
namespace Gallatia.Brushes
{
  public interface IHardnessBrush
  {
    byte Hardness { get; set; }
  }
}
