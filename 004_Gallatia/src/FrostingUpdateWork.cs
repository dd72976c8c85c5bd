/*
 * Declares a DeferredUpdateWork subtype that adds nothing beyond its empty constructor.
 */
namespace Gallatia
{
  public class FrostingUpdateWork : DeferredUpdateWork
  {
    public FrostingUpdateWork()
    { }
  }
}
