using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Apply the workbench on top of the bitmap.
    /// 
    /// Example:
    /// Change workbench color to foreground color
    /// and then apply darkness filter to get shadow...
    /// </summary>
    public class DarkFilmFilter : ConstantColorFilter
    {
        /// <summary>
        /// Transparency
        /// </summary>
        [DoubleProperty(Name = "Intensity", DisplayOrder = 0, Min = 0, Max = 255, DefaultValue = 79, Info = "", DisplayFormat = "0")]  
        public double Intensity
        {
            get { return _opacity; }
            set { _opacity = (uint) value; }
        }
        
        /// <summary>
        /// Work bench filter color
        /// </summary>
        private Color _color;
        [ColorProperty(Name = "Overlay", DisplayOrder = 1, DefaultValue = 0xFF000000, Info = "")]  
        public Color FilterColor
        {
            get { return _color; }
            set { _color = value; _filterColor = ColorHelper.UIntFromColor(_color); }
        }
        
        #region Constructor

        public DarkFilmFilter()
        {
            // setup default values for undo/redo
            TitlePaintEffect = "shadow";
            TitleEraseEffect = "original";
            TitleResetToEffect = "shadow";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }

        #endregion

        #region Overrides

        public override string Name
        {
            get { return "Shadow"; }
        }

        public override string Info
        {
            get { return "Applies a thin dark film on top of image"; }
        }

        #endregion
    }  
}
