/*
 * A page curl over the picture's bottom right corner: the corner square is split along its
 * diagonal into the folded-over back of the page (BackColor) and what lies under it (BottomColor).
 * ScaleX and ScaleY size the fold, TranslateY moves it up or down.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Gallatia.Imaging.Silverlight
{
    public partial class CurlControl : UserControl
    {
        public CurlControl()
        {
            InitializeComponent();
        }

        public double ScaleX
        {
            get { return scale.ScaleX; }
            set { scale.ScaleX = value; }
        }

        public double ScaleY
        {
            get { return scale.ScaleY; }
            set { scale.ScaleY = value; }
        }

        public double TranslateY
        {
            get { return translate.Y; }
            set { translate.Y = value; }
        }

        public Color BackColor
        {
            get { return stopBack.Color; }
            set { stopBack.Color = value; }
        }

        public Color BottomColor
        {
            get { return stopBottom.Color; }
            set { stopBottom.Color = value; }
        }
    }
}
