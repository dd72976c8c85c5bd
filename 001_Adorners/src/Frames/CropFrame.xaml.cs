/*
 * A frame that shows the adorner's size divided by the zoom level in two text blocks; both
 * SizeChanged and SetZoom refresh the text.
 */
using System;
using System.Windows.Controls;

namespace Adorners.Frames
{
	public partial class CropFrame : Grid, IAdornerFrame
	{
		public CropFrame()
		{
			InitializeComponent();
		}

		#region IAdornerFrame Members
		public void Attached()
		{		}

		public void Detached()
		{		}

		private double _width;
		private double _height;
		public void SizeChanged(double newWidth, double newHeight)
		{
			_width = newWidth;
			_height = newHeight;
			UpdateText();
		}

		private void UpdateText()
		{
			// For example, 301 by 200 at zoom 2 gives 150.5 and 100; Math.Round rounds halves to
			// even, so the text reads 150 x 100.
			string sizeText = String.Format("{0} x {1}", (int)Math.Round(_width / _zoom), (int)Math.Round(_height / _zoom));
			textSize1.Text = sizeText;
			textSize2.Text = sizeText;
		}
		#endregion

		private double _zoom = 1;
		public void SetZoom(double newZoomLevel)
		{
			_zoom = newZoomLevel;
			UpdateText();
		}
	}
}
