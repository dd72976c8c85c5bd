/*
 * Lists the brush face shapes; Radial is the only one.
 */
namespace Gallatia.Brushes
{
  public enum BrushFaceType
  {
    Radial
  }
}
