/*
 * Turns the cross-processing filter into a gallery of presets. The constructor builds a list of
 * nineteen named presets, each a dictionary of values for the five properties this class
 * overrides. It then sets the undo/redo titles and ends with SetPropertyStorageAndInitValues. The
 * overrides change only the property attributes: labels, DisplayOrder 0 to 4, ranges and defaults,
 * with Remix and Effect Number marked Hide. This class declares no Apply of its own. Presets
 * returns the same list instance on every call, so a caller that edits it changes this filter's
 * presets.
 */
using System.Collections.Generic;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Cross(C41) + Daubodiver filter to simulate a digital camera effect popular with
    /// toy cameras such as the Diana+ or Holga since about 2005...
    /// </summary>
    public class DramaticFilter : CrossC41Filter
    {
        #region State

        /// <summary>
        /// Presetting values
        /// </summary>
        private List<KeyValuePair<string, Dictionary<string, object>>> _presets;
        
        /// <summary>
        /// Presetting values (localized)
        /// </summary>
        public override List<KeyValuePair<string, Dictionary<string, object>>> Presets { get { return _presets; } }

        #endregion
        
        #region Constructor
        
        /// <summary>
        /// Every preset dictionary uses the keys EffectNo, EffectMorph, Saturation, Vignette and
        /// Amount, spelled exactly as the property names below, with a capacity of 5 to match its
        /// five entries. Values are written as double literals so each boxed object is a double,
        /// the same type as the property it names; writing 2 instead of 2.0 would box an int.
        /// EffectNo runs from 2 to 20 in list order. EffectMorph is always 0 and Amount always 1,
        /// and only Saturation and Vignette vary; for example, the second preset uses 0.4 for both.
        /// No preset uses EffectNo 0, which is the attribute default, or EffectNo 1.
        /// </summary>
        public DramaticFilter() : base()
        {
            // list all preset filter names
            _presets = new List<KeyValuePair<string, Dictionary<string, object>>>(new KeyValuePair<string, Dictionary<string, object>>[]{
                new KeyValuePair<string, Dictionary<string, object>>("Ice", new Dictionary<string,object>(5){
                    {"EffectNo", 2.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Blue Moon", new Dictionary<string,object>(5){
                    {"EffectNo", 3.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.4},
                    {"Vignette", 0.4},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Sunkissed", new Dictionary<string,object>(5){
                    {"EffectNo", 4.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Alex", new Dictionary<string,object>(5){
                    {"EffectNo", 5.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Matrix", new Dictionary<string,object>(5){
                    {"EffectNo", 6.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Diamond", new Dictionary<string,object>(5){
                    {"EffectNo", 7.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.9},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Sands of Time", new Dictionary<string,object>(5){
                    {"EffectNo", 8.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.1},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Kim's Dream", new Dictionary<string,object>(5){
                    {"EffectNo", 9.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Mordor", new Dictionary<string,object>(5){
                    {"EffectNo", 10.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Lifetime", new Dictionary<string,object>(5){
                    {"EffectNo", 11.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.56},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Wonderland", new Dictionary<string,object>(5){
                    {"EffectNo", 12.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Thrilling Ivy", new Dictionary<string,object>(5){
                    {"EffectNo", 13.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Grassroot", new Dictionary<string,object>(5){
                    {"EffectNo", 14.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("I <3> U ", new Dictionary<string,object>(5){
                    {"EffectNo", 15.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Spirit Plane", new Dictionary<string,object>(5){
                    {"EffectNo", 16.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.8},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Earth", new Dictionary<string,object>(5){
                    {"EffectNo", 17.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Water", new Dictionary<string,object>(5){
                    {"EffectNo", 18.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.0},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Air", new Dictionary<string,object>(5){
                    {"EffectNo", 19.0},
                    {"EffectMorph", 0.0},
                    {"Saturation", 0.0},
                    {"Vignette", 0.4},
                    {"Amount", 1.0}
                }),
                new KeyValuePair<string, Dictionary<string, object>>("Fire", new Dictionary<string, object>(5)
                {
                    { "EffectNo", 20.0 },
                    { "EffectMorph", 0.0 },
                    { "Saturation", 0.0 },
                    { "Vignette", 0.0 },
                    { "Amount", 1.0 }
                }),
            });

            // setup default values for undo/redo
            TitlePaintEffect = "paint effect";
            // Together with TitlePaintEffect above, these set the titles for painting the effect,
            // painting back the original and the two reset actions. They are assigned after the
            // preset list exists and before the property-storage call that ends the constructor.
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";
            // Among the filters here, only this class sets TitleDefaultSettings. The attribute
            // defaults put EffectNo at 0, a number that no preset in the list uses.
            TitleDefaultSettings = "Twilight (default)";

            // store the default properties values
            SetPropertyStorageAndInitValues(this);
        }

        #endregion

        #region Overrides
        
        /// <summary>
        /// Returns true whatever the chosen preset or property values are.
        /// </summary>
        public override bool MustReportProgress { get { return true; } }

        /// <summary>
        /// Name and Info are fixed strings and do not change with the chosen preset or EffectNo.
        /// </summary>
        public override string Name
        {
            get { return "Dramatic"; }
        }

        public override string Info
        {
            // The overrides below are ordered by DisplayOrder 0 to 4, so Total Amount and the
            // hidden Effect Number come last. EffectNo accepts 0 to 27, wider than the 2 to 20 the
            // presets use. Both EffectNo and EffectMorph carry Hide = true.
            get { return "Various dramatic filters"; }
        }

        #endregion

        #region Properties
        #region Change order of properties to make sure that most significat control is on bottom
                
        /// <summary>
        /// Gets or sets the preadjustment saturation of input picture.
        /// </summary>
        [DoubleProperty(Name = "Presaturate", DisplayOrder = 0, Min = 0, Max = 1, DefaultValue = 0, DisplayFormat = "0%", Info = "")]
        public override double Saturation { get; set; }

        /// <summary>
        /// Gets or sets how much another effect is included into the current effect (mixing)
        /// </summary>
        [DoubleProperty(Name = "Remix (Mixes with next preset)", DisplayOrder = 1, Min = 0, Max = 1, DefaultValue = 0, Info = "", Hide = true)]
        public override double EffectMorph { get; set; }

        #endregion

        #region Rest of the properties
        
        /// <summary>
        /// Gets or sets the strength of the vignette effect. (0 = no vignette)
        /// </summary>
        [DoubleProperty(Name = "Vignette", DisplayOrder = 2, Min = 0, Max = 1, DefaultValue = 0, DisplayFormat = "0%", Info = "")]
        public override double Vignette { get; set; }

        /// <summary>
        /// Cross processing amount
        /// </summary>
        [DoubleProperty(Name = "Total Amount", DisplayOrder = 3, Min = 0, Max = 1, DefaultValue = 1, DisplayFormat = "0%", Info = "")]
        public override double Amount { get; set; }

        /// <summary>
        /// Select effect
        /// </summary>
        [DoubleProperty(Name = "Effect Number", DisplayOrder = 4, Min = 0, Max = 27, DefaultValue = 0, Info = "", Hide = true)]
        public override double EffectNo { get; set; }

        #endregion
        #endregion        
    }
}
