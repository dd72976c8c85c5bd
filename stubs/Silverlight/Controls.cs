// Stand-in for Silverlight: System.Windows.Controls and .Controls.Primitives (plain objects, simple layout offsets, events as Silverlight raises them).
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class Control : FrameworkElement
    {
        /// <summary>
        /// This is a plain flag here: setting it raises no IsEnabledChanged and does not pass down
        /// the tree, whereas in Silverlight a disabled parent disables its children.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }

        /// <summary>
        /// This always returns true and ignores IsEnabled, unlike Silverlight, which returns false
        /// when the control cannot take focus.
        /// </summary>
        public bool Focus()
        {
            PluginHost.SetFocus(this);
            return true;
        }
    }

    [Markup.ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                RemoveVisualChild(_content as UIElement);
                _content = value;
                AddVisualChild(_content as UIElement);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (_content is UIElement) yield return (UIElement)_content; }
        }
    }

    [Markup.ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        protected UIElement Content
        {
            get { return _content; }
            set
            {
                RemoveVisualChild(_content);
                _content = value;
                AddVisualChild(_content);
            }
        }

        internal UIElement ContentElement { get { return _content; } set { Content = value; } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (_content != null) yield return _content; }
        }
    }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement> { }

    [Markup.ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children = new UIElementCollection();

        protected Panel()
        {
            _children.Added = AddVisualChild;
            _children.Removed = RemoveVisualChild;
        }

        public UIElementCollection Children { get { return _children; } }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren { get { return _children; } }
    }

    public class Canvas : Panel
    {
        public static double GetLeft(UIElement element) { return element.GetAttached("Canvas.Left", 0.0); }
        public static void SetLeft(UIElement element, double length) { element.SetAttached("Canvas.Left", length); }
        public static double GetTop(UIElement element) { return element.GetAttached("Canvas.Top", 0.0); }
        public static void SetTop(UIElement element, double length) { element.SetAttached("Canvas.Top", length); }
        public static int GetZIndex(UIElement element) { return element.GetAttached("Canvas.ZIndex", 0); }
        public static void SetZIndex(UIElement element, int value) { element.SetAttached("Canvas.ZIndex", value); }

        internal override double SlotSize(FrameworkElement child, bool horizontal) { return 0; }

        internal override Point OffsetOf(UIElement child)
        {
            var fe = child as FrameworkElement;
            var margin = fe != null ? fe.Margin : new Thickness();
            return new Point(GetLeft(child) + margin.Left, GetTop(child) + margin.Top);
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }

        internal override double SlotSize(FrameworkElement child, bool horizontal)
        {
            return horizontal == (Orientation == Orientation.Horizontal) ? 0 : base.SlotSize(child, horizontal);
        }

        internal override Point SlotOrigin(FrameworkElement child)
        {
            double pos = 0;
            foreach (var sibling in Children)
            {
                if (sibling == child)
                    break;
                var fe = sibling as FrameworkElement;
                if (fe == null || fe.Visibility == Visibility.Collapsed)
                    continue;
                pos += Orientation == Orientation.Horizontal ? fe.ActualWidth + fe.Margin.Left + fe.Margin.Right
                                                            : fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom;
            }
            return Orientation == Orientation.Horizontal ? new Point(pos, 0) : new Point(0, pos);
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();

        public static int GetRow(FrameworkElement element) { return element.GetAttached("Grid.Row", 0); }
        public static void SetRow(FrameworkElement element, int value) { element.SetAttached("Grid.Row", value); }
        public static int GetColumn(FrameworkElement element) { return element.GetAttached("Grid.Column", 0); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetAttached("Grid.Column", value); }
        public static int GetRowSpan(FrameworkElement element) { return element.GetAttached("Grid.RowSpan", 1); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetAttached("Grid.RowSpan", value); }
        public static int GetColumnSpan(FrameworkElement element) { return element.GetAttached("Grid.ColumnSpan", 1); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetAttached("Grid.ColumnSpan", value); }

        // Pixel tracks keep their size, Auto tracks get none, star tracks share the rest.
        private double[] Tracks(bool horizontal)
        {
            var lengths = new List<GridLength>();
            if (horizontal)
                foreach (var c in ColumnDefinitions) lengths.Add(c.Width);
            else
                foreach (var r in RowDefinitions) lengths.Add(r.Height);
            if (lengths.Count == 0)
                lengths.Add(new GridLength(1, GridUnitType.Star));
            double total = horizontal ? ActualWidth : ActualHeight, fixedSum = 0, stars = 0;
            foreach (var l in lengths)
            {
                if (l.GridUnitType == GridUnitType.Pixel) fixedSum += l.Value;
                if (l.IsStar) stars += l.Value;
            }
            var sizes = new double[lengths.Count];
            for (int i = 0; i < sizes.Length; i++)
            {
                var l = lengths[i];
                // Auto tracks get zero size in this stub, unlike Silverlight, which sizes them to
                // their content.
                sizes[i] = l.GridUnitType == GridUnitType.Pixel ? l.Value : l.IsStar ? Math.Max(0, total - fixedSum) * l.Value / stars : 0;
            }
            return sizes;
        }

        private void Cell(FrameworkElement child, bool horizontal, out double start, out double size)
        {
            double[] tracks = Tracks(horizontal);
            int index = Math.Min(horizontal ? GetColumn(child) : GetRow(child), tracks.Length - 1);
            int span = horizontal ? GetColumnSpan(child) : GetRowSpan(child);
            start = 0;
            size = 0;
            for (int i = 0; i < tracks.Length; i++)
            {
                if (i < index) start += tracks[i];
                else if (i < index + span) size += tracks[i];
            }
        }

        internal override double SlotSize(FrameworkElement child, bool horizontal)
        {
            double start, size;
            Cell(child, horizontal, out start, out size);
            return size;
        }

        internal override Point SlotOrigin(FrameworkElement child)
        {
            double x, y, size;
            Cell(child, true, out x, out size);
            Cell(child, false, out y, out size);
            return new Point(x, y);
        }
    }

    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set { RemoveVisualChild(_child); _child = value; AddVisualChild(_child); }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }

        internal override IEnumerable<UIElement> VisualChildren { get { if (_child != null) yield return _child; } }
    }

    [Markup.ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string _text = "";

        public string Text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (_text == value)
                    return;
                _text = value;
                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs());
            }
        }

        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// The body is empty in this stub, while Silverlight's SelectAll selects the whole text.
        /// </summary>
        public void SelectAll() { }
    }

    public sealed class Image : FrameworkElement
    {
        private ImageSource _source;

        public Stretch Stretch { get; set; } = Stretch.Uniform;
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        // Raises ImageOpened or ImageFailed when its BitmapImage source has opened or failed.
        public ImageSource Source
        {
            get { return _source; }
            set
            {
                var old = _source as BitmapImage;
                if (old != null)
                {
                    old.ImageOpened -= Source_ImageOpened;
                    old.ImageFailed -= Source_ImageFailed;
                }
                _source = value;
                var bitmap = value as BitmapImage;
                if (bitmap == null)
                    return;
                bitmap.ImageOpened += Source_ImageOpened;
                bitmap.ImageFailed += Source_ImageFailed;
                if (bitmap.IsOpened)
                    Dispatcher.BeginInvoke(() => { if (_source == bitmap) Source_ImageOpened(bitmap, null); });
            }
        }

        private void Source_ImageOpened(object sender, RoutedEventArgs e)
        {
            if (ImageOpened != null)
                ImageOpened(this, new RoutedEventArgs());
        }

        private void Source_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (ImageFailed != null)
                ImageFailed(this, e);
        }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Visible;
    }

    public class Button : ButtonBase { }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void OnToggle() { IsChecked = true; }

        internal override void OnChecked()
        {
            // Unchecks the other buttons of the group: the named group in the whole tree, else the siblings.
            var root = (UIElement)this;
            if (GroupName == null)
                root = VisualParent ?? this;
            else
                while (root.VisualParent != null) root = root.VisualParent;
            foreach (var other in Descendants(root))
            {
                var rb = other as RadioButton;
                if (rb != null && rb != this && rb.GroupName == GroupName && (GroupName != null || rb.VisualParent == VisualParent) && rb.IsChecked == true)
                    rb.IsChecked = false;
            }
        }

        private static IEnumerable<UIElement> Descendants(UIElement root)
        {
            foreach (var child in root.VisualChildren)
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        internal override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
                System.Windows.Browser.HtmlPage.Window.Navigate(NavigateUri, TargetName);
        }
    }

    public sealed class ItemCollection : PresentationFrameworkCollection<object> { }

    [Markup.ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private readonly ItemCollection _items = new ItemCollection();

        public ItemsControl()
        {
            _items.Added = item => { AddVisualChild(item as UIElement); OnItemsChanged(); };
            _items.Removed = item => { RemoveVisualChild(item as UIElement); OnItemsChanged(); };
        }

        public ItemCollection Items { get { return _items; } }

        internal virtual void OnItemsChanged() { }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                foreach (var item in _items)
                    if (item is UIElement) yield return (UIElement)item;
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ComboBox : Selector { }

    public class ComboBoxItem : ListBoxItem { }

    public class ListBoxItem : ContentControl
    {
        public bool IsSelected { get; set; }
    }

    public class Slider : RangeBase { }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }

    [Markup.ContentProperty("Content")]
    public sealed class ToolTip : ContentControl { }

    public static class ToolTipService
    {
        public static object GetToolTip(DependencyObject element) { return element.GetAttached<object>("ToolTipService.ToolTip", null); }
        public static void SetToolTip(DependencyObject element, object value) { element.SetAttached("ToolTipService.ToolTip", value); }
        public static UIElement GetPlacementTarget(DependencyObject element) { return element.GetAttached<UIElement>("ToolTipService.PlacementTarget", null); }
        public static void SetPlacementTarget(DependencyObject element, UIElement value) { element.SetAttached("ToolTipService.PlacementTarget", value); }
    }

    // The file the user picks is named by the environment variable GALLATIA_OPEN_FILE (GALLATIA_SAVE_FILE when saving).
    public sealed class OpenFileDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File { get; private set; }

        /// <summary>
        /// No dialog opens and no check is made that the call comes from a user action, unlike
        /// Silverlight, which throws a SecurityException in that case; Filter, FilterIndex and
        /// Multiselect are not read.
        /// </summary>
        public bool? ShowDialog()
        {
            string path = Environment.GetEnvironmentVariable("GALLATIA_OPEN_FILE");
            if (string.IsNullOrEmpty(path))
                return false;
            File = new FileInfo(path);
            return true;
        }
    }

    public sealed class SaveFileDialog
    {
        private string _path;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string SafeFileName { get { return _path == null ? "" : System.IO.Path.GetFileName(_path); } }

        public bool? ShowDialog()
        {
            _path = Environment.GetEnvironmentVariable("GALLATIA_SAVE_FILE");
            return !string.IsNullOrEmpty(_path);
        }

        /// <summary>
        /// If no file was chosen, _path is null and FileStream throws ArgumentNullException, where
        /// Silverlight throws InvalidOperationException.
        /// </summary>
        public Stream OpenFile() { return new FileStream(_path, FileMode.Create, FileAccess.ReadWrite); }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// A release raises Click even if the press was elsewhere, and no mouse capture is taken,
        /// unlike Silverlight's default click on release, which needs the press on the button.
        /// </summary>
        internal override void OnMouseButton(bool down, MouseButtonEventArgs e)
        {
            if (!down && IsEnabled)
                OnClick();
            e.Handled = true;
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                if (value == true)
                    OnChecked();
                // A change to null raises neither event here, whereas Silverlight raises
                // Indeterminate.
                var handler = value == true ? Checked : value == false ? Unchecked : null;
                if (handler != null)
                    handler(this, new RoutedEventArgs());
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        internal virtual void OnChecked() { }
        /// <summary>
        /// This toggles only between true and false; the stub has no IsThreeState, which in
        /// Silverlight makes a click also cycle through null.
        /// </summary>
        internal virtual void OnToggle() { IsChecked = IsChecked != true; }

        internal override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }
    }

    public abstract class Selector : ItemsControl
    {
        private int _selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count)
                    throw new ArgumentOutOfRangeException("value");
                if (value == _selectedIndex)
                    return;
                _selectedIndex = value;
                for (int i = 0; i < Items.Count; i++)
                    if (Items[i] is ListBoxItem) ((ListBoxItem)Items[i]).IsSelected = i == value;
                // The arguments carry no AddedItems or RemovedItems, unlike Silverlight's
                // SelectionChangedEventArgs.
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex < 0 ? null : Items[_selectedIndex]; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        internal override void OnItemsChanged()
        {
            // Removing an item before the selected one leaves the index unchanged, so it then
            // names a different item without raising SelectionChanged, unlike Silverlight, which
            // keeps the same item selected.
            if (_selectedIndex >= Items.Count)
                SelectedIndex = -1;
            else if (_selectedIndex < 0)
                for (int i = 0; i < Items.Count; i++)
                    if (Items[i] is ListBoxItem && ((ListBoxItem)Items[i]).IsSelected) { SelectedIndex = i; break; }
        }
    }

    public abstract class RangeBase : Control
    {
        private double _value;

        public double Minimum { get; set; }
        /// <summary>
        /// Slider and ProgressBar both inherit this Maximum of 1, whereas Silverlight's defaults
        /// are 10 for Slider and 100 for ProgressBar; changing Minimum or Maximum here also does
        /// not re-clamp Value as Silverlight does.
        /// </summary>
        public double Maximum { get; set; } = 1;

        public double Value
        {
            get { return _value; }
            set
            {
                value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (value == _value)
                    return;
                double old = _value;
                _value = value;
                if (ValueChanged != null)
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, value));
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class DragStartedEventArgs : RoutedEventArgs
    {
        public DragStartedEventArgs(double horizontalOffset, double verticalOffset) { HorizontalOffset = horizontalOffset; VerticalOffset = verticalOffset; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
    }

    public class DragCompletedEventArgs : RoutedEventArgs { }

    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);
    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);

    // Pressing the mouse on it starts a drag (with the mouse captured), releasing completes it.
    public class Thumb : Control
    {
        private bool _isDragging;
        public event DragStartedEventHandler DragStarted;
        public event DragCompletedEventHandler DragCompleted;

        /// <summary>
        /// Mouse moves during a drag raise nothing here, unlike Silverlight, which raises
        /// DragDelta; DragCompleted's arguments also carry no change or Canceled flag.
        /// </summary>
        internal override void OnMouseButton(bool down, MouseButtonEventArgs e)
        {
            if (down && !_isDragging && IsEnabled)
            {
                e.Handled = true;
                CaptureMouse();
                _isDragging = true;
                Point origin = e.GetPosition(this);
                if (DragStarted != null)
                    DragStarted(this, new DragStartedEventArgs(origin.X, origin.Y));
            }
            else if (!down && _isDragging)
            {
                e.Handled = true;
                _isDragging = false;
                ReleaseMouseCapture();
                if (DragCompleted != null)
                    DragCompleted(this, new DragCompletedEventArgs());
            }
        }
    }
}

namespace System.Windows
{
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);
}
