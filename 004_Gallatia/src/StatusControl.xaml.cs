/*
 * Status panel that shows a message, a progress bar and a button whose role depends on the current
 * state. SetState drives visibility and button text. The button handler then moves Loading or
 * Error to Completed, which hides the panel, and it raises CancellRequested only when leaving
 * Loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Gallatia
{
    public partial class StatusControl : UserControl, IStatusReport
    {
        /// <summary>
        /// Starts as Undefined, so a button click before any SetState call throws.
        /// </summary>
        private ReportState _currentState = ReportState.Undefined;

        public StatusControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            switch (_currentState)
            {
                case ReportState.Loading:
                    // The state is set to Completed before subscribers hear the cancel, so the
                    // panel is already hidden when they run.
                    SetState(ReportState.Completed);

                    if (CancellRequested != null)
                    {
                        CancellRequested();
                    }

                    break;

                case ReportState.Error:
                    SetState(ReportState.Completed);
                    break;

                case ReportState.Completed:
                    break;

                default:
                    throw new ArgumentException("Unknown reporting state: " + _currentState.ToString());
            }
        }

        #region IStatusReport Members

        public void SetMessage(string message)
        {
            textMessage.Text = message;
        }

        public void SetProgress(double percent)
        {
            if (progressRate.Visibility != Visibility.Visible)
            {
                progressRate.Visibility = Visibility.Visible;
            }

            // A negative percent switches the bar to indeterminate; otherwise the value is shown
            // against the bar's 0 to 100 range from the markup.
            if (percent < 0)
            {
                progressRate.IsIndeterminate = true;
            }
            else
            {
                progressRate.IsIndeterminate = false;
                progressRate.Value = percent;
            }
        }

        public event CancellRequestedHandler CancellRequested;

        public void SetState(ReportState state)
        {
            // Repeating the current state does nothing, so calling Loading twice does not reset
            // progress to zero.
            if (_currentState == state)
            {
                return;
            }

            _currentState = state;

            switch (_currentState)
            {
                case ReportState.Loading:
                    btnClose.Content = "Cancel";
                    progressRate.Value = 0;
                    progressRate.IsIndeterminate = true;
                    progressRate.Visibility = Visibility.Visible;
                    this.Visibility = Visibility.Visible;
                    break;

                case ReportState.Error:
                    btnClose.Content = "Close";
                    btnClose.Visibility = Visibility.Visible;
                    progressRate.Visibility = Visibility.Collapsed;
                    this.Visibility = Visibility.Visible;
                    break;

                case ReportState.Completed:
                    // Only hides the panel; the button text and progress visibility keep their
                    // last values until the next state.
                    this.Visibility = Visibility.Collapsed;
                    break;

                default:
                    throw new ArgumentException("Unknown reporting state: " + _currentState.ToString());
            }
        }

        #endregion IStatusReport Members
    }
}
