// Stand-in for Silverlight: System.Windows.Media.Imaging (bitmaps with real pixels; decoding and drawing hand on to SkiaSharp).
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Shapes;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8 }

    public abstract class BitmapSource : ImageSource
    {
        internal int[] Data = new int[0];

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        internal void Allocate(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Data = new int[width * height];
        }

        // Decodes a PNG or JPEG into premultiplied ARGB.
        public virtual void SetSource(Stream streamSource)
        {
            var bytes = new MemoryStream();
            streamSource.CopyTo(bytes);
            using (var data = SKData.CreateCopy(bytes.ToArray()))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                    throw new InvalidOperationException("The image format is not recognized.");
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                Allocate(info.Width, info.Height);
                var handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
                try
                {
                    codec.GetPixels(info, handle.AddrOfPinnedObject());
                }
                finally
                {
                    handle.Free();
                }
            }
        }
    }

    public sealed class DownloadProgressEventArgs : EventArgs
    {
        internal DownloadProgressEventArgs(int progress) { Progress = progress; }
        public int Progress { get; private set; }
    }

    // Opens from a stream, a file of the package or an HTTP address (downloaded on a worker, events raised on the UI thread).
    public sealed class BitmapImage : BitmapSource
    {
        private Uri _uriSource;

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        /// <summary>
        /// Only stored and never read here: the UriSource setter starts loading at once whatever
        /// this holds, whereas Silverlight defers the load under DelayCreation, its default, until
        /// the image is needed.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
        internal bool IsOpened { get; private set; }
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                if (value == null)
                    return;
                if (!value.IsAbsoluteUri)
                {
                    var info = Application.GetResourceStream(value);
                    if (info == null)
                        Dispatcher.BeginInvoke(() => Failed(new FileNotFoundException(value.OriginalString)));
                    else
                        Open(info.Stream);
                    return;
                }
                PluginHost.WorkStarted();
                Task.Run(() => Download(value));
            }
        }

        public override void SetSource(Stream streamSource)
        {
            base.SetSource(streamSource);
            IsOpened = true;
        }

        private async Task Download(Uri uri)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? -1;
                    var body = new MemoryStream();
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        var buffer = new byte[65536];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            int percent = total > 0 ? (int)(body.Length * 100 / total) : 0;
                            Dispatcher.BeginInvoke(() => { if (DownloadProgress != null) DownloadProgress(this, new DownloadProgressEventArgs(percent)); });
                        }
                    }
                    body.Position = 0;
                    if (_uriSource == uri)
                        Dispatcher.BeginInvoke(() => Open(body));
                }
            }
            catch (Exception e)
            {
                Dispatcher.BeginInvoke(() => Failed(e));
            }
            Dispatcher.BeginInvoke(PluginHost.WorkEnded);
        }

        private void Open(Stream stream)
        {
            try
            {
                SetSource(stream);
            }
            catch (Exception e)
            {
                Dispatcher.BeginInvoke(() => Failed(e));
                return;
            }
            Dispatcher.BeginInvoke(() => { if (ImageOpened != null) ImageOpened(this, new RoutedEventArgs()); });
        }

        private void Failed(Exception e)
        {
            if (ImageFailed != null)
                ImageFailed(this, new ExceptionRoutedEventArgs(e));
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { Allocate(pixelWidth, pixelHeight); }

        public WriteableBitmap(BitmapSource source)
        {
            Allocate(source.PixelWidth, source.PixelHeight);
            Array.Copy(source.Data, Data, Data.Length);
        }

        // Premultiplied 0xAARRGGBB, row by row.
        public int[] Pixels { get { return Data; } }

        /// <summary>
        /// Does nothing in this stub, whereas in Silverlight Invalidate has the bitmap redrawn on
        /// screen with its changed pixels.
        /// </summary>
        public void Invalidate() { }

        // Draws the element, with its own RenderTransform and then the given one, over the pixels (source-over).
        public void Render(UIElement element, Transform transform)
        {
            var info = new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            var handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
            try
            {
                using (var surface = SKSurface.Create(info, handle.AddrOfPinnedObject(), PixelWidth * 4))
                {
                    var canvas = surface.Canvas;
                    Matrix m = element.RenderTransform != null ? element.RenderTransform.Value : Matrix.Identity;
                    if (transform != null)
                        m = Matrix.Multiply(m, transform.Value);
                    canvas.SetMatrix(new SKMatrix((float)m.M11, (float)m.M21, (float)m.OffsetX, (float)m.M12, (float)m.M22, (float)m.OffsetY, 0, 0, 1));
                    Draw(canvas, element);
                    canvas.Flush();
                }
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Draws only the element itself, and only an Image or a Line, Polyline or Rectangle; it
        /// never visits child elements, and other shapes give an empty path. Silverlight's Render
        /// draws the element together with its whole visual subtree.
        /// </summary>
        private static void Draw(SKCanvas canvas, UIElement element)
        {
            var fe = element as FrameworkElement;
            if (fe == null || element.Visibility == Visibility.Collapsed)
                return;
            float w = (float)fe.ActualWidth, h = (float)fe.ActualHeight;
            byte alpha = (byte)Math.Round(255 * Math.Max(0, Math.Min(1, element.Opacity)));
            var image = element as Image;
            var shape = element as Shape;
            if (image != null)
                DrawImage(canvas, image.Source as BitmapSource, image.Stretch, w, h, alpha);
            else if (shape != null)
                DrawShape(canvas, shape, w, h, alpha);
        }

        private static void DrawImage(SKCanvas canvas, BitmapSource source, Stretch stretch, float w, float h, byte alpha)
        {
            if (source == null || source.PixelWidth == 0)
                return;
            float sw = source.PixelWidth, sh = source.PixelHeight;
            if (float.IsNaN(w) || w == 0) w = sw;
            if (float.IsNaN(h) || h == 0) h = sh;
            float sx = w / sw, sy = h / sh;
            if (stretch == Stretch.None) sx = sy = 1;
            else if (stretch == Stretch.Uniform) sx = sy = Math.Min(sx, sy);
            else if (stretch == Stretch.UniformToFill) sx = sy = Math.Max(sx, sy);
            var dest = SKRect.Create((w - sw * sx) / 2, (h - sh * sy) / 2, sw * sx, sh * sy);
            var info = new SKImageInfo(source.PixelWidth, source.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            var handle = GCHandle.Alloc(source.Data, GCHandleType.Pinned);
            try
            {
                using (var bitmap = new SKBitmap())
                using (var paint = new SKPaint { Color = new SKColor(255, 255, 255, alpha) })
                {
                    bitmap.InstallPixels(info, handle.AddrOfPinnedObject(), info.RowBytes);
                    canvas.Save();
                    canvas.ClipRect(SKRect.Create(0, 0, w, h));
                    canvas.DrawBitmap(bitmap, dest, paint);
                    canvas.Restore();
                }
            }
            finally
            {
                handle.Free();
            }
        }

        private static void DrawShape(SKCanvas canvas, Shape shape, float w, float h, byte alpha)
        {
            var path = new SKPath();
            var line = shape as Line;
            var polyline = shape as Polyline;
            if (line != null)
            {
                path.MoveTo((float)line.X1, (float)line.Y1);
                path.LineTo((float)line.X2, (float)line.Y2);
            }
            else if (polyline != null && polyline.Points.Count > 0)
            {
                path.MoveTo((float)polyline.Points[0].X, (float)polyline.Points[0].Y);
                for (int i = 1; i < polyline.Points.Count; i++)
                    path.LineTo((float)polyline.Points[i].X, (float)polyline.Points[i].Y);
            }
            else if (shape is Rectangle)
            {
                path.AddRect(SKRect.Create(0, 0, w, h));
            }
            SKRect bounds = path.Bounds;
            using (path)
            {
                if (shape.Fill != null && !(shape is Line))
                    using (var paint = MakePaint(shape.Fill, bounds, alpha))
                        canvas.DrawPath(path, paint);
                if (shape.Stroke != null && shape.StrokeThickness > 0)
                    using (var paint = MakePaint(shape.Stroke, bounds, alpha))
                    {
                        paint.Style = SKPaintStyle.Stroke;
                        paint.StrokeWidth = (float)shape.StrokeThickness;
                        // Both ends take StrokeEndLineCap here, whereas Silverlight gives the
                        // start of the line its own StrokeStartLineCap.
                        paint.StrokeCap = shape.StrokeEndLineCap == PenLineCap.Round ? SKStrokeCap.Round
                                        : shape.StrokeEndLineCap == PenLineCap.Square ? SKStrokeCap.Square : SKStrokeCap.Butt;
                        // Joins are always round here, whereas Silverlight follows StrokeLineJoin,
                        // which defaults to Miter.
                        paint.StrokeJoin = SKStrokeJoin.Round;
                        canvas.DrawPath(path, paint);
                    }
            }
        }

        private static SKColor ToSk(Color c, double opacity)
        {
            return new SKColor(c.R, c.G, c.B, (byte)Math.Round(c.A * opacity));
        }

        // Gradient points are relative to the shape's bounding box, as Silverlight's default mapping.
        private static SKPaint MakePaint(Brush brush, SKRect bounds, byte alpha)
        {
            double opacity = brush.Opacity * alpha / 255.0;
            var paint = new SKPaint { IsAntialias = true, BlendMode = SKBlendMode.SrcOver };
            var solid = brush as SolidColorBrush;
            // Only solid and linear-gradient brushes get their colours here; a RadialGradientBrush
            // or ImageBrush is not turned into its gradient or image, as Silverlight would draw
            // it.
            var linear = brush as LinearGradientBrush;
            if (solid != null)
            {
                paint.Color = ToSk(solid.Color, opacity);
            }
            else if (linear != null && linear.GradientStops.Count > 0)
            {
                var stops = new System.Collections.Generic.List<GradientStop>(linear.GradientStops);
                stops.Sort((a, b) => a.Offset.CompareTo(b.Offset));
                var colors = new SKColor[stops.Count];
                var offsets = new float[stops.Count];
                for (int i = 0; i < stops.Count; i++)
                {
                    colors[i] = ToSk(stops[i].Color, opacity);
                    offsets[i] = (float)Math.Max(0, Math.Min(1, stops[i].Offset));
                }
                var start = new SKPoint(bounds.Left + (float)linear.StartPoint.X * bounds.Width, bounds.Top + (float)linear.StartPoint.Y * bounds.Height);
                var end = new SKPoint(bounds.Left + (float)linear.EndPoint.X * bounds.Width, bounds.Top + (float)linear.EndPoint.Y * bounds.Height);
                paint.Shader = SKShader.CreateLinearGradient(start, end, colors, offsets, SKShaderTileMode.Clamp);
            }
            return paint;
        }
    }
}
