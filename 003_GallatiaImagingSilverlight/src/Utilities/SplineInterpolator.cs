namespace Gallatia.Imaging.Silverlight.Utilities
{
    /// <summary>
    /// A natural cubic spline through tone-curve points; flat beyond the first and last point.
    /// </summary>
    public class SplineInterpolator
    {
        private float[] _x;
        private float[] _y;
        private double[] _y2;

        /// <summary>
        /// xy holds x0, y0, x1, y1, ... with x ascending.
        /// </summary>
        public void SetPoints(float[] xy)
        {
            int n = xy.Length / 2;
            _x = new float[n];
            _y = new float[n];
            _y2 = new double[n];
            for (int i = 0; i < n; i++)
            {
                _x[i] = xy[2 * i];
                _y[i] = xy[2 * i + 1];
            }
            // Second derivatives by the tridiagonal sweep, zero at both ends.
            double[] u = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double sig = (_x[i] - _x[i - 1]) / (double)(_x[i + 1] - _x[i - 1]);
                double p = sig * _y2[i - 1] + 2;
                _y2[i] = (sig - 1) / p;
                u[i] = (_y[i + 1] - _y[i]) / (double)(_x[i + 1] - _x[i]) - (_y[i] - _y[i - 1]) / (double)(_x[i] - _x[i - 1]);
                u[i] = (6 * u[i] / (_x[i + 1] - _x[i - 1]) - sig * u[i - 1]) / p;
            }
            for (int i = n - 2; i > 0; i--)
            {
                _y2[i] = _y2[i] * _y2[i + 1] + u[i];
            }
        }

        public double Interpolate(double x)
        {
            int n = _x.Length;
            if (x <= _x[0])
            {
                return _y[0];
            }
            if (x >= _x[n - 1])
            {
                return _y[n - 1];
            }
            int k = 1;
            while (_x[k] < x)
            {
                k++;
            }
            double h = _x[k] - _x[k - 1];
            double a = (_x[k] - x) / h;
            double b = 1 - a;
            return a * _y[k - 1] + b * _y[k] + ((a * a * a - a) * _y2[k - 1] + (b * b * b - b) * _y2[k]) * h * h / 6;
        }
    }
}
