/*
 * Holds one pending change of the painting colour.
 */
using System.Windows.Media;

namespace Gallatia
{
    public class ColorChangeWork : DeferredUpdateWork
    {
        public Color NewColor;
    }
}
