/*
 * Empty base class that only gives deferred update items a common type.
 */
using System.Windows;
using System.Windows.Printing;

namespace Gallatia
{
    public class DeferredUpdateWork
    {
        public DeferredUpdateWork()
        {
        }
    }
}
