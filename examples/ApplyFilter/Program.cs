// Example: applies one filter of the library, chosen by its class name, with default settings, to an image file.
// Usage: dotnet run --project examples/ApplyFilter -- input.jpg VignetteFilter output.png
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters;
using SkiaSharp;

namespace ApplyFilter
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 means bad arguments or an unknown filter, 1 means a filter that made no
            // picture, and 0 means success.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ApplyFilter <input image> <filter class name> <output.png>");
                return 2;
            }
            // The UI thread and an Application are set up before any BitmapImage or
            // WriteableBitmap is made.
            PluginHost.AttachUiThread();
            new Application();

            var image = new BitmapImage();
            using (var input = File.OpenRead(args[0]))
                image.SetSource(input);
            var bitmap = new SilverlightBitmap(new WriteableBitmap(image));

            // Only concrete SilverlightFilter subclasses in the filters' assembly are searched,
            // matched by exact, case-sensitive simple name; namespaces are ignored, so of two
            // types with the same name the first found wins.
            Type type = typeof(SilverlightFilter).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == args[1] && typeof(SilverlightFilter).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                Console.Error.WriteLine("no filter named " + args[1]);
                return 2;
            }
            var filter = (SilverlightFilter)Activator.CreateInstance(type);

            SilverlightBitmap result;
            // A filter that changes the size builds its own output, while any other filter writes
            // into a result of the input's size that UiThreadPreprocess prepares on this thread
            // first.
            if (filter.ChangesImageDimensions)
            {
                result = (SilverlightBitmap)filter.Apply(bitmap, null);
            }
            else
            {
                result = new SilverlightBitmap(bitmap.Width, bitmap.Height);
                filter.UiThreadPreprocess(bitmap, result);
                result = (SilverlightBitmap)filter.Apply(bitmap, result, null);
            }

            if (result == null || result.Width == 0 || result.Height == 0)
            {
                Console.Error.WriteLine(filter.Name + " gave no picture with its default settings");
                return 1;
            }

            // On a little-endian machine each ARGB int lies in memory as B, G, R, A bytes, which
            // is Bgra8888, and Premul matches the premultiplied pixels a WriteableBitmap keeps;
            // pinning lets Skia read the array in place.
            var info = new SKImageInfo(result.Width, result.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            var handle = GCHandle.Alloc(result.Pixels, GCHandleType.Pinned);
            try
            {
                using (var skImage = SKImage.FromPixels(info, handle.AddrOfPinnedObject(), info.RowBytes))
                using (var png = skImage.Encode(SKEncodedImageFormat.Png, 100))
                using (var output = File.Create(args[2]))
                    png.SaveTo(output);
            }
            finally
            {
                // The handle is freed only after the image, its PNG data and the file are
                // disposed, and it sits in finally so the array is unpinned even when encoding or
                // writing throws.
                handle.Free();
            }
            Console.WriteLine(filter.Name + ": " + args[0] + " -> " + args[2] + " (" + result.Width + "x" + result.Height + ")");
            return 0;
        }
    }
}
