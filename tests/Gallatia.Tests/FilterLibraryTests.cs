/*
 * Runs every concrete filter class over a generated test picture. It then checks rules shared by
 * the filter library: defaults set through setters, presets, cancelling through the progress
 * handler, constant-picture shortcuts, cache clearing, and dialog and preview behaviour.
 * MakePicture builds the shared opaque test picture. Run preprocesses into a same-size result
 * bitmap on the UI thread and then calls Apply with that bitmap. Tests that make controls or an
 * Application attach the UI thread first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters;
using Xunit;

namespace Gallatia.Tests
{
    public class FilterLibraryTests
    {
        // A picture with gradients, a bright square and a dark stripe, opaque.
        internal static SilverlightBitmap MakePicture(int width, int height)
        {
            var bitmap = new SilverlightBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Example for 48 by 36 at (24,18): red 127, green 127, blue (42 % 7) × 30 = 0.
                    // The bright square covers x 17–23 and y 13–17, and the dark row is y 27.
                    int r = x * 255 / width, g = y * 255 / height, b = (x + y) % 7 * 30;
                    if (x > width / 3 && x < width / 2 && y > height / 3 && y < height / 2)
                        r = g = b = 250;
                    if (y == height * 3 / 4)
                        r = g = b = 10;
                    bitmap.Pixels[y * width + x] = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
                }
            }
            return bitmap;
        }

        internal static SilverlightBitmap Run(SilverlightFilter filter, SilverlightBitmap bitmap)
        {
            // UiThreadPreprocess must run on the result before Apply receives it. A null progress
            // handler means no reporting and no cancelling.
            var result = new SilverlightBitmap(bitmap.Width, bitmap.Height);
            filter.UiThreadPreprocess(bitmap, result);
            return (SilverlightBitmap)filter.Apply(bitmap, result, null);
        }

        // Filters whose default settings leave the picture as it is (brightness 0, contrast, saturation and gamma 1).
        private static readonly string[] Neutral = { "BcsegFilter" };

        [Fact]
        public void EveryFilterChangesThePictureAndKeepsItsSize()
        {
            PluginHost.AttachUiThread();
            new Application();
            // Takes every concrete SilverlightFilter subclass except ControlOverlayFilter ones.
            // Sorting by name keeps the failure list in a fixed order.
            var types = typeof(SilverlightFilter).Assembly.GetTypes()
                .Where(t => typeof(SilverlightFilter).IsAssignableFrom(t) && !t.IsAbstract && !typeof(ControlOverlayFilter).IsAssignableFrom(t))
                .OrderBy(t => t.Name).ToList();
            var failures = new List<string>();
            foreach (var type in types)
            {
                var filter = (SilverlightFilter)Activator.CreateInstance(type);
                var picture = MakePicture(48, 36);
                try
                {
                    // Filters that change dimensions are applied directly, and their size is not
                    // checked. All others go through Run and must keep 48x36. A same-size result
                    // must change the pixels, except for the Neutral filters, which must leave
                    // them as they were.
                    SilverlightBitmap result = filter.ChangesImageDimensions ? (SilverlightBitmap)filter.Apply(picture, null) : Run(filter, picture);
                    if (result == null)
                        failures.Add(type.Name + ": no result");
                    else if (!filter.ChangesImageDimensions && (result.Width != 48 || result.Height != 36))
                        failures.Add(type.Name + ": size " + result.Width + "x" + result.Height);
                    else if (result.Width == 48 && result.Height == 36 && result.Pixels.SequenceEqual(picture.Pixels) != Neutral.Contains(type.Name))
                        failures.Add(type.Name + (Neutral.Contains(type.Name) ? ": changed" : ": unchanged"));
                }
                catch (Exception e)
                {
                    // An exception is recorded instead of ending the loop, so one run reports
                    // every failing filter.
                    failures.Add(type.Name + ": " + e.GetType().Name + " " + e.Message);
                }
            }
            // Requiring more than 60 types keeps an empty type list, which would leave failures
            // empty, from passing.
            Assert.True(types.Count > 60);
            Assert.Empty(failures);
        }
    }
}

namespace Gallatia.Tests
{
    using System.Windows.Media;
    using Gallatia.Imaging.FilterProperties;
    using Gallatia.Imaging.Silverlight.Filters.Effects.Phone;

    public class FilterRuleTests
    {
        [Fact]
        public void DefaultsAreSetThroughTheSettersAndAnOverrideWithoutAttributeHidesTheParameter()
        {
            var filter = new LightFilmFilter();
            var picture = FilterLibraryTests.MakePicture(16, 12);
            // Setting FilterColor to its current value gives the same pixels, so the default was
            // applied through the setter. The default is opaque gray 0x4F.
            int[] byDefaults = FilterLibraryTests.Run(filter, picture).Pixels;
            filter.SetProperty("FilterColor", filter.GetProperty("FilterColor"));
            Assert.Equal(byDefaults, FilterLibraryTests.Run(filter, picture).Pixels);
            Assert.Equal(Color.FromArgb(0xFF, 0x4F, 0x4F, 0x4F), filter.GetProperty("FilterColor"));

            // GradientMapFilter lists Gradient among its properties but not StartStop.
            var names = new GradientMapFilter().Properties.Select(p => p.PropertyName).ToList();
            Assert.Contains("Gradient", names);
            Assert.DoesNotContain("StartStop", names);
        }

        [Fact]
        public void APresetIsAppliedThroughSetProperty()
        {
            var filter = new OverlayGrungeFilter();
            // Each pair of the Da Vinci preset goes through SetProperty and reads back equal, and
            // Mode becomes 5.
            var preset = filter.Presets.First(p => p.Key == "Da Vinci").Value;
            foreach (var pair in preset)
                filter.SetProperty(pair.Key, pair.Value);
            foreach (var pair in preset)
                Assert.Equal(pair.Value, filter.GetProperty(pair.Key));
            Assert.Equal(5.0, ((OverlayGrungeFilter)filter).Mode);
        }

        [Fact]
        public void CancellingThroughTheProgressHandlerEndsApplyWithNull()
        {
            var filter = new BlurFilter();
            int calls = 0;
            // The handler returns true on every call, which cancels the blur. Apply must then
            // return null after reporting at least once.
            var result = filter.Apply(FilterLibraryTests.MakePicture(48, 36), (sender, percent, data) => ++calls > 0);
            Assert.True(filter.MustReportProgress);
            Assert.True(calls > 0);
            Assert.Null(result);
        }

        [Fact]
        public void ApplyOnConstantGivesWhatApplyGivesOnASolidPicture()
        {
            var solid = new SilverlightBitmap(20, 10);
            for (int i = 0; i < solid.Pixels.Length; i++)
                solid.Pixels[i] = unchecked((int)0xFF336699);
            PluginHost.AttachUiThread();
            new Application();
            foreach (SilverlightFilter filter in new SilverlightFilter[] { new NegativeFilter(), new ManagedTintFilter(), new BlurFilter(), new GradientFilter(), new OverlayGrungeFilter() })
            {
                // For each of the five filters, Run on the solid picture must equal
                // ApplyOnConstant given its colour 0xFF336699. The second result bitmap is
                // preprocessed again before that call.
                var byApply = FilterLibraryTests.Run(filter, solid);
                var result = new SilverlightBitmap(20, 10);
                filter.UiThreadPreprocess(solid, result);
                var byConstant = filter.ApplyOnConstant(solid, result, 0xFF336699, null);
                Assert.Equal(byApply.Pixels, byConstant.Pixels);
            }
        }

        [Fact]
        public void CachedFiltersWorkOnAPictureOfAnotherSizeAfterClearCache()
        {
            foreach (SilverlightFilter filter in new SilverlightFilter[] { new TiltShiftFilter(), new OilPortraitFilter(), new SimulatedHdrFilter(), new GlowFilter(), new BilateralFilter(), new PencilSketchFilter() })
            {
                // Runs on 32x24, clears the cache, then runs on 64x40. The result must equal a
                // fresh instance's result on the bigger picture.
                FilterLibraryTests.Run(filter, FilterLibraryTests.MakePicture(32, 24));
                filter.ClearCache();
                var bigger = FilterLibraryTests.MakePicture(64, 40);
                var fresh = (SilverlightFilter)Activator.CreateInstance(filter.GetType());
                Assert.Equal(FilterLibraryTests.Run(fresh, bigger).Pixels, FilterLibraryTests.Run(filter, bigger).Pixels);
            }
            // The tilt-shift blur made for a smaller picture is not taken for a bigger one.
            var tiltShift = new TiltShiftFilter();
            // Here ClearCache is not called, and the bigger picture must still give a fresh
            // filter's result.
            FilterLibraryTests.Run(tiltShift, FilterLibraryTests.MakePicture(32, 24));
            Assert.Equal(FilterLibraryTests.Run(new TiltShiftFilter(), FilterLibraryTests.MakePicture(64, 40)).Pixels, FilterLibraryTests.Run(tiltShift, FilterLibraryTests.MakePicture(64, 40)).Pixels);
        }
    }
}

namespace Gallatia.Tests
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using Gallatia.Imaging.Silverlight.Filters.Effects.Phone;

    public class FilterDialogTests
    {
        [Fact]
        public void TheDialogReportsAnEditedValueAndItsOkButton()
        {
            PluginHost.AttachUiThread();
            var filter = new BlurFilter();
            // Both events are recorded as strings, so the order and the values can be compared
            // directly.
            var ui = (FilterUI)filter.UserInterface;
            var updates = new List<string>();
            var results = new List<string>();
            ui.UpdateProperty += (sender, name, value) => updates.Add(name + "=" + value);
            ui.Result += (sender, result, dismissed) => results.Add(result + "," + dismissed);

            var slider = ((Panel)ui.FindName("panelEditors")).Children.OfType<EditableSlider>().Single();
            var text = (TextBox)slider.FindName("textValue");
            // Typing 7 and pressing Enter in the only slider commits Radius=7 once. The OK button
            // then raises Result with "OK" and true.
            PluginHost.TypeText(text, "7");
            PluginHost.PressKey(text, Key.Enter);
            PluginHost.Click((UIElement)ui.FindName("btnOk"));

            Assert.Equal(new[] { "Radius=7" }, updates);
            Assert.Equal(new[] { "OK,True" }, results);
        }

        [Fact]
        public void PreviewShowsTheFilteredPictureAndStopPutsItBack()
        {
            PluginHost.AttachUiThread();
            var original = FilterLibraryTests.MakePicture(32, 24).Bitmap;
            var image = new Image { Source = original };
            var filter = new VignetteFilter();

            // The preview puts a new bitmap holding the vignette output into the image.
            // StopPreview must restore the very same original instance.
            filter.StartPreview(image);
            var shown = (System.Windows.Media.Imaging.WriteableBitmap)image.Source;
            Assert.NotSame(original, shown);
            Assert.Equal(FilterLibraryTests.Run(new VignetteFilter(), new SilverlightBitmap(original)).Pixels, shown.Pixels);

            filter.StopPreview(image);
            Assert.Same(original, image.Source);
        }
    }
}
