/*
 * Lets the user type a width and a height in pixels; Init fills them in, and a value that is not a
 * positive number reads back as the one Init gave.
 */
using System.Windows.Controls;

namespace Gallatia.Imaging.Silverlight
{
    public partial class SelectSizeControl : UserControl
    {
        private int _width;
        private int _height;

        public SelectSizeControl()
        {
            InitializeComponent();
        }

        public void Init(int width, int height)
        {
            _width = width;
            _height = height;
            textWidth.Text = width.ToString();
            textHeight.Text = height.ToString();
        }

        public int SelectedWidth
        {
            get { return Read(textWidth, _width); }
        }

        public int SelectedHeight
        {
            get { return Read(textHeight, _height); }
        }

        private static int Read(TextBox box, int initial)
        {
            int value;
            return int.TryParse(box.Text, out value) && value > 0 ? value : initial;
        }
    }
}
