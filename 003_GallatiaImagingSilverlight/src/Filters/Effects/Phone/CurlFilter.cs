/*
 * Provides the page-curl effect by overlaying a CurlControl instead of computing pixels.
 * CreateControl supplies the control. Each property getter and setter casts Control to CurlControl
 * and reads or writes the matching member, so the filter keeps no state of its own. The vertical
 * offset changes sign on the way in and on the way out.
 */
using System.Windows.Media;
using Gallatia.Imaging;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    /// <summary>
    /// Page Curl
    /// 
    /// Implemented by overlaying CurlControl
    /// </summary>
    public class CurlFilter : ControlOverlayFilter
    {
        #region Init

        public override string Name
        {
            get { return "Page Curl"; }
        }

        public override string Info
        {
            get { return "A page curl effect"; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Horizontal scaling
        /// </summary>
        [DoubleProperty(Name = "Horizontal Size", DisplayOrder = 0, Min = 0, Max = 3.5, DefaultValue = 1.4, Info = "")]
        public double ScaleX
        {
            // Each accessor casts Control with as, so it depends on Control being the CurlControl
            // from CreateControl. Any other element makes the cast null, and the member access
            // then throws NullReferenceException. The accessors below follow the same pattern.
            get { return (Control as CurlControl).ScaleX; }
            set { (Control as CurlControl).ScaleX = value; }
        }

        /// <summary>
        /// Vertical scaling
        /// </summary>
        [DoubleProperty(Name = "Vertical Size", DisplayOrder = 1, Min = 0, Max = 3.5, DefaultValue = 1.4, Info = "")]
        public double ScaleY
        {
            get { return (Control as CurlControl).ScaleY; }
            set { (Control as CurlControl).ScaleY = value; }
        }

        /// <summary>
        /// Vertical translation
        /// </summary>
        [DoubleProperty(Name = "Vertical Offset", DisplayOrder = 2, Min = 0, Max = 400, DefaultValue = 0, Info = "")]
        public double TranslateY
        {
            // The control stores the offset with the opposite sign, so both directions negate it.
            // Setting 150 stores -150 in the control, and reading turns -150 back into 150, which
            // keeps the exposed value in the attribute's 0..400 range.
            get { return -(Control as CurlControl).TranslateY; }
            set { (Control as CurlControl).TranslateY = -value; }
        }
        
    
        /// <summary>
        /// Background color
        /// </summary>
        [ColorProperty(Name = "Back Color", DisplayOrder = 3, DefaultValue = 0xFFFFFFFF, Info = "")]
        public Color BackColor
        {
            get { return (Control as CurlControl).BackColor; }
            set { (Control as CurlControl).BackColor = value; }
        }

        /// <summary>
        /// Bottom color
        /// </summary>
        [ColorProperty(Name = "Bottom Color", DisplayOrder = 4, DefaultValue = 0xFFFFFFFF, Info = "")]
        public Color BottomColor
        {
            get { return (Control as CurlControl).BottomColor; }
            set { (Control as CurlControl).BottomColor = value; }
        }

        #endregion

        /// <summary>
        /// Returns a new CurlControl. The property accessors above only work while Control holds a
        /// CurlControl like this one.
        /// </summary>
        protected override System.Windows.FrameworkElement CreateControl()
        {
            return new CurlControl();
        }
    }    
}
