/*
 * Number helpers for the controls.
 */
namespace Gallatia.Controls
{
    internal static class NumericExtensions
    {
        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }
    }
}
