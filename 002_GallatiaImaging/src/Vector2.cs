/*
 * An immutable value that holds a vector parameter's two points; BaseFilter builds one from a
 * VectorPropertyAttribute to serve as that parameter's default.
 */
namespace Gallatia.Imaging
{
    // Start and stop point of a linear gradient, normalized.
    public struct Vector2
    {
        /// <summary>
        /// Calling this() zeroes every field first, which older C# requires in a struct constructor
        /// before it may call auto-property setters.
        /// </summary>
        public Vector2(double x1, double y1, double x2, double y2)
            : this()
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public double X1 { get; private set; }
        public double Y1 { get; private set; }
        public double X2 { get; private set; }
        public double Y2 { get; private set; }
    }
}
