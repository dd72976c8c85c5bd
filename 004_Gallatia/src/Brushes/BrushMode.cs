/*
 * Lists the painting modes a mode brush can use: solid, highlights or rainbow.
 */
namespace Gallatia.Brushes
{
  public enum BrushMode
  {
    Solid,
    Highlights,
    Rainbow
  }
}
