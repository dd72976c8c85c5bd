/*
 * A radio button that frames an image thumbnail, so only one frame in a group is checked at a
 * time. Its close button appears only while the mouse is over the frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Gallatia
{
	public partial class FileThumbnailFrame : RadioButton
	{
        public FileThumbnailFrame()
		{
			// Required to initialize variables
			InitializeComponent();

            // Anchors the close button's tooltip to the whole grid rather than to the small
            // button.
            System.Windows.Controls.ToolTipService.SetPlacementTarget(btnClose, rootGrid);
		}

        private void rootGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnClose.Visibility = Visibility.Visible;
        }

        private void rootGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnClose.Visibility = Visibility.Collapsed;
        }
    }
}
