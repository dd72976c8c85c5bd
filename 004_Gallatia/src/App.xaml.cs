/*
 * The application: its resources, and on start-up the main page as the root of what is shown.
 */
using System.Windows;

namespace Gallatia
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
