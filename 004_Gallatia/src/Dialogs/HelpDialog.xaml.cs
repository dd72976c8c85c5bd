/*
 * Help dialog that reports how it closed through the Result event: the OK button raises it with
 * ResultType.OK, and ClickCancel raises it with ResultType.Cancel. Element hands the control
 * itself to whatever hosts it. The remaining buttons each open a fixed payment page in a new
 * browser window through OpenUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging;

namespace Gallatia.Dialogs
{
	public partial class HelpDialog : UserControl, IGenericUserInterface
	{
		public HelpDialog()
		{
            InitializeComponent();
		}

        public event GenericResultHandler Result;

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber attached, the click is ignored.
            if (Result != null)
            {
                Result(this, ResultType.OK, true);
            }
        }

		public void ClickCancel()
		{
            if (Result != null)
            {
                Result(this, ResultType.Cancel, true);
            }
		}

		public FrameworkElement Element
		{
			get
			{
				return this;
			}
		}

        /// <summary>
        /// Navigates the host browser page to the address in a new window; new Uri throws if the
        /// string is not a valid absolute address.
        /// </summary>
        private void OpenUrl(string url)
        {
            HtmlPage.Window.Navigate(new Uri(url), "_blank");
        }

        private void btnBurger_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=PAYPAL_BUTTON_ID_1");
        }

        private void btnDinner_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=PAYPAL_BUTTON_ID_2");
        }

        private void btnFlower_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=PAYPAL_BUTTON_ID_3");
        }

        private void btnDonate_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=PAYPAL_BUTTON_ID_4");
        }
	}
}
