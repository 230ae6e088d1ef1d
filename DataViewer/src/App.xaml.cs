using System.Windows;

namespace DataViewer
{
    /// <summary>
    /// Creates the Application before MainWindow: its field initialisers read
    /// Application.Current.Resources. MainWindow reads the command-line arguments itself.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
