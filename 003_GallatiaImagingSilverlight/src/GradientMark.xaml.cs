/*
 * A gradient stop's handle under the gradient bar: a swatch hanging on a rope whose tip marks the
 * offset. Dragging it down stretches the rope; Delete removes it and then raises DeleteCompleted.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Gallatia.Imaging.Silverlight
{
    public partial class GradientMark : UserControl
    {
        private const double ROPE_LENGTH = 6;

        public event EventHandler DeleteCompleted;

        private Color _color;
        private bool _isSelected;

        public GradientMark()
        {
            InitializeComponent();
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                rectColor.Fill = new SolidColorBrush(value);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                rectColor.StrokeThickness = value ? 3 : 1;
            }
        }

        public void SetRopeLengthExtension(int pixels)
        {
            rectRope.Height = ROPE_LENGTH + pixels;
            Canvas.SetTop(rectColor, ROPE_LENGTH + pixels);
        }

        public void ResetRopeLengthExtension()
        {
            SetRopeLengthExtension(0);
        }

        // A ghost while it is dragged in to be added.
        public void PreviewAdd(bool preview)
        {
            Opacity = preview ? 0.5 : 1;
        }

        public void Delete()
        {
            Opacity = 0;
            if (DeleteCompleted != null)
                DeleteCompleted(this, EventArgs.Empty);
        }

        public void Shake()
        {
            storyShake.Begin();
        }
    }
}
