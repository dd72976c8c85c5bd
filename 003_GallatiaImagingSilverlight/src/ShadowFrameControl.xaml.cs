/*
 * A Grid subclass whose constructor loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Gallatia.Imaging.Silverlight {
    public partial class ShadowFrameControl : Grid {
        public ShadowFrameControl() {
            InitializeComponent();
        }
    }
}
