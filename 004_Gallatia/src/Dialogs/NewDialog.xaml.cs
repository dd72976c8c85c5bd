/*
 * New-image dialog that shows a size chooser and reports the user's choice through the Result
 * event. OK raises OK, and both the Cancel button and ClickCancel raise Cancel, always with
 * true as the last argument. The dialog never reads the chosen size itself; that is left to
 * whoever handles Result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging;

namespace Gallatia.Dialogs
{
    public partial class NewDialog : UserControl, IGenericUserInterface
    {
        public event GenericResultHandler Result;

        public NewDialog()
        {
            // Required to initialize variables
            InitializeComponent();
            ctlSelectSize.Init(1024, 768);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (Result != null)
            {
                Result(this, ResultType.OK, true);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Result != null)
            {
                Result(this, ResultType.Cancel, true);
            }
        }

        #region IGenericUserInterface Members

        public FrameworkElement Element
        {
            get { return this; }
        }

        #endregion IGenericUserInterface Members

        #region IGenericUserInterface Members

        /// <summary>
        /// Lets a host cancel the dialog in code with the same result the Cancel button sends.
        /// </summary>
        public void ClickCancel()
        {
            if (Result != null)
            {
                Result(this, ResultType.Cancel, true);
            }
        }

        #endregion IGenericUserInterface Members
    }
}
