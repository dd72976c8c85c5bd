/*
 * A slider with a text box beside it that shows its value in DisplayFormat and takes a typed value
 * (on Enter or when it loses focus). Every change of Value is reported through ValueChanged.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Gallatia.Imaging.Silverlight
{
    public partial class EditableSlider : UserControl
    {
        public delegate void ValueChangedHandler(double newValue);
        public event ValueChangedHandler ValueChanged;

        private string _displayFormat = "0.##";

        public EditableSlider()
        {
            InitializeComponent();
        }

        public double Minimum
        {
            get { return slider.Minimum; }
            set { slider.Minimum = value; }
        }

        public double Maximum
        {
            get { return slider.Maximum; }
            set { slider.Maximum = value; }
        }

        // A .NET number format, e.g. "0.00" or "0%"; none shows up to two decimals.
        public string DisplayFormat
        {
            get { return _displayFormat; }
            set
            {
                _displayFormat = value ?? "0.##";
                ShowValue();
            }
        }

        public double Value
        {
            get { return slider.Value; }
            set { slider.Value = value; }
        }

        private void ShowValue()
        {
            textValue.Text = slider.Value.ToString(_displayFormat, CultureInfo.CurrentCulture);
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ShowValue();
            if (ValueChanged != null)
                ValueChanged(e.NewValue);
        }

        private void TakeTypedValue()
        {
            double value;
            if (double.TryParse(textValue.Text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                slider.Value = _displayFormat.Contains("%") ? value / 100 : value;
            ShowValue();
        }

        private void textValue_LostFocus(object sender, RoutedEventArgs e)
        {
            TakeTypedValue();
        }

        private void textValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                TakeTypedValue();
        }
    }
}
