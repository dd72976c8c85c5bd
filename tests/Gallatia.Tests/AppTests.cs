/*
 * Starts the whole program at a host width of 1024, then drives it by named elements: clicks,
 * typed text and mouse drags. Each test checks the shown picture's pixels, the open dialogs, the
 * button states or the console output. Start and Wait run the host until its background work has
 * ended, and Click pumps UI events after each click. Opening and saving read their paths from the
 * GALLATIA_OPEN_FILE and GALLATIA_SAVE_FILE environment variables. These variables are
 * process-wide, so every test that sets them clears them again at its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Adorners;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.FilterUIs;
using Gallatia.Tools;
using SkiaSharp;
using Xunit;

namespace Gallatia.Tests
{
    // The program as the App starts it, with the local site, driven by user input through the stand-in.
    public class AppTests
    {
        // The program as the host starts it (local site, page address and proxy pointed at it).
        internal static MainPage Start(double height = 768)
        {
            GallatiaHost.Program.Start(1024, height);
            Wait();
            // The root visual is cast to MainPage only after Wait, when the start has settled.
            return (MainPage)Application.Current.RootVisual;
        }

        // Runs the UI thread until the downloads, web requests and the running filter have ended.
        internal static void Wait()
        {
            // A false result from Program.Wait within the one-minute limit fails the test, so it
            // does not hang.
            Assert.True(GallatiaHost.Program.Wait(TimeSpan.FromMinutes(1)));
        }

        internal static T Find<T>(string name) where T : class
        {
            // The as cast gives null when the element found is not a T, which lets a test assert
            // that a control is absent.
            return PluginHost.Find(name) as T;
        }

        internal static void Click(string name)
        {
            PluginHost.Click(PluginHost.Find(name));
            // Runs the UI work queued by the click before the caller reads any state. Filters that
            // run in the background still need Wait.
            PluginHost.DoEvents();
        }

        internal static WriteableBitmap Picture
        {
            // Read again on every access, so it follows the bitmap that New, Open or a filter puts
            // into imgMain.
            get { return (WriteableBitmap)Find<Image>("imgMain").Source; }
        }

        private static string Dialogs()
        {
            // Joins the type names of the ordinary dialogs and then the fullscreen ones. The
            // result is the empty string when no dialog is open, which is how tests check that OK
            // closed one.
            return string.Join(",", Find<Panel>("panelDialogs").Children.Concat(Find<Panel>("panelFullscreenDialogs").Children).Select(d => d.GetType().Name));
        }

        // A picture file: red on the left and blue on the right, or the given opaque picture.
        private static string WriteFile(string extension, SKEncodedImageFormat format, SilverlightBitmap picture = null)
        {
            // Without a picture the file is 30 by 20, with x below 15 red and the rest blue. With
            // one, each int pixel is cast through uint to an ARGB SKColor. The file is encoded at
            // quality 95 to a fixed temp name, so each call overwrites the last file with the same
            // extension.
            using (var bitmap = new SKBitmap(picture == null ? 30 : picture.Width, picture == null ? 20 : picture.Height))
            {
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        bitmap.SetPixel(x, y, picture != null ? (SKColor)(uint)picture.Pixels[y * bitmap.Width + x] : x < 15 ? new SKColor(220, 20, 20) : new SKColor(20, 20, 220));
                string path = Path.Combine(Path.GetTempPath(), "gallatia-open" + extension);
                using (var stream = File.Create(path))
                    bitmap.Encode(stream, format, 95);
                return path;
            }
        }

        private static string Capture(Action action)
        {
            // Console.Out is put back in finally, so a failing action does not leave later output
            // redirected.
            TextWriter saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        [Fact]
        public void TheStartShowsTheSamplePhoto()
        {
            Start();
            // The sample photo is 640 by 480, and at least one pixel is not −1 (opaque white), so
            // a real picture loaded.
            Assert.Equal(640, Picture.PixelWidth);
            Assert.Equal(480, Picture.PixelHeight);
            Assert.Contains(Picture.Pixels, p => p != -1);
            // No status control is left after the start has finished.
            Assert.Null(Find<StatusControl>("ctlStatus"));
        }

        [Fact]
        public void NewGivesAWhitePictureOfTheSizeChosenInItsDialog()
        {
            Start();
            Click("btnNew");
            Assert.Equal("NewDialog", Dialogs());
            PluginHost.TypeText(Find<TextBox>("textWidth"), "200");
            PluginHost.TypeText(Find<TextBox>("textHeight"), "100");
            Click("OK");
            Assert.Equal("", Dialogs());
            Assert.Equal(200, Picture.PixelWidth);
            Assert.Equal(100, Picture.PixelHeight);
            // Every pixel being −1 means the new picture is opaque white.
            Assert.All(Picture.Pixels, p => Assert.Equal(-1, p));
        }

        [Fact]
        public void OpenReadsAPngAndAJpegFile()
        {
            Start();
            foreach (var file in new[] { WriteFile(".png", SKEncodedImageFormat.Png), WriteFile(".jpg", SKEncodedImageFormat.Jpeg) })
            {
                // The open button takes its path from this variable, so no file dialog is shown.
                Environment.SetEnvironmentVariable("GALLATIA_OPEN_FILE", file);
                Click("btnOpen");
                Assert.Equal(30, Picture.PixelWidth);
                Assert.Equal(20, Picture.PixelHeight);
                // Index 5 is x 5 on row 0, in the red half, and index 25 is in the blue half.
                // Thresholds are used instead of exact values because the JPEG round trip is
                // lossy.
                Color left = Color.FromArgb(255, (byte)(Picture.Pixels[5] >> 16), (byte)(Picture.Pixels[5] >> 8), (byte)Picture.Pixels[5]);
                Assert.True(left.R > 200 && left.B < 50, file);
                Assert.True((Picture.Pixels[25] & 0xFF) > 200, file);
            }

            // A file that is no picture is reported and leaves the picture as it was.
            string text = Path.Combine(Path.GetTempPath(), "gallatia-open.txt");
            File.WriteAllText(text, "no picture");
            Environment.SetEnvironmentVariable("GALLATIA_OPEN_FILE", text);
            // The error is only seen on the console, so the click is captured. The picture keeps
            // its 30 pixel width.
            Assert.Contains("Error ocurred while opening file", Capture(() => Click("btnOpen")));
            Assert.Equal(30, Picture.PixelWidth);
            Environment.SetEnvironmentVariable("GALLATIA_OPEN_FILE", null);
        }

        [Fact]
        public void SaveWritesJpgPngAndTgaFilesThatReadBackToThePicture()
        {
            Start();
            // The reference is the 640 by 480 sample photo that Start shows.
            int[] picture = Picture.Pixels;
            foreach (string extension in new[] { ".png", ".jpg", ".tga" })
            {
                string path = Path.Combine(Path.GetTempPath(), "gallatia-save" + extension);
                // The old file is deleted first, so a save that writes nothing fails when the file
                // is read back.
                File.Delete(path);
                Environment.SetEnvironmentVariable("GALLATIA_SAVE_FILE", path);
                Click("btnSave");
                byte[] bytes = File.ReadAllBytes(path);
                int[] read;
                if (extension == ".tga")
                {
                    // The header follows the TGA layout: byte 2 holds image type 2 (uncompressed
                    // true-colour), and width and height are 16-bit values at offsets 12 and 14.
                    // The pixels are then read as 32-bit values from offset 18.
                    Assert.Equal(2, bytes[2]);
                    Assert.Equal(640, BitConverter.ToInt16(bytes, 12));
                    Assert.Equal(480, BitConverter.ToInt16(bytes, 14));
                    read = Enumerable.Range(0, 640 * 480).Select(i => BitConverter.ToInt32(bytes, 18 + i * 4)).ToArray();
                }
                else
                {
                    using (var decoded = SKBitmap.Decode(bytes))
                        read = decoded.Pixels.Select(c => (int)(uint)c).ToArray();
                }
                Assert.Equal(640 * 480, read.Length);
                // Only the blue and green bytes are compared, and their absolute differences are
                // averaged over all pixels. PNG and TGA must match exactly, while JPEG may differ
                // by less than 6 on average.
                double difference = Enumerable.Range(0, read.Length).Average(i => Math.Abs((read[i] & 0xFF) - (picture[i] & 0xFF)) + Math.Abs(((read[i] >> 8) & 0xFF) - ((picture[i] >> 8) & 0xFF)));
                Assert.True(extension == ".jpg" ? difference < 6 : difference == 0, extension + " " + difference);
            }
            Environment.SetEnvironmentVariable("GALLATIA_SAVE_FILE", null);
        }

        [Fact]
        public void UndoAndRedoButtonsTakeBackAndRestoreAFilter()
        {
            Start();
            // A copy keeps the reference values fixed, whatever later happens to the shown
            // bitmap's array.
            int[] original = (int[])Picture.Pixels.Clone();
            Assert.False(Find<Button>("btnUndo").IsEnabled);
            Click("btnInvertColors");
            Wait();
            // XOR with 0xFFFFFF flips red, green and blue and keeps alpha, which is what the
            // Negative filter should give.
            Assert.Equal(original[0] ^ 0xFFFFFF, Picture.Pixels[0]);
            Assert.True(Find<Button>("btnUndo").IsEnabled);
            // The undo tooltip names the filter it would take back.
            Assert.Equal("Undo Negative", ((ToolTip)ToolTipService.GetToolTip(Find<Button>("btnUndo"))).Content);
            Click("btnUndo");
            Assert.Equal(original, Picture.Pixels);
            Assert.True(Find<Button>("btnRedo").IsEnabled);
            Click("btnRedo");
            Assert.Equal(original[0] ^ 0xFFFFFF, Picture.Pixels[0]);
            // After the only redo has been used, nothing is left to redo, so the button is
            // disabled again.
            Assert.False(Find<Button>("btnRedo").IsEnabled);
        }

        [Fact]
        public void ZoomInOutAndFitChangeTheShownSize()
        {
            Start();
            Image shown = Find<Image>("imgMain");
            // The first width is the fitted width, at most the photo's 640. Zoom out returns
            // exactly to the width after one zoom in, and Zoom Fit returns to the fitted width. A
            // second Zoom Fit switches to the full 640.
            double fit = shown.Width;
            Assert.True(fit > 0 && fit <= 640);
            Click("btnZoomIn");
            double zoomedIn = shown.Width;
            Assert.True(zoomedIn > fit);
            Click("btnZoomIn");
            Assert.True(shown.Width > zoomedIn);
            Click("btnZoomOut");
            Assert.Equal(zoomedIn, shown.Width);
            Click("btnZoomFit");
            Assert.Equal(fit, shown.Width);
            Click("btnZoomFit");
            Assert.Equal(640, shown.Width);
        }

        [Fact]
        public void HelpOpensItsDonateButtonsNavigateAndOkClosesIt()
        {
            Start();
            Click("btnHelpAndInfo");
            Assert.Equal("HelpDialog", Dialogs());
            // Each of the four buttons prints its navigation, and each carries a button id ending
            // in its number, 1 to 4.
            string output = Capture(() => { Click("Burger"); Click("Dinner"); Click("Flower"); Click("Donate"); });
            for (int i = 1; i <= 4; i++)
                Assert.Contains("hosted_button_id=PAYPAL_BUTTON_ID_" + i, output);
            Click("OK");
            Assert.Equal("", Dialogs());
        }

        [Fact]
        public void EveryFilterButtonChangesThePictureAsItsFilterDoes()
        {
            Start();
            // A 48 by 36 test picture is loaded through a PNG file, so every filter works on the
            // same known pixels.
            Environment.SetEnvironmentVariable("GALLATIA_OPEN_FILE", WriteFile(".png", SKEncodedImageFormat.Png, FilterLibraryTests.MakePicture(48, 36)));
            Click("btnOpen");
            Environment.SetEnvironmentVariable("GALLATIA_OPEN_FILE", null);
            int[] original = (int[])Picture.Pixels.Clone();
            // Expected sizes for the buttons that change dimensions. Both rotations swap 48x36 to
            // 36x48. Resize and canvas size get the typed values, and crop's size is not typed, so
            // 38x29 comes from what its dialog starts with. Every other button must keep 48x36.
            var sizes = new System.Collections.Generic.Dictionary<string, string>
            {
                { "btnRotateLeft", "36x48" }, { "btnRotateRight", "36x48" }, { "btnCrop", "38x29" }, { "btnResize", "60x10" }, { "btnCanvasSize", "50x40" }
            };
            var failures = new System.Collections.Generic.List<string>();
            // Buttons are found by reflection over MainPage's nonpublic instance handlers named
            // btn…_Click. Undo, redo, zoom, selection, brush reset and the file and help buttons
            // are left out, since they are not filters.
            foreach (string button in typeof(MainPage).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(m => m.Name.StartsWith("btn") && m.Name.EndsWith("_Click")).Select(m => m.Name.Replace("_Click", ""))
                .Where(n => !n.Contains("Undo") && !n.Contains("Redo") && !n.Contains("Zoom") && !n.Contains("Selection") && !n.Contains("ResetBrush")
                    && !new[] { "btnNew", "btnOpen", "btnOpenFromFlickr", "btnSave", "btnHelpAndInfo" }.Contains(n)))
            {
                Click(button);
                // The first IUserInterface in panelDialogs is the filter's dialog; it is null for
                // buttons that act at once without one.
                IUserInterface dialog = Find<Panel>("panelDialogs").Children.OfType<IUserInterface>().FirstOrDefault();
                IFilter filter = dialog != null ? dialog.Filter : null;
                if (sizes.ContainsKey(button) && button != "btnCrop" && dialog != null)
                {
                    PluginHost.TypeText(Find<TextBox>("textWidth"), sizes[button].Split('x')[0]);
                    PluginHost.TypeText(Find<TextBox>("textHeight"), sizes[button].Split('x')[1]);
                }
                if (dialog != null)
                    Click("OK");
                Wait();
                string size = Picture.PixelWidth + "x" + Picture.PixelHeight;
                // A button fails on a wrong size. It also fails when it leaves the pixels
                // unchanged, except for brightness/contrast, which is neutral by default. Finally
                // it fails when its result differs from the filter's own output.
                if (sizes.ContainsKey(button) ? size != sizes[button] : size != "48x36")
                    failures.Add(button + ": " + size);
                else if (!sizes.ContainsKey(button) && button != "btnBrightnessContrast" && Picture.Pixels.SequenceEqual(original))
                    failures.Add(button + ": unchanged");
                else if (filter != null && !filter.ChangesImageDimensions)
                {
                    // A filter that gives the same twice is compared with what the program shows.
                    var bitmap = new SilverlightBitmap(48, 36);
                    Array.Copy(original, bitmap.Pixels, original.Length);
                    // The filter is applied twice to a copy of the original. Only when both
                    // results agree is it compared with the shown picture, so filters with random
                    // output are not flagged.
                    int[] first = filter.Apply(bitmap, null).Pixels, second = filter.Apply(bitmap, null).Pixels;
                    if (first.SequenceEqual(second) && !first.SequenceEqual(Picture.Pixels))
                        failures.Add(button + ": not as the filter does");
                }
                // Undo must restore the original exactly before the next button runs. Failures are
                // collected rather than asserted one by one, so a single run lists every faulty
                // button.
                if (Find<Button>("btnUndo").IsEnabled)
                    Click("btnUndo");
                if (!Picture.Pixels.SequenceEqual(original))
                    failures.Add(button + ": undo");
            }
            Assert.Empty(failures);
        }

        [Fact]
        public void APositionParameterFollowsThePointAdorner()
        {
            Start();
            Click("btnSwirl");
            var frame = Find<ImageFrame>("imageFrame");
            var adorner = Find<Adorner>("selectionAdorner");
            IFilter swirl = Find<Panel>("panelDialogs").Children.OfType<IUserInterface>().Single().Filter;
            // The swirl's controlled parameter is a Point. The adorner marking it starts 32 pixels
            // wide.
            Point before = (Point)swirl.GetProperty(frame.ControlledFilterPropertyName);
            Assert.Equal(32, adorner.Width);
            Thumb thumb = (Thumb)adorner.FindName("thumbMove");
            Point start = PluginHost.PointOf(thumb, new Point(4, 4));
            PluginHost.MouseDown(thumb, start);
            PluginHost.MouseMove(thumb, start);
            PluginHost.MouseMove(thumb, new Point(start.X + 40, start.Y + 20));
            PluginHost.MouseUp(thumb, new Point(start.X + 40, start.Y + 20));
            Point after = (Point)swirl.GetProperty(frame.ControlledFilterPropertyName);
            Image shown = Find<Image>("imgMain");
            // A drag of 40,20 screen pixels must move the point by the drag divided by the shown
            // image size, since the point is in coordinates relative to the picture.
            Assert.Equal(before.X + 40 / shown.Width, after.X, 6);
            Assert.Equal(before.Y + 20 / shown.Height, after.Y, 6);
            Click("Cancel");
        }

        [Fact]
        public void TheColourPickersColourReachesTheBrush()
        {
            Start();
            var picker = Find<ColorPicker>("colorPicker");
            // A red on the wheel, then full brightness on the strip below it.
            foreach (var pick in new[] { Tuple.Create("imgWheel", 270.0), Tuple.Create("rectFine", 2.0) })
            {
                var part = (FrameworkElement)picker.FindName(pick.Item1);
                // The wheel is pressed at 270,145 and the strip at 2,10, each in the part's own
                // coordinates turned into screen points by PointOf. A press and release without a
                // move is a pick.
                Point p = PluginHost.PointOf(part, new Point(pick.Item2, pick.Item1 == "imgWheel" ? 145 : 10));
                PluginHost.MouseDown(part, p);
                PluginHost.MouseUp(part, p);
            }
            Wait();
            // The brush must take exactly the picker's colour, and a red pick must have red above
            // green and blue.
            Assert.Equal(picker.Color, AvailableTools.Brush.GetCurrentBrush().Color);
            Color c = picker.Color;
            Assert.True(c.R > c.G && c.R > c.B, c.ToString());
        }

        [Fact]
        public void AFilterParameterSetByItsNameIsInForceForOK()
        {
            Start();
            int[] original = (int[])Picture.Pixels.Clone();
            Click("btnBrightnessContrast");
            // Act sets the open dialog's filter parameter by its name, as a command line would. OK
            // must then use 0.4, raising the summed channels by more than 20%.
            GallatiaHost.Program.Act("set Brightness 0.4".Split(' '));
            Wait();
            Click("OK");
            Wait();
            Assert.True(Picture.Pixels.Select(Lightness).Sum() > original.Select(Lightness).Sum() * 1.2);
        }

        private static long Lightness(int pixel)
        {
            // Sums the red, green and blue bytes and leaves alpha out, giving 0 to 765 per pixel.
            return (pixel & 0xFF) + (pixel >> 8 & 0xFF) + (pixel >> 16 & 0xFF);
        }

        [Fact]
        public void CancellingARunningFilterLeavesThePicture()
        {
            Start();
            int[] original = (int[])Picture.Pixels.Clone();
            Click("btnPainting");
            Click("OK");
            // A non-null _currentFilterThread shows that the painting filter is still running when
            // Blur is clicked.
            Assert.NotNull(typeof(MainPage).GetField("_currentFilterThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Application.Current.RootVisual));
            Click("btnBlur");
            Click("Cancel");
            Wait();
            Assert.Equal(original, Picture.Pixels);
            // After the cancel, neither the painting nor the blur reached the picture or the undo
            // list.
            Assert.False(Find<Button>("btnUndo").IsEnabled);
        }
    }
}
