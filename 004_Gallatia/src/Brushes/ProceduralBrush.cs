/*
 * Base of the brushes that draw a stroke piece by piece on the image's working picture.
 * StartStroke keeps the first point; each Stroke(x, y, time) hands the move from the last point,
 * its length and its time to the brush's own Stroke between BeginDraw and EndDraw.
 */
using System;
using System.Windows.Media;
using Gallatia.Imaging.Silverlight;

namespace Gallatia.Brushes
{
    public abstract class ProceduralBrush
    {
        protected double _prevX;
        protected double _prevY;
        protected ImageData _image;
        protected SilverlightBitmap _surface;

        public abstract Color Color { get; set; }

        public virtual void SetImage(ImageData image)
        {
            _image = image;
        }

        public virtual void StartStroke(double x, double y)
        {
            _prevX = x;
            _prevY = y;
        }

        public void Stroke(double x, double y, double timeMsec)
        {
            double dx = x - _prevX;
            double dy = y - _prevY;

            _surface = _image.BeginDraw();
            Stroke(x, y, dx, dy, timeMsec, Math.Sqrt(dx * dx + dy * dy));
            _image.EndDraw();

            _prevX = x;
            _prevY = y;
        }

        public abstract void Stroke(double x, double y, double dx, double dy, double timeMsec, double distance);

        public virtual void EndStroke(double x, double y)
        {
        }
    }
}
