/*
 * A frame that sizes a clip rectangle to the adorner on each SizeChanged; its attach, detach and
 * zoom hooks do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Adorners.Frames
{
	public partial class GlassFrame : UserControl, IAdornerFrame
	{
		/// <summary>
		/// The origin stays at (6, 6); only the width and height follow the adorner.
		/// </summary>
		private Rect _borderClipRect = new Rect(6, 6, 0, 0);
		
		public GlassFrame()
		{
			InitializeComponent();
		}

		#region IAdornerFrame Members

		public void SizeChanged(double newWidth, double newHeight)
		{
			_borderClipRect.Width = newWidth;
			_borderClipRect.Height = newHeight;
			borderClip.Rect = _borderClipRect;
		}

		public void Attached()
		{
			
		}

		public void Detached()
		{
			
		}

		public void SetZoom(double newZoomLevel)
		{
		}

		#endregion
	}
}
