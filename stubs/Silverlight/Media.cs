// Stand-in for Silverlight: System.Windows.Media, .Shapes and .Media.Animation (plain objects; Storyboards only keep their state).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows
{
    // Silverlight's collections of a given item type; the hooks let owners follow their children.
    public class PresentationFrameworkCollection<T> : Collection<T>
    {
        internal Action<T> Added;
        internal Action<T> Removed;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Added != null) Added(item);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            if (Removed != null) Removed(old);
            if (Added != null) Added(item);
        }

        protected override void RemoveItem(int index)
        {
            T old = this[index];
            base.RemoveItem(index);
            if (Removed != null) Removed(old);
        }

        protected override void ClearItems()
        {
            var old = new List<T>(this);
            base.ClearItems();
            if (Removed != null)
                foreach (var item in old) Removed(item);
        }
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum PenLineCap { Flat, Square, Round, Triangle }
    public enum FillRule { EvenOdd, Nonzero }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    // A 2D affine matrix in row-vector form, as Silverlight's transforms compose.
    internal struct Matrix
    {
        public double M11, M12, M21, M22, OffsetX, OffsetY;

        public static Matrix Identity { get { return new Matrix { M11 = 1, M22 = 1 }; } }

        public static Matrix Translation(double x, double y) { return new Matrix { M11 = 1, M22 = 1, OffsetX = x, OffsetY = y }; }

        // a, then b
        public static Matrix Multiply(Matrix a, Matrix b)
        {
            return new Matrix
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21,
                M12 = a.M11 * b.M12 + a.M12 * b.M22,
                M21 = a.M21 * b.M11 + a.M22 * b.M21,
                M22 = a.M21 * b.M12 + a.M22 * b.M22,
                OffsetX = a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX,
                OffsetY = a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY
            };
        }

        public Matrix Inverted()
        {
            double det = M11 * M22 - M12 * M21;
            return new Matrix
            {
                M11 = M22 / det, M12 = -M12 / det, M21 = -M21 / det, M22 = M11 / det,
                OffsetX = (M21 * OffsetY - M22 * OffsetX) / det,
                OffsetY = (M12 * OffsetX - M11 * OffsetY) / det
            };
        }

        public Point Transform(Point p)
        {
            return new Point(p.X * M11 + p.Y * M21 + OffsetX, p.X * M12 + p.Y * M22 + OffsetY);
        }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        internal abstract Matrix Value { get; }
        public GeneralTransform Inverse { get { return new MatrixTransform(Value.Inverted()); } }
        public Point Transform(Point point) { return Value.Transform(point); }
    }

    public abstract class Transform : GeneralTransform { }

    /// <summary>
    /// This MatrixTransform is internal and takes its matrix only through the constructor, unlike
    /// Silverlight's public MatrixTransform, whose Matrix property can be set.
    /// </summary>
    internal sealed class MatrixTransform : Transform
    {
        private readonly Matrix _matrix;
        public MatrixTransform(Matrix matrix) { _matrix = matrix; }
        internal override Matrix Value { get { return _matrix; } }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        internal override Matrix Value { get { return Matrix.Translation(X, Y); } }
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        internal override Matrix Value
        {
            get
            {
                double rad = Angle * Math.PI / 180, cos = Math.Cos(rad), sin = Math.Sin(rad);
                var rotate = new Matrix { M11 = cos, M12 = sin, M21 = -sin, M22 = cos };
                return Matrix.Multiply(Matrix.Multiply(Matrix.Translation(-CenterX, -CenterY), rotate), Matrix.Translation(CenterX, CenterY));
            }
        }
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        internal override Matrix Value
        {
            get
            {
                var scale = new Matrix { M11 = ScaleX, M22 = ScaleY };
                return Matrix.Multiply(Matrix.Multiply(Matrix.Translation(-CenterX, -CenterY), scale), Matrix.Translation(CenterX, CenterY));
            }
        }
    }

    public sealed class TransformCollection : PresentationFrameworkCollection<Transform> { }

    [Markup.ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        private readonly TransformCollection _children = new TransformCollection();
        public TransformCollection Children { get { return _children; } }

        internal override Matrix Value
        {
            get
            {
                Matrix m = Matrix.Identity;
                foreach (var t in _children)
                    m = Matrix.Multiply(m, t.Value);
                return m;
            }
        }
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : PresentationFrameworkCollection<GradientStop> { }

    [Markup.ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new Point(1, 1);
    }

    public abstract class ImageSource : DependencyObject { }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Fill;
    }

    public sealed class PointCollection : PresentationFrameworkCollection<Point> { }
    public sealed class DoubleCollection : PresentationFrameworkCollection<double> { }

    public abstract class Geometry : DependencyObject
    {
        public abstract Rect Bounds { get; }
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
        public override Rect Bounds { get { return Rect; } }
    }

    public sealed class GeometryCollection : PresentationFrameworkCollection<Geometry> { }

    [Markup.ContentProperty("Children")]
    public sealed class GeometryGroup : Geometry
    {
        private readonly GeometryCollection _children = new GeometryCollection();
        public GeometryCollection Children { get { return _children; } }
        public FillRule FillRule { get; set; }

        public override Rect Bounds
        {
            get
            {
                Rect r = Rect.Empty;
                foreach (var g in _children)
                    r.Union(g.Bounds);
                return r;
            }
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
        public double StrokeDashOffset { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
        public PenLineCap StrokeDashCap { get; set; }
        public PenLineCap StrokeEndLineCap { get; set; }
        public Stretch Stretch { get; set; }
    }

    public sealed class Rectangle : Shape
    {
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public sealed class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public sealed class Polyline : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }

    public sealed class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever { get { return new RepeatBehavior { IsForever = true }; } }
        /// <summary>
        /// Only Forever can be built here, and the default value simply has IsForever false.
        /// Silverlight's RepeatBehavior can also carry an iteration count or a duration.
        /// </summary>
        public bool IsForever { get; private set; }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
    }

    public sealed class TimelineCollection : PresentationFrameworkCollection<Timeline> { }

    public sealed class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    // Keeps whether it runs; the stand-in draws nothing, so animated values are not stepped.
    [Markup.ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private readonly TimelineCollection _children = new TimelineCollection();
        public TimelineCollection Children { get { return _children; } }
        internal bool IsRunning { get; private set; }

        public static void SetTargetName(Timeline element, string name) { element.SetAttached("Storyboard.TargetName", name); }
        public static string GetTargetName(Timeline element) { return element.GetAttached<string>("Storyboard.TargetName", null); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetAttached("Storyboard.TargetProperty", path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return element.GetAttached<PropertyPath>("Storyboard.TargetProperty", null); }

        /// <summary>
        /// Begin only sets IsRunning. It does not resolve Storyboard.TargetName or TargetProperty,
        /// so a storyboard whose target cannot be found raises no error here, unlike Silverlight,
        /// which throws when Begin cannot resolve a target.
        /// </summary>
        public void Begin() { IsRunning = true; }
        public void Stop() { IsRunning = false; }
    }

    public sealed class BeginStoryboard : TriggerAction
    {
        public Storyboard Storyboard { get; set; }
        internal override void Invoke(FrameworkElement element)
        {
            if (Storyboard != null)
                Storyboard.Begin();
        }
    }
}
