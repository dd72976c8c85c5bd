/*
 * Wraps a colour picker under a caption, relays the picker's selections to its own ValueChanged
 * listeners, and passes Value and Title straight through to the picker's colour and the caption
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Gallatia.Imaging;

namespace Gallatia.Imaging.Silverlight
{
    public partial class ColorSelectControl : UserControl
    {
        public delegate void ValueChangedHandler(ColorSelectControl sender, Color newColor);
        public ValueChangedHandler ValueChanged;

        public ColorSelectControl()
        {
            InitializeComponent();
            // colorPicker exists only after InitializeComponent, so this subscription must follow
            // it.
            colorPicker.ColorSelected += new ColorPicker.ColorSelectedHandler(colorPicker_ColorSelected);
        }

        void colorPicker_ColorSelected(Color c)
        {
            // With no subscribers, a selection is simply ignored.
            if (ValueChanged != null)
            {
                ValueChanged(this, c);
            }
        }

        public Color Value
        {
            get
            {
                return colorPicker.Color;
            }
            set
            {
                colorPicker.Color = value;
            }
        }

        public string Title
        {
            get
            {
                // Substring from 0 over the full length returns the whole caption text.
                return textTitle.Text.Substring(0, textTitle.Text.Length);
            }
            set
            {
                textTitle.Text = value;
            }
        }
    }
}
