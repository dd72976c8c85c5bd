/*
 * Sets up the "Grunge" overlay filter by supplying the base overlay filter with a list of texture
 * image paths and a set of named presets. The constructor fills `_images` before calling
 * `SetPropertyStorageAndInitValues`, so the path list already exists when the properties are
 * initialised. Each preset maps a display name to values for the `ImageNo`, `Mode` and
 * `Saturation` properties. The `Mode` property is overridden here with its own range and default.
 */
using System.Collections.Generic;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class OverlayGrungeFilter : OverlayBaseFilter
    {
        /// <summary>
        /// Values are boxed doubles, including the whole-number `ImageNo` and `Mode`. Across the
        /// presets, `ImageNo` runs from 0 to 5 and `Mode` from 1 to 6, which stays within `Mode`'s
        /// 0 to 9 range. Every preset except "Da Vinci" (0.25) uses `Saturation` 1.0.
        /// </summary>
        List<KeyValuePair<string, Dictionary<string, object>>> _presets = new List<KeyValuePair<string, Dictionary<string, object>>>()
        {
            new KeyValuePair<string, Dictionary<string,object>>("cracks", new Dictionary<string, object>() { { "ImageNo", 4.0 }, { "Mode", 3.0 }, { "Saturation", 1.0 } }),
            new KeyValuePair<string, Dictionary<string,object>>("Da Vinci", new Dictionary<string, object>() { { "ImageNo", 1.0 }, { "Mode", 5.0 }, { "Saturation", 0.25 } }),
            new KeyValuePair<string, Dictionary<string,object>>("dirtier", new Dictionary<string, object>() { { "ImageNo", 3.0 }, { "Mode", 1.0 }, { "Saturation", 1.0 }}),
            new KeyValuePair<string, Dictionary<string,object>>("damage", new Dictionary<string, object>() { { "ImageNo", 0.0 }, { "Mode", 6.0 }, { "Saturation", 1.0 } }),
            new KeyValuePair<string, Dictionary<string,object>>("stains", new Dictionary<string, object>() { { "ImageNo", 5.0 }, { "Mode", 3.0 }, { "Saturation", 1.0 } }),
            new KeyValuePair<string, Dictionary<string,object>>("dirty", new Dictionary<string, object>() { { "ImageNo", 3.0 }, { "Mode", 3.0 }, { "Saturation", 1.0 } }),
            new KeyValuePair<string, Dictionary<string,object>>("worn out", new Dictionary<string, object>() { { "ImageNo", 1.0 }, { "Mode", 3.0 }, { "Saturation", 1.0 }}),
            new KeyValuePair<string, Dictionary<string,object>>("light", new Dictionary<string, object>() { { "ImageNo", 4.0 }, { "Mode", 6.0 }, { "Saturation", 1.0 } }),
            new KeyValuePair<string, Dictionary<string,object>>("strong cracks", new Dictionary<string, object>() { { "ImageNo", 4.0 }, { "Mode", 1.0 }, { "Saturation", 1.0 } }),
            new KeyValuePair<string, Dictionary<string,object>>("leather", new Dictionary<string, object>() { { "ImageNo", 2.0 }, { "Mode", 3.0 }, { "Saturation", 1.0 }}),
        };

        public OverlayGrungeFilter()
        {
            // This label names the default settings, and no entry in the preset list uses it.
            TitleDefaultSettings = "peeled";

            // The list holds twelve paths in six pairs, each pair being a name with a trailing "t"
            // and the same name without it.
            _images = new string[]
            {
                "Images/Overlays/peeledt.jpg",
                "Images/Overlays/peeled.jpg",
                "Images/Overlays/grunget.jpg",
                "Images/Overlays/grunge.jpg",
                "Images/Overlays/leathert.jpg",
                "Images/Overlays/leather.jpg",
                "Images/Overlays/dirty1t.jpg",
                "Images/Overlays/dirty1.jpg",
                "Images/Overlays/crumbledt.jpg",
                "Images/Overlays/crumbled.jpg",
                "Images/Overlays/stainedt.jpg",
                "Images/Overlays/stained.jpg"
            };

            SetPropertyStorageAndInitValues(this);
        }

        public override string Name
        {
            get
            {
                return "Grunge";
            }
        }

        public override string Info
        {
            get
            {
                return "Grunge distressed texture";
            }
        }

        /// <summary>
        /// Redeclared so this filter sets its own attribute, allowing blend modes 0 to 9 with a
        /// default of 1.
        /// </summary>
        [DoubleProperty(Name = "Blend Mode", DisplayOrder = 4, Min = 0.0, Max = 9.0, DefaultValue = 1.0, Info = "")]
        public override double Mode { get; set; }

        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets
        {
            get
            {
                // Returns the same list instance on every call, so a change made through one
                // caller is seen by every later caller.
                return _presets;
            }
        }
    }
}
