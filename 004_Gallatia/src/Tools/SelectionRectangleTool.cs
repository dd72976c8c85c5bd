/*
 * Declares a class with no members and no base type.
 */
namespace Gallatia.Tools
{
    public class SelectionRectangleTool
    {

    }
}
