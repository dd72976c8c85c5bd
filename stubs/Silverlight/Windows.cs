// Stand-in for Silverlight: System.Windows (element tree, layout offsets, events, application), no rendering.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return X + "," + Y; }
    }

    public struct Size
    {
        /// <summary>
        /// Negative width or height is stored as given here, whereas Silverlight's Size rejects
        /// negative dimensions with an ArgumentException.
        /// </summary>
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// No check is made on the size, so negative width or height is accepted here.
        /// Silverlight's Rect throws an ArgumentException for them. Empty depends on this, since it
        /// is built from negative infinities.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x; Y = y; Width = width; Height = height;
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool IsEmpty { get { return Width < 0; } }
        public static Rect Empty { get { return new Rect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity); } }

        public void Union(Rect rect)
        {
            if (IsEmpty) { this = rect; return; }
            if (rect.IsEmpty) return;
            double l = Math.Min(Left, rect.Left), t = Math.Min(Top, rect.Top);
            double r = Math.Max(Right, rect.Right), b = Math.Max(Bottom, rect.Bottom);
            this = new Rect(l, t, r - l, b - t);
        }

        public void Intersect(Rect rect)
        {
            double l = Math.Max(Left, rect.Left), t = Math.Max(Top, rect.Top);
            double r = Math.Min(Right, rect.Right), b = Math.Min(Bottom, rect.Bottom);
            this = r < l || b < t ? Empty : new Rect(l, t, r - l, b - t);
        }

        public static bool operator ==(Rect a, Rect b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object o) { return o is Rect && (Rect)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode(); }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; private set; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public class RoutedEvent
    {
        internal RoutedEvent(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception e) { ErrorException = e; }
        public Exception ErrorException { get; private set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Only the new size is carried, while Silverlight's SizeChangedEventArgs also reports
        /// PreviousSize.
        /// </summary>
        internal SizeChangedEventArgs(Size size) { NewSize = size; }
        public Size NewSize { get; private set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class DependencyObject
    {
        private Dictionary<string, object> _attached;

        public Dispatcher Dispatcher { get { return Dispatcher.Ui; } }
        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        internal T GetAttached<T>(string name, T defaultValue)
        {
            object value;
            return _attached != null && _attached.TryGetValue(name, out value) ? (T)value : defaultValue;
        }

        internal void SetAttached(string name, object value)
        {
            if (_attached == null)
                _attached = new Dictionary<string, object>();
            _attached[name] = value;
        }
    }

    public class TriggerAction : DependencyObject { internal virtual void Invoke(FrameworkElement element) { } }
    public class TriggerBase : DependencyObject { }
    public class TriggerActionCollection : PresentationFrameworkCollection<TriggerAction> { }
    public class TriggerCollection : PresentationFrameworkCollection<TriggerBase> { }

    [Markup.ContentProperty("Actions")]
    public class EventTrigger : TriggerBase
    {
        private readonly TriggerActionCollection _actions = new TriggerActionCollection();
        public RoutedEvent RoutedEvent { get; set; }
        public TriggerActionCollection Actions { get { return _actions; } }
    }

    public sealed class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
    }

    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        public object this[object key]
        {
            get { object v; return _items.TryGetValue(key, out v) ? v : null; }
            set { _items[key] = value; }
        }
        public void Add(object key, object value) { _items.Add(key, value); }
        public bool Contains(object key) { return _items.ContainsKey(key); }
        public int Count { get { return _items.Count; } }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class UIElement : DependencyObject
    {
        private Transform _renderTransform;

        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get { return _renderTransform; } set { _renderTransform = value; } }
        public Point RenderTransformOrigin { get; set; }
        public Geometry Clip { get; set; }
        public Brush OpacityMask { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal UIElement VisualParent { get; set; }
        internal bool IsLoaded { get; set; }

        internal virtual IEnumerable<UIElement> VisualChildren { get { yield break; } }

        /// <summary>
        /// Capture always succeeds here and silently takes it from any element that held it.
        /// Silverlight's CaptureMouse can return false, for example when another element already
        /// has capture.
        /// </summary>
        public bool CaptureMouse()
        {
            PluginHost.Captured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (PluginHost.Captured == this)
                PluginHost.Captured = null;
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Matrix m = ToRoot();
            if (visual != null)
                m = Matrix.Multiply(m, visual.ToRoot().Inverted());
            return new MatrixTransform(m);
        }

        // The matrix from this element's coordinates to its parent's.
        internal virtual Matrix ToParent()
        {
            Point offset = VisualParent != null ? VisualParent.OffsetOf(this) : new Point();
            Matrix m = Matrix.Translation(offset.X, offset.Y);
            if (_renderTransform != null)
            {
                var fe = this as FrameworkElement;
                double ox = fe != null ? RenderTransformOrigin.X * fe.ActualWidth : 0;
                double oy = fe != null ? RenderTransformOrigin.Y * fe.ActualHeight : 0;
                m = Matrix.Multiply(Matrix.Multiply(Matrix.Multiply(Matrix.Translation(-ox, -oy), _renderTransform.Value), Matrix.Translation(ox, oy)), m);
            }
            return m;
        }

        internal Matrix ToRoot()
        {
            Matrix m = ToParent();
            for (UIElement p = VisualParent; p != null; p = p.VisualParent)
                m = Matrix.Multiply(m, p.ToParent());
            return m;
        }

        internal virtual Point OffsetOf(UIElement child) { return new Point(); }

        internal void AddVisualChild(UIElement child)
        {
            if (child == null)
                return;
            if (child.VisualParent != null && child.VisualParent != this)
                throw new InvalidOperationException("Element is already the child of another element.");
            child.VisualParent = this;
            if (IsLoaded)
                child.OnLoadedTree();
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || child.VisualParent != this)
                return;
            child.VisualParent = null;
            child.OnUnloadedTree();
        }

        internal void OnLoadedTree()
        {
            if (IsLoaded)
                return;
            IsLoaded = true;
            var fe = this as FrameworkElement;
            if (fe != null)
                fe.RaiseLoaded();
            foreach (var child in new List<UIElement>(VisualChildren))
                child.OnLoadedTree();
            if (fe != null)
                fe.UpdateLayoutTree();
        }

        private void OnUnloadedTree()
        {
            IsLoaded = false;
            foreach (var child in VisualChildren)
                child.OnUnloadedTree();
        }

        internal bool RaiseMouse(string name, MouseEventArgs e)
        {
            var handler = name == "MouseEnter" ? MouseEnter : name == "MouseLeave" ? MouseLeave : MouseMove;
            if (handler != null)
                handler(this, e);
            return false;
        }

        internal bool RaiseMouseButton(bool down, MouseButtonEventArgs e)
        {
            OnMouseButton(down, e);
            var handler = down ? MouseLeftButtonDown : MouseLeftButtonUp;
            if (handler != null && !e.Handled)
                handler(this, e);
            return e.Handled;
        }

        internal virtual void OnMouseButton(bool down, MouseButtonEventArgs e) { }

        internal bool RaiseKey(KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
            return e.Handled;
        }

        internal void RaiseFocus(bool got)
        {
            var handler = got ? GotFocus : LostFocus;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private double _width = double.NaN;
        private double _height = double.NaN;
        private ResourceDictionary _resources;
        private TriggerCollection _triggers;
        private Size _reportedSize;
        internal Dictionary<string, object> NameScope;
        internal Size? HostSize;

        public double Width { get { return _width; } set { _width = value; SizeMayHaveChanged(); } }
        public double Height { get { return _height; } set { _height = value; SizeMayHaveChanged(); } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public string Name { get; set; }
        public object Tag { get; set; }
        public Cursor Cursor { get; set; }
        public Style Style { get; set; }
        public DependencyObject Parent { get { return VisualParent; } }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public TriggerCollection Triggers { get { return _triggers ?? (_triggers = new TriggerCollection()); } }

        public double ActualWidth { get { return Actual(true); } }
        public double ActualHeight { get { return Actual(false); } }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        /// <summary>
        /// No content is measured: an element without its own Width/Height, without a host size and
        /// without Stretch alignment on that axis reports 0, where Silverlight would size it from
        /// its content. For example, a Center-aligned child of a 200-wide parent with no Width
        /// gives ActualWidth 0, but the same child with Stretch and margins 10/10 gives 180.
        /// </summary>
        private double Actual(bool horizontal)
        {
            double own = horizontal ? _width : _height;
            if (!double.IsNaN(own))
                return own;
            if (HostSize.HasValue)
                return horizontal ? HostSize.Value.Width : HostSize.Value.Height;
            var parent = VisualParent as FrameworkElement;
            if (parent == null)
                return 0;
            if ((horizontal ? (int)HorizontalAlignment : (int)VerticalAlignment) != 3)
                return 0;
            double slot = parent.SlotSize(this, horizontal);
            return Math.Max(0, slot - (horizontal ? Margin.Left + Margin.Right : Margin.Top + Margin.Bottom));
        }

        // The size the parent gives a child along one axis.
        internal virtual double SlotSize(FrameworkElement child, bool horizontal)
        {
            return horizontal ? ActualWidth : ActualHeight;
        }

        internal virtual Point SlotOrigin(FrameworkElement child) { return new Point(); }

        internal override Point OffsetOf(UIElement child)
        {
            var fe = child as FrameworkElement;
            if (fe == null)
                return new Point();
            Point origin = SlotOrigin(fe);
            double slotW = SlotSize(fe, true), slotH = SlotSize(fe, false);
            return new Point(origin.X + Align((int)fe.HorizontalAlignment, slotW, fe.ActualWidth, fe.Margin.Left, fe.Margin.Right),
                             origin.Y + Align((int)fe.VerticalAlignment, slotH, fe.ActualHeight, fe.Margin.Top, fe.Margin.Bottom));
        }

        private static double Align(int alignment, double slot, double size, double before, double after)
        {
            if (alignment == 1)
                return before + (slot - before - after - size) / 2;
            if (alignment == 2)
                return slot - after - size;
            return before;
        }

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return FindInTree(this, name);
        }

        private static object FindInTree(UIElement element, string name)
        {
            var fe = element as FrameworkElement;
            if (fe != null && fe.Name == name)
                return fe;
            foreach (var child in element.VisualChildren)
            {
                object found = FindInTree(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
            if (_triggers == null)
                return;
            foreach (var trigger in _triggers)
            {
                var et = trigger as EventTrigger;
                if (et != null && et.RoutedEvent != null && et.RoutedEvent.Name.EndsWith("Loaded"))
                    foreach (var action in et.Actions)
                        action.Invoke(this);
            }
        }

        /// <summary>
        /// SizeChanged and LayoutUpdated fire synchronously inside the Width or Height setter once
        /// the element is loaded. Silverlight raises them later, after its asynchronous layout
        /// pass.
        /// </summary>
        internal void SizeMayHaveChanged()
        {
            if (IsLoaded)
                UpdateLayoutTree();
        }

        // Raises SizeChanged wherever the computed size moved, then LayoutUpdated.
        internal void UpdateLayoutTree()
        {
            var changed = new List<FrameworkElement>();
            CollectChanges(this, changed);
            foreach (var fe in changed)
                if (fe.SizeChanged != null)
                    fe.SizeChanged(fe, new SizeChangedEventArgs(fe._reportedSize));
            RaiseLayoutUpdated(this);
        }

        private static void CollectChanges(UIElement element, List<FrameworkElement> changed)
        {
            var fe = element as FrameworkElement;
            if (fe != null)
            {
                var size = new Size(fe.ActualWidth, fe.ActualHeight);
                if (size.Width != fe._reportedSize.Width || size.Height != fe._reportedSize.Height)
                {
                    fe._reportedSize = size;
                    changed.Add(fe);
                }
            }
            foreach (var child in element.VisualChildren)
                CollectChanges(child, changed);
        }

        private static void RaiseLayoutUpdated(UIElement element)
        {
            var fe = element as FrameworkElement;
            if (fe != null && fe.LayoutUpdated != null)
                fe.LayoutUpdated(fe, EventArgs.Empty);
            foreach (var child in new List<UIElement>(element.VisualChildren))
                RaiseLayoutUpdated(child);
        }
    }

    public class Application
    {
        private static readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private UIElement _rootVisual;

        public Application() { Current = this; }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event StartupEventHandler Startup;

        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                _rootVisual = value;
                PluginHost.Root = value as FrameworkElement;
                value.OnLoadedTree();
            }
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (var stream = OpenComponent(resourceLocator))
                Markup.XamlReader.LoadInto(component, stream);
        }

        // "/Assembly;component/path" names a resource embedded in that assembly; a plain relative path names a file of the package.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream stream = OpenComponent(uriResource);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        /// <summary>
        /// A path without ";component/" is not read from a package here. It is looked up as the
        /// embedded resource "AssemblyName;component/path" in each loaded non-dynamic assembly in
        /// turn, and the first match wins.
        /// </summary>
        private static Stream OpenComponent(Uri uri)
        {
            string text = uri.OriginalString.TrimStart('/');
            int split = text.IndexOf(";component/", StringComparison.Ordinal);
            if (split < 0)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ";component/" + text);
                    if (stream != null)
                        return stream;
                }
                return null;
            }
            string name = text.Substring(0, split);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (!assembly.IsDynamic && assembly.GetName().Name == name)
                    return assembly.GetManifestResourceStream(text);
            return Assembly.Load(name).GetManifestResourceStream(text);
        }
    }

    public class StartupEventArgs : EventArgs { }
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>
        /// Nothing is shown and nothing waits for the user: the text goes to the console and OK is
        /// returned, even for OKCancel, where Silverlight's modal dialog could give Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine(string.IsNullOrEmpty(caption) ? messageBoxText : caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
