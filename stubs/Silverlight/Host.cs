// Stand-in for Silverlight: input, threading, browser and resource types, and PluginHost, through which the host or a test plays the plug-in's part.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows.Input
{
    public enum Key { None = 0, Enter = 3 }

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor("Arrow");
        public static Cursor Hand { get; } = new Cursor("Hand");
        public static Cursor Wait { get; } = new Cursor("Wait");
        public static Cursor IBeam { get; } = new Cursor("IBeam");
        public static Cursor SizeNS { get; } = new Cursor("SizeNS");
        public static Cursor SizeWE { get; } = new Cursor("SizeWE");
        public static Cursor None { get; } = new Cursor("None");
        public static Cursor Eraser { get; } = new Cursor("Eraser");
        public static Cursor Stylus { get; } = new Cursor("Stylus");
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _rootPosition;
        internal MouseEventArgs(Point rootPosition) { _rootPosition = rootPosition; }

        public Point GetPosition(UIElement relativeTo)
        {
            return relativeTo == null ? _rootPosition : relativeTo.ToRoot().Inverted().Transform(_rootPosition);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point rootPosition) : base(rootPosition) { }
        public bool Handled { get; set; }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Threading
{
    // The UI thread's queue: BeginInvoke from any thread, run by the host on the UI thread (PluginHost.DoEvents).
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Ui = new Dispatcher();
        private readonly Queue<Action> _queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal Thread Thread = Thread.CurrentThread;

        public bool CheckAccess() { return Thread.CurrentThread == Thread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_queue);
            }
            return new DispatcherOperation();
        }

        // Runs what is queued and the timers that are due; false when nothing ran.
        internal bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        break;
                    next = _queue.Dequeue();
                }
                next();
                ran = true;
            }
            foreach (var timer in Timers.ToArray())
                ran |= timer.TickIfDue();
            return ran;
        }

        internal void Wait(int milliseconds)
        {
            lock (_queue)
                if (_queue.Count == 0)
                    Monitor.Wait(_queue, milliseconds);
        }
    }

    public sealed class DispatcherOperation { }

    public class DispatcherTimer
    {
        private DateTime _due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            _due = DateTime.UtcNow + Interval;
            if (!IsEnabled)
                Dispatcher.Ui.Timers.Add(this);
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Ui.Timers.Remove(this);
        }

        internal bool TickIfDue()
        {
            if (!IsEnabled || DateTime.UtcNow < _due)
                return false;
            _due = DateTime.UtcNow + Interval;
            if (Tick != null)
                Tick(this, EventArgs.Empty);
            return true;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// The content type is ignored and not kept, whereas Silverlight's StreamResourceInfo
        /// stores it and exposes it as ContentType.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Browser
{
    // The page that hosts the plug-in: its address comes from GALLATIA_SITE_URL (the local site serving the program).
    public static class HtmlPage
    {
        public static HtmlDocument Document { get; } = new HtmlDocument();
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public sealed class HtmlDocument
    {
        public Uri DocumentUri
        {
            get { return new Uri(Environment.GetEnvironmentVariable("GALLATIA_SITE_URL") ?? "http://localhost:8080/Gallatia.html"); }
        }
    }

    public sealed class HtmlWindow
    {
        /// <summary>
        /// Only writes the address and the target to the console, whereas Silverlight's
        /// HtmlWindow.Navigate makes the browser load that address in the named window or frame.
        /// </summary>
        public void Navigate(Uri navigateToUri, string target)
        {
            Console.WriteLine("Navigate: " + navigateToUri + (string.IsNullOrEmpty(target) ? "" : " (" + target + ")"));
        }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return Net.WebUtility.UrlEncode(url); }
    }
}

namespace System.Net.Browser { public static class WebRequestCreator { } }
namespace System.Windows.Ink { public sealed class Stroke { } }
namespace System.Windows.Printing { public sealed class PrintDocument { } }
namespace System.Windows.Documents { public abstract class TextElement { } }

namespace System.Windows
{
    // The plug-in's side: the host or a test delivers user input and runs the UI thread's queue through these.
    public static class PluginHost
    {
        internal static UIElement Captured;
        private static UIElement _focused;
        internal static FrameworkElement Root;

        private static int _busy;

        // Makes the calling thread the UI thread; asynchronous work started on it (WebClient) completes on it.
        public static void AttachUiThread()
        {
            Dispatcher.Ui.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
        }

        // Downloads and web requests under way.
        public static bool IsBusy { get { return Volatile.Read(ref _busy) > 0; } }
        internal static void WorkStarted() { Interlocked.Increment(ref _busy); }
        internal static void WorkEnded() { Interlocked.Decrement(ref _busy); }

        private sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Dispatcher.Ui.BeginInvoke(() => d(state)); }
            public override void OperationStarted() { WorkStarted(); }
            public override void OperationCompleted() { WorkEnded(); }
        }

        // The shown element with that x:Name, else the shown button with that text; the last in the tree wins, so open dialogs come first.
        public static FrameworkElement Find(string name)
        {
            FrameworkElement byName = null, byContent = null;
            Find(Root, name, ref byName, ref byContent);
            return byName ?? byContent;
        }

        private static void Find(UIElement element, string name, ref FrameworkElement byName, ref FrameworkElement byContent)
        {
            if (element.Visibility != Visibility.Visible)
                return;
            var fe = element as FrameworkElement;
            if (fe != null && fe.Name == name)
                byName = fe;
            var button = element as Controls.Primitives.ButtonBase;
            if (button != null && name.Equals(button.Content))
                byContent = button;
            foreach (var child in element.VisualChildren)
                Find(child, name, ref byName, ref byContent);
        }

        // The innermost shown element under a point (in the root's coordinates) within an element, the topmost first; else the element itself.
        public static UIElement HitTest(UIElement within, Point position)
        {
            return Hit(within, position) ?? within;
        }

        private static UIElement Hit(UIElement element, Point position)
        {
            if (element.Visibility != Visibility.Visible || !element.IsHitTestVisible)
                return null;
            var children = new List<UIElement>(element.VisualChildren);
            for (int i = children.Count - 1; i >= 0; i--)
            {
                UIElement hit = Hit(children[i], position);
                if (hit != null)
                    return hit;
            }
            var fe = element as FrameworkElement;
            Point p = element.ToRoot().Inverted().Transform(position);
            return fe != null && p.X >= 0 && p.Y >= 0 && p.X < fe.ActualWidth && p.Y < fe.ActualHeight ? element : null;
        }

        // A point of an element in the root's coordinates.
        public static Point PointOf(UIElement element, Point point) { return element.ToRoot().Transform(point); }

        // Starts the application: raises Startup and gives the root visual its size.
        public static void Start(Application app, double width, double height)
        {
            AttachUiThread();
            app.RaiseStartup();
            SetSize(width, height);
        }

        public static void SetSize(double width, double height)
        {
            if (Root == null)
                return;
            Root.HostSize = new Size(width, height);
            Root.UpdateLayoutTree();
        }

        // Runs the queued work and due timers until nothing is left.
        public static void DoEvents()
        {
            while (Dispatcher.Ui.RunPending()) { }
        }

        // Runs the UI thread until done() is true or the time is up; false on time-out.
        public static bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                if (!Dispatcher.Ui.RunPending())
                    Dispatcher.Ui.Wait(10);
            }
            return true;
        }

        public static void MouseEnter(UIElement element, Point position) { element.RaiseMouse("MouseEnter", new MouseEventArgs(position)); }
        public static void MouseLeave(UIElement element, Point position) { element.RaiseMouse("MouseLeave", new MouseEventArgs(position)); }

        // Mouse input at a position in the root's coordinates over an element; it bubbles to the parents, the captured element takes it first.
        public static void MouseDown(UIElement element, Point position)
        {
            var e = new MouseButtonEventArgs(position);
            for (UIElement el = Captured ?? element; el != null && !el.RaiseMouseButton(true, e); el = el.VisualParent) { }
        }

        public static void MouseMove(UIElement element, Point position)
        {
            var e = new MouseEventArgs(position);
            for (UIElement el = Captured ?? element; el != null; el = el.VisualParent)
            {
                el.RaiseMouse("MouseMove", e);
            }
        }

        public static void MouseUp(UIElement element, Point position)
        {
            var e = new MouseButtonEventArgs(position);
            for (UIElement el = Captured ?? element; el != null && !el.RaiseMouseButton(false, e); el = el.VisualParent) { }
        }

        // A click: press and release over the element.
        public static void Click(UIElement element)
        {
            var p = element.ToRoot().Transform(new Point(1, 1));
            MouseDown(element, p);
            MouseUp(element, p);
        }

        public static void TypeText(Controls.TextBox textBox, string text)
        {
            SetFocus(textBox);
            textBox.Text = text;
        }

        public static void PressKey(UIElement element, Key key)
        {
            var e = new KeyEventArgs(key);
            for (UIElement el = element; el != null && !el.RaiseKey(e); el = el.VisualParent) { }
        }

        internal static void SetFocus(UIElement element)
        {
            if (_focused == element)
                return;
            if (_focused != null)
                _focused.RaiseFocus(false);
            _focused = element;
            element.RaiseFocus(true);
        }
    }
}
