/*
 * A frame whose interface members all do nothing, so it ignores size, zoom, attach and detach.
 */
using System.Windows.Controls;

namespace Adorners.Frames
{
	public partial class PointFrame : Grid, IAdornerFrame
	{
		public PointFrame()
		{
			InitializeComponent();
		}

		#region IAdornerFrame Members

		public void Attached()
		{
			
		}

		public void Detached()
		{
			
		}

		public void SetZoom(double newZoomLevel)
		{
			
		}

		public void SizeChanged(double newWidth, double newHeight)
		{
			
		}

		#endregion
	}
}
