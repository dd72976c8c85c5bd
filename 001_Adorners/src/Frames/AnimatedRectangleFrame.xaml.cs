/*
 * Implements the adorner frame contract as a Grid that runs its animDashes animation only between
 * Attached and Detached, while size and zoom changes are accepted and ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Adorners.Frames
{
    public partial class AnimatedRectangleFrame : Grid,IAdornerFrame
    {        
        public AnimatedRectangleFrame()
        {
            InitializeComponent();      
        }

        public void SizeChanged(double newWidth, double newHeight)
        {
           
        }

        public void Attached()
        {
            animDashes.Begin();
        }

        public void Detached()
        {
            // Stopping here keeps the animation from running once the frame is detached.
            animDashes.Stop();
        }

        public void SetZoom(double newZoomLevel)
        {
           
        }
    }
}
