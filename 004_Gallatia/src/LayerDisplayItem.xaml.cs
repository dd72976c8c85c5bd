/*
 * A user control with an empty grid and no behavior beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Gallatia
{
    public partial class LayerDisplayItem : UserControl
    {
        public LayerDisplayItem()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
