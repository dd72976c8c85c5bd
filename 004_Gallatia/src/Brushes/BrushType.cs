/*
 * Lists the brush styles a painter can pick, plus a NotSet member.
 */
namespace Gallatia.Brushes
{
  public enum BrushType
  {
    Eraser,
    Sketch,
    AdvancedFur,
    BasicFurball,
    Rainbow,
    OldPen,
    Squares,
    TwistedSquares,
    Paint,
    NotSet
  }
}
