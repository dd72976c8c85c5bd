/*
 * Turns two radio buttons into a two-choice switch: Option1 and Option2 label them, Value reads or
 * picks the first, and each button's Checked handler reports the new choice through ValueChanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Gallatia.Imaging.Silverlight {
    public partial class SwitchControl : UserControl {
        public delegate void ValueChangedHandler(SwitchControl sender, bool option1);

        public ValueChangedHandler ValueChanged;

        public SwitchControl() {
            InitializeComponent();
        }

        public string Option1 {
            get { return (string)chk1.Content; }
            set { chk1.Content = value; }
        }

        public string Option2 {
            get { return (string)chk2.Content; }
            set { chk2.Content = value; }
        }

        public bool Value {
            // IsChecked is nullable, so comparing with true treats null as false.
            get { return (chk1.IsChecked == true); }
            // False checks chk2 rather than unchecking chk1, and the shared radio group then
            // clears chk1; either branch fires ValueChanged through the Checked handler.
            set {
                if (value)
                    chk1.IsChecked = true;
                else
                    chk2.IsChecked = true;
            }
        }

        private void chk1_Checked(object sender, RoutedEventArgs e) {
            if (ValueChanged != null)
                ValueChanged(this, true);
        }

        private void chk2_Checked(object sender, RoutedEventArgs e) {
            if (ValueChanged != null)
                ValueChanged(this, false);
        }
    }
}
