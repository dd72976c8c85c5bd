/*
 * Base for filters that show a FrameworkElement over the image instead of rewriting pixels.
 * Subclasses build the element in CreateControl, and Apply always throws; StartPreview in
 * SilverlightFilter skips these filters.
 */
using System;
using System.Windows;
using Gallatia.Imaging.Filters;

namespace Gallatia.Imaging.Silverlight.Filters
{
	public abstract class ControlOverlayFilter : SilverlightFilter
	{
		protected FrameworkElement _control;

		protected abstract FrameworkElement CreateControl();

		public FrameworkElement Control
		{
			get
			{
				// The control is created on first access, at most once per filter, and the same
				// instance is returned after that.
				if (_control == null)
					_control = CreateControl();
				return _control;
			}
		}

		public override Gallatia.Imaging.Core.BitmapBase Apply(Gallatia.Imaging.Core.BitmapBase bitmap, Gallatia.Imaging.Core.BitmapBase result, Gallatia.Imaging.Core.ProgressHandler progressCallback)
		{
			throw new InvalidOperationException("Control overlay filters do not support the apply command");
		}

		public override bool ChangesImageDimensions
		{
			get { return false; }
		}
	}

}
