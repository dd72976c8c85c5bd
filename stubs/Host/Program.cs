// Stand-in for the browser page and the Silverlight plug-in that load the program, and for its user:
// starts the local site, points the page's address (and the HTTP proxy) at it, starts the App on the
// UI thread, then delivers the actions read from standard input, one a line, and prints what shows.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace GallatiaHost
{
    public static class Program
    {
        private static string _site;

        public static int Main()
        {
            string[] size = (Environment.GetEnvironmentVariable("GALLATIA_WINDOW") ?? "1024x768").Split('x');
            Start(double.Parse(size[0]), double.Parse(size[1]));
            Wait();
            Report("start");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    Act(line.Trim().Split(' '));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Report(line.Trim());
            }
            return 0;
        }

        // One action, as its line's words.
        public static void Act(string[] words)
        {
            if (words[0] == "wait")
            {
                Wait();
                return;
            }
            // A button's text may hold spaces: click takes the rest of the line.
            string name = words[0] == "click" ? string.Join(" ", words.Skip(1)) : words[1];
            FrameworkElement element = PluginHost.Find(name);
            if (element == null)
                throw new ArgumentException("no element " + name);
            string rest = string.Join(" ", words.Skip(2));
            switch (words[0])
            {
                case "click":
                    PluginHost.Click(element);
                    break;
                case "set":
                    if (element is TextBox)
                        PluginHost.TypeText((TextBox)element, rest);
                    else if (element is Selector)
                        ((Selector)element).SelectedIndex = int.Parse(rest);
                    else
                        element.GetType().GetProperty("Value").SetValue(element, double.Parse(rest));
                    break;
                case "key":
                    PluginHost.PressKey(element, (Key)Enum.Parse(typeof(Key), rest));
                    break;
                case "down":
                case "move":
                case "up":
                    // The point is NAME's; the input goes to the innermost shown element under it and bubbles from there.
                    Point p = PluginHost.PointOf(element, new Point(double.Parse(words[2]), double.Parse(words[3])));
                    UIElement target = PluginHost.HitTest(element, p);
                    if (words[0] == "down")
                    {
                        PluginHost.MouseEnter(target, p);
                        PluginHost.MouseDown(target, p);
                    }
                    else if (words[0] == "move")
                        PluginHost.MouseMove(target, p);
                    else
                        PluginHost.MouseUp(target, p);
                    break;
                default:
                    throw new ArgumentException("unknown action " + words[0]);
            }
            PluginHost.DoEvents();
        }

        // Starts the local site (once), points the page's address and the proxy at it, and starts the App.
        public static void Start(double width, double height)
        {
            if (_site == null)
            {
                _site = GallatiaSite.LocalSite.Start(int.Parse(Environment.GetEnvironmentVariable("GALLATIA_SITE_PORT") ?? "0"));
                if (Environment.GetEnvironmentVariable("GALLATIA_SITE_URL") == null)
                    Environment.SetEnvironmentVariable("GALLATIA_SITE_URL", _site + "/gallatia/Default.aspx");
                // Flickr's hosts, which the program names, are reached through this proxy (the local site by default).
                var proxy = new WebProxy(Environment.GetEnvironmentVariable("GALLATIA_PROXY") ?? _site);
                HttpClient.DefaultProxy = proxy;
                WebRequest.DefaultWebProxy = proxy;
            }
            PluginHost.Start(new Gallatia.App(), width, height);
        }

        private static void Wait()
        {
            while (!Wait(TimeSpan.FromMinutes(2))) { }
        }

        // Runs the UI thread until the downloads, web requests and the running filter have ended and the page's
        // deferred updates (a picked colour, an edited filter parameter) are applied; false on time-out.
        public static bool Wait(TimeSpan timeout)
        {
            FieldInfo filterThread = typeof(Gallatia.MainPage).GetField("_currentFilterThread", BindingFlags.NonPublic | BindingFlags.Instance);
            object page = Application.Current.RootVisual;
            Func<bool> ended = () => !PluginHost.IsBusy && filterThread.GetValue(page) == null && Gallatia.Globals.DeferredWork.Count == 0;
            do
            {
                if (!PluginHost.RunUntil(ended, timeout))
                    return false;
                PluginHost.DoEvents();
            }
            while (!ended());
            return true;
        }

        private static void Report(string action)
        {
            var picture = ((Image)PluginHost.Find("imgMain")).Source as BitmapSource;
            var dialogs = ((Panel)PluginHost.Find("panelDialogs")).Children.Concat(((Panel)PluginHost.Find("panelFullscreenDialogs")).Children);
            Console.WriteLine("> " + action);
            Console.WriteLine("  status: " + (PluginHost.Find("ctlStatus") != null ? ((TextBox)PluginHost.Find("textMessage")).Text : "(none)"));
            Console.WriteLine("  dialog: " + string.Join(", ", dialogs.Select(d => d.GetType().Name)));
            foreach (string name in new[] { "textSearching", "textImages", "textFromTo", "textInfo", "textAuthor" })
            {
                var text = PluginHost.Find(name) as TextBlock;
                if (text != null && !string.IsNullOrEmpty(text.Text))
                    Console.WriteLine("  " + name + ": " + text.Text);
            }
            Console.WriteLine("  picture: " + (picture == null ? "none" : picture.PixelWidth + " x " + picture.PixelHeight));
        }
    }
}
