/*
 * Lets a WPF element placed on a Canvas be moved, sized and rotated through plain properties. The
 * constructor puts a fresh RotateTransform on the element, pivoting at its center. Angle goes to
 * that transform, X and Y to the Canvas.Left and Canvas.Top attached values, and the size
 * properties to Width and Height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Adorners
{
	public class AdornedObject : IAdornedObject
	{
		public AdornedObject(FrameworkElement element, double angle) : this(element)
		{
			Angle = angle;
		}

		public AdornedObject(FrameworkElement element, double x, double y, double angle) : this(element)
		{
			X = x;
			Y = y;
			Angle = angle;
		}

		public AdornedObject(FrameworkElement element)
		{
			_adornedElement = element;
			// The pivot is given in relative units, so (0.5, 0.5) keeps rotation about the
			// element's center whatever its size. Any RenderTransform the element already had is
			// replaced by this rotation.
			_adornedElement.RenderTransformOrigin = new Point(0.5, 0.5);
			_rotate = new RotateTransform();
			_adornedElement.RenderTransform = _rotate;
		}

		private RotateTransform _rotate;
		private FrameworkElement _adornedElement;

		public double Angle
		{
			get { return _rotate.Angle; }
			set { _rotate.Angle = value; }
		}

		public double X
		{
			get { return Canvas.GetLeft(_adornedElement); }
			set { Canvas.SetLeft(_adornedElement, value); }
		}

		public double Y
		{
			get { return Canvas.GetTop(_adornedElement); }
			set { Canvas.SetTop(_adornedElement, value); }
		}

		public double ObjectWidth
		{
			get { return _adornedElement.Width; }
			set { _adornedElement.Width = value; }
		}

		public double ObjectHeight
		{
			get { return _adornedElement.Height; }
			set { _adornedElement.Height = value; }
		}
	}
}
